/*
 * Shows and saves two startup preferences held in ShareTypes.settings. The constructor copies the
 * current in-memory flags into the checkboxes. Apply writes them back to the settings object,
 * stores each one encoded in DalsaTro.ini under the DATA_TRANSFER section, and adds or removes the
 * auto-start registration to match. The help hyperlink asks the service proxy for a help URL and
 * opens it, falling back to a fixed page.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Navigation;
using SharedLibraries;
using FenviBex.Utils;
using System.Reflection;
using DalsaTro.AppClass;



namespace DalsaTro
{
    /// <summary>
    /// Preference.xaml 的交互逻辑
    /// </summary>
    public partial class Preference : Window
    {
        public Preference()
        {
            InitializeComponent();

            // The checkboxes start from the in-memory settings; the INI file is not read again
            // here.
            this.chkstartup.IsChecked = ShareTypes.settings.bRunOnStartup;
            this.chklistener.IsChecked = ShareTypes.settings.bStartListener;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                // Casting bool? to bool needs a value, so a null IsChecked throws here; the catch
                // swallows it and the window still closes.
                ShareTypes.settings.bRunOnStartup = (bool)chkstartup.IsChecked;
                ShareTypes.settings.bStartListener = (bool)chklistener.IsChecked;
                string iniFile = FenviBex.Common.Functions.GetWinTempPath() + "DalsaTro.ini";
                // The flag is saved as the text "True" or "False" passed through
                // CryptorEngine.Encrypt, so the INI holds the encoded form rather than a plain
                // boolean.
                string strValue = CryptorEngine.Encrypt(ShareTypes.settings.bRunOnStartup ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Start On Startup", strValue, iniFile);

                #region 控制是否开机启动将应用程序写入到注册表
                // The path of the running assembly is both compared against and registered for
                // auto-start.
                string AppPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Registration changes only when it differs from the wanted state: it is removed
                // only if present and added only if missing.
                if (ShareTypes.settings.bRunOnStartup == false)
                {
                    if (ProcessData.IsAutoStartEnabled(ShareTypes.settings.DATA_TRANSFER, AppPath) == true)
                    {
                        ProcessData.UnSetAutoStart(ShareTypes.settings.DATA_TRANSFER);
                    }
                }
                else
                {
                    if (ProcessData.IsAutoStartEnabled(ShareTypes.settings.DATA_TRANSFER, AppPath) == false)
                    {
                        ProcessData.SetAutoStart(ShareTypes.settings.DATA_TRANSFER, AppPath);
                    }
                }
                #endregion

                #region 保存Dicom Listener启动时是否自动启动
                strValue = CryptorEngine.Encrypt(ShareTypes.settings.bStartListener ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Start Listener", strValue, iniFile);
                #endregion
            }
            catch (Exception)
            {
            }

            // Reached whether or not saving succeeded, so Apply always closes the window.
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            Diagram frm = new Diagram();
            // ShowDialog blocks until the dialog is closed.
            frm.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Used unless the service returns a usable address.
            string url = "https://www.help-portal.example/drive.aspx";


            //获取URL连接地址
            if (string.IsNullOrEmpty(ShareTypes.settings.BaseAddressUrl))
            {
                // Makes sure shared settings hold a base address before the proxy call.
                ShareTypes.settings.BaseAddressUrl = "https://www.data-service.example//DataService/dataTransfer";
            }
            ShareTypes.ServiceStatus status = UserServiceProxy.GetHelpPageURL();
            if (status.Success == true)
            {
                // On success, the status Message carries the help URL.
                url = status.Message;
            }

            Uri helpUri;
            if (string.IsNullOrEmpty(url)
                || !Uri.TryCreate(url, UriKind.Absolute, out helpUri)
                || (helpUri.Scheme != Uri.UriSchemeHttp && helpUri.Scheme != Uri.UriSchemeHttps))
            {
                url = "https://www.help-portal.example/drive.aspx";
            }

            Process.Start(new ProcessStartInfo(url));
            // Marks the event handled so the hyperlink does not navigate on its own after the
            // browser is launched.
            e.Handled = true;
        }
    }
}
