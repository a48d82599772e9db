/*
 * Reads saved panel positions from DalsaTro.ini in the Windows temp path. Each nested class reads
 * Top and Left from its own INI section in its constructor and keeps them as public doubles. A
 * missing or negative value becomes 0. Each new instance reads the file again.
 */
using System;

using SharedLibraries;
using FenviBex.Common;
using FenviBex.Utils;

namespace DalsaTro
{
    internal class SettingsINI
    {
        public SettingsINI()
        {
        }


        public class UploadPanelSizeClass
        {
            public UploadPanelSizeClass()
            {
                string iniFile = Functions.GetWinTempPath() + "DalsaTro.ini";
                string xstr = ReadWriteINIfile.ReadString("Upload Panel", "Top", iniFile);
                // The value is checked as a decimal, then stored as a double. For example, "" or
                // "-15" gives 0, and "120.5" gives 120.5. A non-numeric string makes Convert
                // throw, and nothing here catches it.
                if (string.IsNullOrEmpty(xstr) || Convert.ToDecimal(xstr) < 0)
                {
                    top = 0;
                }
                else
                {
                    top = Convert.ToDouble(xstr);
                }

                xstr = ReadWriteINIfile.ReadString("Upload Panel", "Left", iniFile);
                if (string.IsNullOrEmpty(xstr) || Convert.ToDecimal(xstr) < 0)
                {
                    left = 0;
                }
                else
                {
                    left = Convert.ToDouble(xstr);
                }
            }

            /// <summary>
            /// Set only by the constructor, so a saved position is picked up only when a new
            /// instance is made.
            /// </summary>
            public double top;
            public double left;
        }

        /// <summary>
        /// Same logic as UploadPanelSizeClass, but reading the "DICOM Listener Panel" section.
        /// </summary>
        public class DicomListenerSizeClass
        {
            public DicomListenerSizeClass()
            {
                string iniFile = Functions.GetWinTempPath() + "DalsaTro.ini";
                string xstr = ReadWriteINIfile.ReadString("DICOM Listener Panel", "Top", iniFile);
                if (string.IsNullOrEmpty(xstr) || Convert.ToDecimal(xstr) < 0)
                {
                    top = 0;
                }
                else
                {
                    top = Convert.ToDouble(xstr);
                }

                xstr = ReadWriteINIfile.ReadString("DICOM Listener Panel", "Left", iniFile);
                if (string.IsNullOrEmpty(xstr) || Convert.ToDecimal(xstr) < 0)
                {
                    left = 0;
                }
                else
                {
                    left = Convert.ToDouble(xstr);
                }
            }

            public double top;
            public double left;
        }
    }
}
