/*
 * Declares kernel32's mailslot functions and the file calls used with them: a server creates the
 * slot with CreateMailslot and reads it with GetMailslotInfo and ReadFile, a client opens it with
 * CreateFile and writes with WriteFile, and both release handles with CloseHandle. SetLastError
 * lets a caller read the Win32 error through Marshal.GetLastWin32Error after a failed call.
 */
using System;
using System.Runtime.InteropServices;

namespace FenviBex.Utils
{
    /// <summary>
    /// kernel32's mailslot and file functions, in the forms csMailSlot calls them.
    /// </summary>
    public static class MailslotNative
    {
        /// <summary>
        /// Given as the read timeout, a read waits until a message arrives.
        /// </summary>
        public const uint MAILSLOT_WAIT_FOREVER = 0xFFFFFFFF;
        /// <summary>
        /// lpNextSize from GetMailslotInfo holds this when no message is waiting.
        /// </summary>
        public const int MAILSLOT_NO_MESSAGE = -1;

        /// <summary>
        /// On failure it returns INVALID_HANDLE_VALUE, which is -1, not zero.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr CreateMailslot(string lpName, uint nMaxMessageSize, uint lReadTimeout, IntPtr lpSecurityAttributes);

        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, FileDesiredAccess dwDesiredAccess, FileShareMode dwShareMode,
            IntPtr lpSecurityAttributes, FileCreationDisposition dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// The IntPtr arguments may be null pointers to skip values that are not wanted.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool GetMailslotInfo(IntPtr hMailslot, IntPtr lpMaxMessageSize, out int lpNextSize, out int lpMessageCount, IntPtr lpReadTimeout);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);
    }
}
