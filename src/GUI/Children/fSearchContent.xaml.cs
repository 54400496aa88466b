/*
 * Asks for a search text, starting from the shared one. Enter stores it in ConfigSystem._SEARCH,
 * sets _CHANGE_DATA when it is non-empty, and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fSearchContent.xaml
    /// </summary>
    public partial class fSearchContent : Window
    {
        public fSearchContent()
        {
            InitializeComponent();
            txbName.Text = ConfigSystem._SEARCH;
            txbName.CaretIndex = txbName.Text.Length;
        }

        private void txbName_KeyDown(object sender, KeyEventArgs e)
        {
            string text = txbName.Text;
            if (e.Key == Key.Enter)
            {
                // Only an empty box clears the search; a box of spaces is kept as the search text
                // and counts as a change.
                if (string.IsNullOrEmpty(text))
                {
                    ConfigSystem._SEARCH = "";
                    ConfigSystem._CHANGE_DATA = false;
                }
                else
                {
                    ConfigSystem._SEARCH = text;
                    ConfigSystem._CHANGE_DATA = true;
                }
                this.Close();
                e.Handled = true;
            }
        }
    }
}
