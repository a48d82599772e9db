using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace FenviBex.Common
{
    public static class Functions
    {
        /// <summary>
        /// The temp folder, with its trailing separator.
        /// </summary>
        public static string GetWinTempPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Deletes the folder's files and subfolders, read-only ones too. A missing folder is left
        /// alone.
        /// </summary>
        public static void Empty(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                return;
            }
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                Empty(subDirectory);
                subDirectory.Delete();
            }
        }

        /// <summary>
        /// The root of the CD drive that holds a disc, or "" when there is none.
        /// </summary>
        public static string ReturnCDDrive()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.CDRom && drive.IsReady)
                {
                    return drive.RootDirectory.FullName;
                }
            }
            return string.Empty;
        }
    }

    public static class UIElementExtensions
    {
        private static readonly Action EmptyDelegate = delegate { };

        /// <summary>
        /// Runs a render pass now, so a change shows before the UI thread goes on working.
        /// </summary>
        public static void Refresh(this UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
