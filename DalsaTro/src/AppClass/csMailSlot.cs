/*
 * Opens a Windows mailslot for reading and a write handle to the same slot name, then polls the
 * slot on a background thread every two seconds. Each message is read as ASCII text of the form
 * name|path, and when the name is dicomdashboard the path goes to UploadImagesFromSpecificFolder
 * subscribers. Connect creates both handles and starts the reader, and Close stops the poll loop
 * by clearing readThread before closing the handles.
 */
using System;
using System.Text;
using System.Threading;
using FenviBex.Utils;

namespace DalsaTro.AppClass
{
    public class csMailSlot
    {
        /// <summary>
        /// This field is also the stop signal: Close sets it to null, and volatile makes the poll
        /// loop see that change.
        /// </summary>
        volatile Thread readThread;

        public event Action<string> UploadImagesFromSpecificFolder;

        private string m_SlotName = string.Empty;
        private IntPtr hMailslot = IntPtr.Zero;
        private IntPtr hMailslot_Send = IntPtr.Zero;

        public csMailSlot(string slotname)
        {
            m_SlotName = slotname;

            // The thread is only created here; Connect starts it once both handles are valid.
            readThread = new Thread(new ThreadStart(ThreadReadSlot));
            readThread.Priority = ThreadPriority.BelowNormal;
        }

        public bool Connect()
        {
            if (m_SlotName.Length > 0)
            {
                hMailslot = MailslotNative.CreateMailslot(m_SlotName, 0, MailslotNative.MAILSLOT_WAIT_FOREVER, IntPtr.Zero);
                // The send handle opens the slot just created under the same name, so
                // WriteMailslot delivers into this instance's own slot.
                hMailslot_Send = MailslotNative.CreateFile(m_SlotName, 
                                    FileDesiredAccess.GENERIC_WRITE, FileShareMode.FILE_SHARE_READ, 
                                    IntPtr.Zero, FileCreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
            }

            // If the name is empty, neither handle is created, both stay zero, and Connect returns
            // false without starting the reader.
            if( hMailslot.ToInt32() > 0 && hMailslot_Send.ToInt32() > 0 )
            {
                readThread.Start();
                return true;
            }
            else
                return false;
        }

        private void ThreadReadSlot()
        {
            // Each pass drains the waiting messages and then sleeps two seconds; a failed read is
            // ignored and retried on the next pass.
            while (readThread != null)
            {
                ReadMailslot(hMailslot);
                Thread.Sleep(2000);
            }
        }

        private bool ReadMailslot(IntPtr hMailslot)
        {
            int nMaxMessageSize = 0;
            int nMessageSize = 0;
            int lpBytesRead = 0;
            int nReadCount = 0;

            //Get size of the next message
            bool fResult = MailslotNative.GetMailslotInfo(hMailslot, IntPtr.Zero, out nMaxMessageSize, out nMessageSize, IntPtr.Zero);

            if (!fResult)
            {
                return false;
            }

            // The first reported value sizes the read buffer; when it equals MAILSLOT_NO_MESSAGE
            // the slot is empty, which counts as success.
            if (nMaxMessageSize == MailslotNative.MAILSLOT_NO_MESSAGE)
            {
                return true;
            }

            // Reads repeat while the second reported value is nonzero, and that value is queried
            // again after each read.
            while (nMessageSize != 0)
            {
                nReadCount++;
                byte[] arrMessage = new byte[nMaxMessageSize];

                fResult = MailslotNative.ReadFile(hMailslot, arrMessage, nMaxMessageSize, out lpBytesRead, IntPtr.Zero);
                if (!fResult)
                {
                    return false;
                }

                string strMessage = Encoding.ASCII.GetString(arrMessage);
                string[] strResults = strMessage.Split('|');
                // For example, "DicomDashboard | C:\scans" splits into two parts, the name becomes
                // "dicomdashboard" and the event gets "C:\scans"; text with no bar or several bars
                // is read and dropped.
                if (strResults.Length == 2 && UploadImagesFromSpecificFolder != null)
                {
                    string strSlotName = strResults[0].ToLower().Trim().Replace("\0", "");
                    string strFilePath = strResults[1].Trim();

                    if (strSlotName.Equals("dicomdashboard"))
                    {
                        UploadImagesFromSpecificFolder(strFilePath);
                    }
                }

                fResult = MailslotNative.GetMailslotInfo(hMailslot, IntPtr.Zero, out nMaxMessageSize, out nMessageSize, IntPtr.Zero);
                if (!fResult)
                {
                    return false;
                }
            }
            return true;
        }

        public bool WriteMailslot(string strMessage)
        {
            bool fResult;
            int cbWritten = 0;

            byte[] strBuffer = System.Text.Encoding.ASCII.GetBytes(strMessage);

            fResult = MailslotNative.WriteFile(hMailslot_Send, strBuffer, strBuffer.Length, out cbWritten, IntPtr.Zero);

            // A partial write counts as failure, just as a failed WriteFile call does.
            if (!fResult || strBuffer.Length != cbWritten)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void Close()
        {
            Thread thread = readThread;
            readThread = null;
            // The reader ends its pass before its handle is closed.
            if (thread != null && thread.IsAlive)
                thread.Join();

            MailslotNative.CloseHandle(hMailslot);
            MailslotNative.CloseHandle(hMailslot_Send);
        }
    }
}
