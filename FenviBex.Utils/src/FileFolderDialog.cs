using System;
using System.IO;
using System.Windows.Forms;

namespace FenviBex.Common
{
    /// <summary>
    /// Picks a file, a folder (opened, then confirmed with the file name left as it is) or several
    /// files.
    /// </summary>
    public class FileFolderDialog
    {
        private const string FolderSelection = "Folder Selection";

        /// <summary>
        /// The folder the dialog opens in; after OK the file or folder picked.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// Null for a single pick, else the files picked joined by ';'.
        /// </summary>
        public string SelectedPaths { get; private set; }

        public DialogResult ShowDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                dialog.CheckFileExists = false;
                dialog.ValidateNames = false;
                dialog.FileName = FolderSelection;
                if (Directory.Exists(SelectedPath))
                {
                    dialog.InitialDirectory = SelectedPath;
                }

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    if (dialog.FileNames.Length > 1)
                    {
                        SelectedPaths = string.Join(";", dialog.FileNames);
                        SelectedPath = dialog.FileNames[0];
                    }
                    else
                    {
                        SelectedPaths = null;
                        SelectedPath = File.Exists(dialog.FileName) ? dialog.FileName : Path.GetDirectoryName(dialog.FileName);
                    }
                }
                return result;
            }
        }
    }
}
