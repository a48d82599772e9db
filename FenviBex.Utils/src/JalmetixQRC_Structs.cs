/*
 * Holds the types exchanged with the native JalmetixQRC client: a wrapper around a session handle,
 * an account-type enum and the AccountInfo layout. The handle is only stored and handed back,
 * never opened or closed here.
 */
using System;
using System.Runtime.InteropServices;

namespace JalmetixQRC.Structs
{
    /// <summary>
    /// The native client's session handle, handed in by the caller.
    /// </summary>
    public class Handle
    {
        private IntPtr m_handle;

        public Handle(IntPtr handle)
        {
            m_handle = handle;
        }

        public IntPtr GetHandle
        {
            get { return m_handle; }
        }
    }

    public enum QRC_ACCOUNT_TYPE
    {
        QRC_ACCOUNT_READING_PHYSICIAN = 1,
        QRC_ACCOUNT_REFERRING_PHYSICIAN = 2,
        QRC_ACCOUNT_MODALITY_MANAGER = 3
    }

    /// <summary>
    /// The layout pqr_GetAccountInfo fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AccountInfo
    {
        /// <summary>
        /// Sequential layout keeps declared order: seven 4-byte integers, 28 bytes, then 544 bytes
        /// of fixed text (128 + 64 + 64 + 32 + 256), 572 bytes in all.
        /// </summary>
        public int iAccountType;
        public int iLanguage;
        public int iLastPasswordDate;
        public int iLastPasswordTime;
        public int iDistribution;
        public uint dwAccountAccess;
        public int iVirtualLink;
        /// <summary>
        /// ByValTStr reserves that many ANSI bytes in line, the terminating null among them, so at
        /// most 127 characters of the full name fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szFullname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szReadingGroup;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szVirtualAccountID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szNPI;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szLinkedOwners;
    }
}
