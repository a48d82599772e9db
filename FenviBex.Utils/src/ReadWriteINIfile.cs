/*
 * Wraps the Win32 private-profile functions to read and write INI files by section and key. The
 * list readers copy a native buffer of NUL-separated entries into a string one byte at a time and
 * split it on NUL, so each array element is one entry or section name. Buffers are fixed at 2048
 * bytes per section and 10240 for section names, and are freed in finally blocks. Writes return
 * the native result, where zero means failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using JalmetixQRC;

namespace FenviBex.Utils
{
    public class ReadWriteINIfile
    {
        public static string[] ReadSection(string section, string filename)
        {
            StringBuilder rString = new StringBuilder();
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(2048);
            try
            {
                int iRetVal = ExternFunctions.GetPrivateProfileSection(section, pReturnedString, 2048, filename);

                // Stops one byte short of the reported count, which drops the terminator after the
                // last entry so Split adds no trailing empty element. For example, "a=1\0b=2\0"
                // with count 8 gives ["a=1","b=2"]. A missing or empty section gives count 0, so
                // the result is a single empty string.
                for (int iloop = 0; iloop < iRetVal - 1; iloop++ )
                {
                    // Read at an offset from the pointer, so the full address holds in any process.
                    rString.Append((char)Marshal.ReadByte(pReturnedString, iloop));
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pReturnedString);
            }
            string sReturn = rString.ToString();
            return sReturn.Split('\0');
        }

        public static string[] GetSections(string filename)
        {
            StringBuilder rString = new StringBuilder();
            const int SIZE = 10240;
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(SIZE);
            try
            {
                int iRetVal = ExternFunctions.GetPrivateProfileSectionNames(pReturnedString, SIZE, filename);

                // Same trimming as ReadSection, applied to the list of section names.
                for (int iloop = 0; iloop < iRetVal - 1; iloop++)
                {
                    rString.Append((char)Marshal.ReadByte(pReturnedString, iloop));
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pReturnedString);
            }
            string sReturn = rString.ToString();
            return sReturn.Split('\0');
        }

        public static bool SectionExist(string section, string filename)
        {
            int iRetVal = 0;
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(2048);
            try
            {
                iRetVal = ExternFunctions.GetPrivateProfileSection(section, pReturnedString, 2048, filename);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pReturnedString);
            }

            // Only the count is used; the copied contents are thrown away. A section with no
            // entries also yields zero, so it reports as absent.
            if (iRetVal == 0)
            {
                return false;
            }

            return true;
        }

        public static string ReadString(string section, string key, string fileName)
        {
            StringBuilder sbSetting = new StringBuilder(255);
            // The empty default makes a missing key return an empty string. Values longer than the
            // 255-character buffer come back cut short.
            ExternFunctions.GetPrivateProfileString(section, key, "", sbSetting, 255, fileName);
            return sbSetting.ToString();
        }

        public static int SaveSectionValue(string section, string key, string value, string filename)
        {
            int iRetVal = ExternFunctions.WritePrivateProfileString(section, key, value, filename);
            return iRetVal;
        }

        public static int DeleteSectionValue(string section, string key, string filename)
        {
            // A null value makes Windows remove the key itself rather than store an empty value.
            int iRetVal = ExternFunctions.WritePrivateProfileString(section, key, null, filename);
            return iRetVal;
        }
    }
}
