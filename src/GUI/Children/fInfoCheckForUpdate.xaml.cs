/*
 * Modal yes/no dialog that shows a version and a message. Show opens it centered on the owner,
 * blocks in ShowDialog and then returns Result, which is true only when the yes path ran.
 */
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fInfoCheckForUpdate.xaml
    /// </summary>
    public partial class fInfoCheckForUpdate : Window
    {
        /// <summary>
        /// Result stays false when the window is closed any other way, such as from the title bar.
        /// </summary>
        public bool Result { get; private set; } = false;

        public fInfoCheckForUpdate(string version, string mess)
        {
            InitializeComponent();

            txbVersion.Text = "V" + version;
            txbMessage.Text = mess;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return answers yes and every other key answers no, so any keystroke closes the
            // dialog.
            if(e.Key == Key.Return)
            {
                btnYes_Click(sender, e);
            }
            else
            {
                btnNo_Click(sender, e);
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        public static bool Show(Window owner, string version, string message)
        {
            fInfoCheckForUpdate f = new fInfoCheckForUpdate(version, message)
            {
                Owner = owner,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            f.ShowDialog();
            return f.Result;
        }
    }
}
