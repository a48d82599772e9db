/*
 * A configurable message dialog. The caller passes the message, an optional checkbox, optional No
 * and Cancel buttons and the button captions. After the window closes, the caller reads IsOK,
 * IsCancel and IsNotShow.
 */
using System.Windows;
using System.Windows.Controls;


namespace DalsaTro
{
    /// <summary>
    /// frmDialog.xaml 的交互逻辑
    /// </summary>
    public partial class frmDialog : Window
    {
        /// <summary>
        /// All three flags start false, so closing with the title-bar button reports neither OK nor
        /// Cancel.
        /// </summary>
        public bool IsNotShow = false;
        public bool IsOK = false;
        public bool IsCancel = false;
        public frmDialog()
        {
            InitializeComponent();
        }

        public frmDialog(string info, string checkboxContent, bool bShowCheckbox, bool bShowCancel, bool bShowNo, string textYes, string textNo, string textCancel)
        {
            InitializeComponent();
            this.lblText.Content = info;
            if (bShowCheckbox)
            {
                this.chkShow.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.chkShow.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The checkbox text and button captions are set even when those controls are
            // collapsed.
            this.chkShow.Content = checkboxContent;
            this.btnCancel.Visibility = bShowCancel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.btnNo.Visibility = bShowNo ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.btnYes.Content = textYes;
            this.btnNo.Content = textNo;
            this.btnCancel.Content = textCancel;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            // Comparing with true turns a null IsChecked into false.
            this.IsNotShow = chkShow.IsChecked == true;
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            IsOK = true;
            this.IsNotShow = chkShow.IsChecked == true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // IsCancel is what tells Cancel apart from No, since both leave IsOK false.
            IsCancel = true;
            IsOK = false;
            this.IsNotShow = chkShow.IsChecked == true;
            this.Close();
        }
    }
}
