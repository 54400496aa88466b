/*
 * Collects a search text and a replacement for all chapters. Enter in the search box moves to the
 * replacement box. Enter there stores both strings in ConfigSystem unchanged, hides this window
 * and runs fProcessReplaceChapter as a modal dialog owned by it, then closes with _CHANGE_DATA
 * set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fReplaceAllChapter.xaml
    /// </summary>
    public partial class fReplaceAllChapter : Window
    {
        public fReplaceAllChapter()
        {
            InitializeComponent();
            txbSearch.Text = ConfigSystem._SEARCH;
            txbReplace.Text = ConfigSystem._REPLACE;

            txbSearch.Focus();
            txbSearch.CaretIndex = txbSearch.Text.Length;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the masked check in the rename windows, this requires Control alone, so
            // Ctrl+Shift+W does nothing here.
            if(e.Key == Key.W && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.Close();
                e.Handled = true;
            }
        }

        private void txbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                txbReplace.Focus();
                txbReplace.CaretIndex = txbReplace.Text.Length;
                e.Handled = true;
            }
        }

        private void txbReplace_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ConfigSystem._SEARCH = txbSearch.Text;
                ConfigSystem._REPLACE = txbReplace.Text;

                this.Hide();

                // ShowDialog blocks until the process window closes, and _CHANGE_DATA is then set
                // whatever that window did, even with an empty search.
                fProcessReplaceChapter fProcessReplace = new fProcessReplaceChapter();
                fProcessReplace.Owner = this;
                fProcessReplace.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                fProcessReplace.ShowDialog();

                this.Show();
                ConfigSystem._CHANGE_DATA = true;
                this.Close();
                e.Handled = true;
            }
        }
    }
}
