/*
 * Lets the user set the chapter count of the current story directly. The box starts at
 * ConfigSystem._STORY_CHAPTER, and Return writes the number to the database through
 * Stories.UpdateNumchap and then to the shared count. _CHANGE_DATA reports success to the caller.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    public partial class fChangeNumchapForStory : Window
    {
        public fChangeNumchapForStory()
        {
            InitializeComponent();
            // Cleared on open so the caller sees false unless Return saves successfully; closing
            // with Ctrl+W keeps it false.
            ConfigSystem._CHANGE_DATA = false;

            txbNumchap.Text = ConfigSystem._STORY_CHAPTER.ToString();
            txbNumchap.CaretIndex = txbNumchap.Text.Length;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && (e.Key == Key.W))
            {
                this.Close();
            }
        }

        private void txbNumchap_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the number in the box only; the shared chapter count changes when
            // Return saves it, and closing with Ctrl+W leaves it as it was.
            int current = ConfigSystem.ConvertStringToInt(txbNumchap.Text, 0);
            if (e.Key == Key.Up)
            {
                txbNumchap.Text = (current + 1).ToString();
                txbNumchap.CaretIndex = txbNumchap.Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // Down stops at 0; at 0 the key is left unhandled.
                if (current > 0)
                {
                    txbNumchap.Text = (current - 1).ToString();
                    txbNumchap.CaretIndex = txbNumchap.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                int numchap = ConfigSystem.ConvertStringToInt(txbNumchap.Text, 0);
                // A value below zero skips the save, but the window still closes; text that falls
                // back to 0 passes and saves 0.
                if (numchap > -1)
                {
                    try
                    {
                        DAO.Stories.UpdateNumchap(numchap, ConfigSystem._STORY_ID);

                        // Updated only after the database call returns, so a failed update leaves
                        // the shared count unchanged.
                        ConfigSystem._STORY_CHAPTER = numchap;
                        ConfigSystem._CHANGE_DATA = true;
                    }
                    catch (Exception ex)
                    {
                        ConfigSystem._CHANGE_DATA = false;

                        this.Dispatcher.Invoke(() =>
                        {
                            Message.fMessageOk.Show(this, ex.Message);
                        });
                    }
                }

                this.Close();
                e.Handled = true;
            }

        }
    }
}
