/*
 * Sends one message to a named pipe on the local machine: it waits up to sixty seconds for the
 * server, switches to message mode, writes the text as UTF-16 bytes and flushes. Failures show a
 * message box instead of being thrown, and the pipe is closed in every case.
 */
using System;
using System.Windows;
using System.Text;
using System.Security.Principal;
using System.IO.Pipes;

namespace DalsaTro.AppClass
{
    public class csNamePipeClient
    {
        public static void BCLSystemIOPipeClient(string strPipeName, string strMessage)
        {
            NamedPipeClientStream pipeClient = null;
            try
            {
                pipeClient = new NamedPipeClientStream(".", strPipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Anonymous);

                pipeClient.Connect(60000);
                // Message mode can only be set after Connect succeeds, because the stream has no
                // pipe handle before then.
                pipeClient.ReadMode = PipeTransmissionMode.Message;

                byte[] messageBytes = Encoding.Unicode.GetBytes(strMessage);
                int messageBytesLength = messageBytes.Length;
                if (pipeClient.CanWrite)
                {
                    pipeClient.Write(messageBytes, 0, messageBytesLength);
                }

                pipeClient.Flush();

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("The client throws the error: {0}", ex.Message));
            }
            finally
            {
                if (pipeClient != null)
                    pipeClient.Close(); 
            }
        }
    }
}
