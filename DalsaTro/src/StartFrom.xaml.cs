/*
 * Runs the main window: on load it reads the settings file, tries the saved log-in and opens a
 * mailslot whose messages name a folder to upload. A manual log-in saves the credentials,
 * encrypted, to DalsaTro.ini and enables the upload button. Uploads start from the button or from
 * a mailslot message, both through OpenUpload, which shows the upload dialog modally and
 * afterwards reports either an expired session or the dialog's exit value.
 */
using System;
using System.Windows;
using FenviBex.Utils;
using SharedLibraries;
using DalsaTro.AppClass;

namespace DalsaTro
{
    /// <summary>
    /// The main window: log-in, the Upload Studies window, Preferences, and the folders that the
    /// DICOM dashboard hands over through the mailslot.
    /// </summary>
    public partial class StartFrom : Window
    {
        /// <summary>
        /// Created on load and closed when the window closes; null until Loaded has run.
        /// </summary>
        private csMailSlot m_mailSlot;

        public StartFrom()
        {
            InitializeComponent();
        }

        private void StartFrom_Loaded(object sender, RoutedEventArgs e)
        {
            ProcessData.ReadINI();
            string loginStr = string.Empty;
            // The saved log-in's result decides whether the upload button starts enabled.
            ShowLoggedIn(ProcessData.Login(ref loginStr));

            // The name is \\.\mailslot\DalsaTroMailSlot, where '.' stands for the local computer.
            m_mailSlot = new csMailSlot(string.Format("\\\\{0}\\mailslot\\{1}", ".", "DalsaTroMailSlot"));
            m_mailSlot.UploadImagesFromSpecificFolder += UploadImagesFromSpecificFolder;
            // The handler is attached before Connect, so it is in place by the time messages can
            // arrive.
            m_mailSlot.Connect();
        }

        private void StartFrom_Closed(object sender, EventArgs e)
        {
            // Covers a window that closes before Loaded ran.
            if (m_mailSlot != null)
            {
                m_mailSlot.Close();
            }
        }

        private void ShowLoggedIn(bool loggedIn)
        {
            btnUpload.IsEnabled = loggedIn;
            // On failure the name, server and status texts are left as they are; each caller sets
            // the status text itself.
            if (loggedIn)
            {
                txtUserName.Text = ShareTypes.settings.UserName;
                txtServer.Text = ShareTypes.settings.ServerIP;
                txtStatus.Text = "Logged in as " + ShareTypes.settings.UserName + ".";
            }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!ProcessData.Login(txtUserName.Text, txtPassword.Password, txtServer.Text))
            {
                ShowLoggedIn(false);
                txtStatus.Text = "Log-in failed.";
                return;
            }
            // Saved where ProcessData.ReadLoginString reads it; the last field 1 allows the log-in
            // at the next start.
            string login = txtUserName.Text + ";" + txtPassword.Password + ";" + txtServer.Text + ";1";
            // The whole string, password included, is stored encrypted under the DATA_TRANSFER
            // section, key Login, of DalsaTro.ini in the temp folder; e.g. user a, password b,
            // server c gives "a;b;c;1" before encryption.
            ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Login", CryptorEngine.Encrypt(login, true),
                FenviBex.Common.Functions.GetWinTempPath() + @"DalsaTro.ini");
            ShowLoggedIn(true);
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Clears the flag a mailslot upload sets, so a manual upload after one does not still
            // carry it.
            ShareTypes.settings.isDicomListener = false;
            OpenUpload();
        }

        private void btnPreference_Click(object sender, RoutedEventArgs e)
        {
            Preference preference = new Preference();
            preference.Owner = this;
            preference.ShowDialog();
        }

        /// <summary>
        /// Raised on the mailslot's thread: the upload for that folder opens on the window's thread,
        /// unless an upload window is open.
        /// </summary>
        private void UploadImagesFromSpecificFolder(string folder)
        {
            // BeginInvoke queues the work without waiting, so the mailslot thread goes back to its
            // own work at once.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Read on the window's thread, where OpenUpload sets it; a folder that arrives
                // while a dialog is open is dropped, not queued.
                if (ShareTypes.settings.bUploadOpen)
                {
                    return;
                }
                ShareTypes.settings.isDicomListener = true;
                ShareTypes.settings.isFromDicomDashboard = true;
                // The folder and the two flags reach the upload window only through settings, so
                // they are set before it is created.
                ShareTypes.settings.DataTempFolder = folder;
                OpenUpload();
            }));
        }

        private void OpenUpload()
        {
            // The server folder name: writeTXT cuts its last three characters.
            PatientsInfo upload = new PatientsInfo(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            upload.Owner = this;
            // Set before ShowDialog so that a mailslot message handled during the dialog is
            // refused.
            ShareTypes.settings.bUploadOpen = true;
            // ShowDialog blocks here until the dialog closes, while the dispatcher still runs
            // queued work such as mailslot callbacks.
            upload.ShowDialog();
            // Read after the dialog closes; an expired session disables uploading until a new
            // log-in.
            if (upload.bExpired)
            {
                ShowLoggedIn(false);
                txtStatus.Text = "The session expired. Please log in again.";
            }
            else
            {
                txtStatus.Text = "Upload: " + upload.iExit + ".";
            }
        }
    }
}
