/*
 * Shows a modal message box centred on its owner window and reports how it was closed. Show
 * returns true only when Enter closed it, which also copies the message text to the clipboard.
 * Closing it any other way leaves Result false.
 */
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Message
{
    /// <summary>
    /// Interaction logic for fMessageOk.xaml
    /// </summary>
    public partial class fMessageOk : Window
    {
        public bool Result { get; private set; }

        public fMessageOk(string message)
        {
            InitializeComponent();
            txbMessage.Text = message;
        }

        public static bool Show(Window owner, string message)
        {
            var window = new fMessageOk(message)
            {
                Owner = owner,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            window.ShowDialog();
            // Read after ShowDialog returns, so it holds the close outcome.
            return window.Result;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Nếu nhấn Enter
            if (e.Key == Key.Return)
            {
                Result = true;
                Clipboard.SetText(txbMessage.Text);
                Close();
            }
        }
    }
}
