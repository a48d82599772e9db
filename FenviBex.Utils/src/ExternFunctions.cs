/*
 * Declares P/Invoke entry points: kernel32's INI profile functions, two functions of the
 * JalmetixQRC native library and wininet's connection check. Strings are marshalled as ANSI, so
 * characters outside the system code page are lost on the way in and out.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace JalmetixQRC
{
    /// <summary>
    /// Native imports: kernel32's profile functions, the Jalmetix QRC client and wininet.
    /// </summary>
    public static class ExternFunctions
    {
        /// <summary>
        /// Given without an extension, the Windows loader looks for JalmetixQRC.dll.
        /// </summary>
        private const string QRC_CLIENT = "JalmetixQRC";

        /// <summary>
        /// Copies at most size characters into retVal, def when the key is missing, and returns the
        /// count copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Fills memory the caller allocates with null-separated key=value strings, ended by a
        /// second null.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileSection(string section, IntPtr lpReturnedString, int nSize, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, int nSize, string filePath);

        [DllImport(QRC_CLIENT, CharSet = CharSet.Ansi)]
        public static extern int pqr_GetAccountInfo(IntPtr handle, string username, byte[] accountInfo);

        [DllImport(QRC_CLIENT, CharSet = CharSet.Ansi)]
        public static extern int pqr_PackDcmForCloud(string sourceFile, string destinationFile);

        /// <summary>
        /// True when the machine has an Internet connection; description receives flags describing
        /// its kind.
        /// </summary>
        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(out int description, int reservedValue);
    }
}
