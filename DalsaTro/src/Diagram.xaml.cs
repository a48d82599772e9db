/*
 * Fills the About window's product name and version from the running assembly when the window is
 * built; the close button only closes it.
 */
using System.Reflection;
using System.Windows;

namespace DalsaTro
{
    /// <summary>
    /// The About window: the program's name and version.
    /// </summary>
    public partial class Diagram : Window
    {
        public Diagram()
        {
            InitializeComponent();
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            txtProduct.Text = name.Name;
            txtVersion.Text = "Version " + name.Version;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
