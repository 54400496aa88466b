/*
 * Shows a modal yes/no prompt. Show centres the dialog on its owner, blocks in ShowDialog and
 * returns Result. The Yes button or Return sets Result to true, and No sets it to false.
 */
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Message
{
    public partial class fMessageYesNo : Window
    {
        /// <summary>
        /// Defaults to false, so closing the window any other way, such as from the title bar,
        /// reads as No.
        /// </summary>
        public bool Result { get; private set; } // Giá trị người dùng chọn

        public fMessageYesNo(string message)
        {
            InitializeComponent();
            txbMessage.Text = message;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        public static bool Show(Window owner, string message)
        {
            fMessageYesNo dialog = new fMessageYesNo(message)
            {
                Owner = owner,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // ShowDialog blocks until the window closes, so Result is read only after the user has
            // chosen.
            dialog.ShowDialog();
            return dialog.Result;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return acts as Yes; no key is mapped to No.
            if (e.Key == Key.Return)
            {
                btnYes_Click(sender, e);
            }
        }
    }
}
