/*
 * Edits the number and title of the chapter held in ConfigSystem. The constructor clears
 * _CHANGE_DATA and fills both boxes from the shared chapter values. Enter in the title box writes
 * any change to the database, copies it back into the shared values and sets _CHANGE_DATA before
 * closing. F2 cycles a marker on the title, and Ctrl+W closes without saving.
 */
using StoriesApplication.DAO;
using StoriesApplication.GUI.Message;
using System;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fRenameChapter.xaml
    /// </summary>
    public partial class fRenameChapter : Window
    {
        public fRenameChapter()
        {
            InitializeComponent();
            ConfigSystem._CHANGE_DATA = false;

            txbNumchap.Text = ConfigSystem._CHAPTER_NUMCHAP.ToString();
            txbName.Text = ConfigSystem._CHAPTER_NAME;
            txbName.SelectAll();
        }

        /// <summary>
        /// This runs on every key, so the number is parsed each time. Text that does not parse
        /// counts as 0, which is treated as a change unless the stored number is 0.
        /// </summary>
        private void txbName_KeyDown(object sender, KeyEventArgs e)
        {
            int numchap = ConfigSystem.ConvertStringToInt(txbNumchap.Text, 0);
            string name = txbName.Text.Trim();

            if (e.Key == Key.Enter)
            {
                // The title is compared after trimming, so added spaces alone close the window
                // without a database call.
                if (numchap != ConfigSystem._CHAPTER_NUMCHAP || name != ConfigSystem._CHAPTER_NAME)
                {
                    try
                    {
                        Chapters.UpdateNumChap_Title(numchap, name, ConfigSystem._CHAPTER_ID);
                        ConfigSystem._CHAPTER_NUMCHAP = numchap;
                        ConfigSystem._CHAPTER_NAME = name;
                        ConfigSystem._CHANGE_DATA = true;
                    }
                    catch (Exception ex)
                    {
                        // On failure the shared values and _CHANGE_DATA stay as they were, and the
                        // window still closes after the message.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            fMessageOk.Show(this, ex.Message);
                        }));
                    }
                }

                this.Close();
                e.Handled = true;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The masked test also accepts Ctrl+W with other modifiers held.
            if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                this.Close();
                e.Handled = true;
            }
            else if(e.Key == Key.F2)
            {
                // F2 cycles the title through three states: "Intro" becomes "Intro [raw]", then
                // "Intro ✓", then "Intro" again.
                if (!txbName.Text.Contains("[raw]") && !txbName.Text.Contains("✓"))
                {
                    txbName.Text += " [raw]";
                }
                else if (txbName.Text.Contains("[raw]"))
                {
                    txbName.Text = txbName.Text.Replace(" [raw]", "").Trim();
                    txbName.Text = txbName.Text.Trim() + " ✓";
                }
                else
                {
                    txbName.Text = txbName.Text.Replace(" [raw]", "").Replace(" ✓", "").Trim();
                }
            }
        }

        private void txbNumchap_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the number in the box; Enter in the title box compares it with the
            // shared chapter number, so a stepped value counts as a change.
            int current = ConfigSystem.ConvertStringToInt(txbNumchap.Text, 0);
            if (e.Key == Key.Up)
            {
                txbNumchap.Text = (current + 1).ToString();
                txbNumchap.CaretIndex = txbNumchap.Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (current > 0)
                {
                    txbNumchap.Text = (current - 1).ToString();
                    txbNumchap.CaretIndex = txbNumchap.Text.Length;
                    e.Handled = true;
                }
            }
            else if(e.Key == Key.Enter)
            {
                txbName.Focus();
                e.Handled = true;
            }
        }
    }
}
