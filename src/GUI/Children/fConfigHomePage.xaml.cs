/*
 * Edits the application settings held in static ConfigSystem fields. The constructor copies the
 * current values into the text boxes, and Window_Loaded selects the matching model in the combo
 * box. Ctrl+S parses the three numeric boxes, writes every box back to ConfigSystem, calls
 * SaveConfig and closes the window, while Ctrl+W closes it with nothing written. Return in each
 * text box moves focus to the next box in a fixed loop that ends back at the username box.
 */
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fConfigHomePage.xaml
    /// </summary>
    public partial class fConfigHomePage : Window
    {
        public fConfigHomePage()
        {
            InitializeComponent();

            // The boxes start from the values already in ConfigSystem, so a save with no edits
            // writes the same values back.
            txbUsername.Text = ConfigSystem._USER;
            txbPassword.Text = ConfigSystem._PASS;
            txbFontSize.Text = ConfigSystem._FONT_SIZE.ToString();
            txbThreadSleep.Text = ConfigSystem.THREAD_SLEEP.ToString();
            txbParagraphBottom.Text = ConfigSystem._PARAGRAPH_BOTTOM.ToString();
            txbAppConnectionString.Text = ConfigSystem._APP_HOST;
            txbWriteConnectionString.Text = ConfigSystem._WRITE_HOST;
            // Moving the caret to the end of the text lets typing append to the username instead
            // of inserting before it.
            txbUsername.CaretIndex = txbUsername.Text.Length;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Because Modifiers is masked with Control, Ctrl+S still fires when Shift or Alt is
            // held as well.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.S)
            {
                // An empty or non-numeric number stops the save before any setting is changed.
                if (!int.TryParse(txbFontSize.Text, out int fontSize) || !int.TryParse(txbThreadSleep.Text, out int threadSleep) || !int.TryParse(txbParagraphBottom.Text, out int paragraphBottom))
                {
                    Message.fMessageOk.Show(this, "Font size, thread sleep and paragraph must be numbers.");
                    return;
                }
                // Only parsing is checked, so any int passes, such as -5 for the thread sleep;
                // these assignments run only after all three parses have succeeded.
                ConfigSystem._USER = txbUsername.Text;
                ConfigSystem._PASS = txbPassword.Text;
                ConfigSystem._FONT_SIZE = fontSize;
                ConfigSystem.THREAD_SLEEP = threadSleep;
                ConfigSystem._PARAGRAPH_BOTTOM = paragraphBottom;
                ConfigSystem._APP_HOST = txbAppConnectionString.Text;
                ConfigSystem._WRITE_HOST = txbWriteConnectionString.Text;
                // With no item selected, for instance when Window_Loaded found no item matching
                // _MODEL_NAME, the stored model name keeps its old value.
                System.Windows.Controls.ComboBoxItem item = cmbModelAI.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    ConfigSystem._MODEL_NAME = item.Content.ToString();
                }

                // SaveConfig comes after every field has been assigned, so it sees the new values.
                ConfigSystem.SaveConfig();
                Close();
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                Close();
            }
        }

        private void txbUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbPassword.Focus();
                txbPassword.CaretIndex = txbPassword.Text.Length;
            }
        }

        private void txbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbFontSize.Focus();
                txbFontSize.CaretIndex = txbFontSize.Text.Length;
            }
        }

        private void txbFontSize_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbThreadSleep.Focus();
                txbThreadSleep.CaretIndex = txbThreadSleep.Text.Length;
            }
        }

        private void txbThreadSleep_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbParagraphBottom.Focus();
                txbParagraphBottom.CaretIndex = txbParagraphBottom.Text.Length;
            }
        }

        private void txbParagraphBottom_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Unlike the earlier boxes, the two connection string boxes get focus without the
                // caret being moved to the end.
                txbAppConnectionString.Focus();
            }
        }

        private void txbAppConnectionString_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbWriteConnectionString.Focus();
            }
        }

        private void txbWriteConnectionString_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The last box sends focus back to the username box, which closes the Return loop.
                txbUsername.Focus();
                txbUsername.CaretIndex = txbUsername.Text.Length;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first item whose content text exactly equals _MODEL_NAME is selected; the
            // comparison is case-sensitive, and with no match the selection is left unchanged.
            foreach (System.Windows.Controls.ComboBoxItem item in cmbModelAI.Items)
            {
                if (item.Content.ToString() == ConfigSystem._MODEL_NAME )
                {
                    cmbModelAI.SelectedItem = item;
                    break;
                }
            }
        }
    }
}
