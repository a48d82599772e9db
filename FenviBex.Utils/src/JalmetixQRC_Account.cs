/*
 * Loads one user's account record from the JalmetixQRC library when constructed and exposes it
 * through read-only properties. The constructor passes a byte buffer sized to AccountInfo to
 * pqr_GetAccountInfo. When the returned code is positive, it pins the buffer, maps it onto
 * AccountInfo and copies the fields. Nothing changes afterwards, so each instance is a snapshot.
 * Callers check errorcode to tell a loaded record from one left at defaults.
 */
using System;
using System.Runtime.InteropServices;
using JalmetixQRC;
using JalmetixQRC.Structs;

namespace FenviBex.Utils
{
    public class JalmetixQRC_Account
    {
        private int m_accountType = 0;
        private int m_distribution = 0;
        private int m_VirtualLink = 0;
        private int m_iLanguage = 0;
        /// <summary>
        /// Result of pqr_GetAccountInfo. Only a value above zero means the fields below were
        /// filled; otherwise they keep their zero or empty defaults.
        /// </summary>
        public int errorcode;
        private int m_iLastPasswordDate = 0;
        private int m_iLastPasswordTime = 0;
        /// <summary>
        /// Replaced only when the record's szLinkedOwners is non-empty, so owner is an empty string
        /// rather than null when there are none.
        /// </summary>
        private string m_owner = "";
        private string m_szFullname = "";
        /// <summary>
        /// Display text chosen from m_accountType in the constructor. It stays empty for any type
        /// code other than the three handled there.
        /// </summary>
        private string m_szAccountType = "";
        private uint m_AccountAccess = 0;
        private string m_szReadingGroup = "";
        private string m_VirtaulAccountID = "";
        private string m_NPI = "";

        public string owner 
        {
            get{return m_owner;}
        }

        public int accountType
        {
            get { return m_accountType; }
        }

        public int iLanguage
        {
            get { return m_iLanguage; }
        }

        public int iLastPasswordDate
        {
            get { return m_iLastPasswordDate; }
        }

        public int iLastPasswordTime
        {
            get { return m_iLastPasswordTime; }
        }

        public string szFullname
        {
            get { return m_szFullname; }
        }

        public string szAccountType
        {
            get { return m_szAccountType; }
        }

        public int iDistribution
        {
            get { return m_distribution; }
        }

        public int VirtualLink
        {
            get { return m_VirtualLink; }
        }

        public uint AccountAccess
        {
            get { return m_AccountAccess; }
        }

        public string szReadingGroup
        {
            get { return m_szReadingGroup; }
        }

        public string VirtaulAccountID
        {
            get { return m_VirtaulAccountID; }
        }

        public string NPI
        {
            get { return m_NPI; }
        }

        public JalmetixQRC_Account(Handle handle, string username)
        {
            // The buffer must be exactly the marshaled size of AccountInfo so PtrToStructure reads
            // one whole record from it.
            int accountInfoSize = Marshal.SizeOf(typeof(AccountInfo));
            byte[] buffer = new byte[accountInfoSize];

            errorcode = ExternFunctions.pqr_GetAccountInfo(handle.GetHandle, username, buffer);

            if (errorcode > 0)
            {
                // Pinning stops the garbage collector from moving the array while its raw address
                // is read. The finally block unpins it even if the mapping throws.
                GCHandle gch = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    AccountInfo info = (AccountInfo)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(AccountInfo));
                    m_accountType = info.iAccountType;
                    m_iLanguage = info.iLanguage;
                    m_iLastPasswordDate = info.iLastPasswordDate;
                    m_iLastPasswordTime = info.iLastPasswordTime;
                    m_szFullname = info.szFullname;
                    m_distribution = info.iDistribution;
                    m_AccountAccess = info.dwAccountAccess;
                    m_VirtualLink = info.iVirtualLink;
                    m_szReadingGroup = info.szReadingGroup;
                    m_VirtaulAccountID = info.szVirtualAccountID;
                    m_NPI = info.szNPI;

                    // Only these three type codes get a label. For example, any other code leaves
                    // szAccountType empty while accountType still holds the raw number.
                    if (m_accountType == (Int32)QRC_ACCOUNT_TYPE.QRC_ACCOUNT_READING_PHYSICIAN)
                    {
                        m_szAccountType = "Reading Physician";
                    }
                    else if (m_accountType == (Int32)QRC_ACCOUNT_TYPE.QRC_ACCOUNT_REFERRING_PHYSICIAN)
                    {
                        m_szAccountType = "Referring Physician";
                    }
                    else if (m_accountType == (Int32)QRC_ACCOUNT_TYPE.QRC_ACCOUNT_MODALITY_MANAGER)
                    {
                        m_szAccountType = "Modality Manager";
                    }

                    if (string.IsNullOrEmpty(info.szLinkedOwners) == false)
                    {
                        m_owner = info.szLinkedOwners;
                    }
                }
                finally
                {
                    gch.Free();
                }
            }
        }
    }
}
