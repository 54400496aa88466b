/*
 * Shows a dialog that takes a chapter number and name and adds that chapter to the current story,
 * passing its state through static fields on ConfigSystem. The number box starts one past the
 * story's chapter count and can be stepped with the arrow keys. Return in the name box saves the
 * chapter. A number past the last chapter is inserted and appended directly. A lower number hides
 * this window and opens fUpdateNumchapForInsert with the _CHAPER_INSERT_* values and the
 * _INSERT_NEWCHAP flag already set. ConfigSystem._CHANGE_DATA tells the caller whether the add
 * succeeded.
 */
using StoriesApplication.DAO;
using StoriesApplication.GUI.Message;
using System;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    public partial class fAddNewChapter : Window
    {
        /// <summary>
        /// Number that the Up and Down arrows step from; digits typed into the box do not update
        /// it, so an arrow press starts again from the last stepped value.
        /// </summary>
        private int _CURRENT_NUMCHAP = 0;
        public fAddNewChapter()
        {
            InitializeComponent();

            // With a 12-chapter story the box shows 13, which by default lands in the append
            // branch below.
            _CURRENT_NUMCHAP = ConfigSystem._STORY_CHAPTER + 1;
            txbNumchap.Text = _CURRENT_NUMCHAP.ToString();
            txbName.SelectAll();
        }

        private void txbName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Passes 0 as the fallback for text that does not convert.
                int numchap = ConfigSystem.ConvertStringToInt(txbNumchap.Text, 0);
                string name = txbName.Text.Trim();
                // With an empty or whitespace-only name nothing is saved and _CHANGE_DATA is left
                // untouched, but the window still closes below.
                if (name.Length > 0)
                {
                    try
                    {
                        // These are set before either branch, so they are already in place when
                        // fUpdateNumchapForInsert is shown.
                        ConfigSystem._CHAPER_INSERT_NUMCHAP = numchap;
                        ConfigSystem._CHAPER_INSERT_NAME = name;

                        ConfigSystem._CHAPTER_NUMCHAP = numchap;
                        ConfigSystem._CHAPTER_NAME = name;

                        // For a 12-chapter story, 13 or 20 takes this branch; 5 or 12 goes to the
                        // else branch.
                        if (numchap > ConfigSystem._STORY_CHAPTER)
                        {
                            Chapters.Insert(numchap, name, ConfigSystem._STORY_ID);
                            Stories.UpdateNumchapForInsert(ConfigSystem._STORY_ID);

                            // Takes the newest id after the insert, so it must run after Insert.
                            ConfigSystem._CHAPTER_ID = Chapters.getNewId();
                            // The count becomes the number entered, not count plus one: entering
                            // 15 on a 12-chapter story sets it to 15.
                            ConfigSystem._STORY_CHAPTER = numchap;

                            ConfigSystem._CHANGE_DATA = true;
                        }
                        // A number up to the last chapter is inserted there and moves the chapters
                        // from that number on up by one.
                        else
                        {
                            ConfigSystem._INSERT_NEWCHAP = true;

                            // The window is hidden while the modal shift dialog runs; once
                            // ShowDialog returns, execution continues here and this window closes
                            // at the end.
                            this.Hide();

                            fUpdateNumchapForInsert fUpdateNumchapForInsert = new fUpdateNumchapForInsert();
                            fUpdateNumchapForInsert.Owner = this;
                            fUpdateNumchapForInsert.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            fUpdateNumchapForInsert.ShowDialog();

                            // An insert always adds exactly one chapter, whatever number it is
                            // placed at.
                            ConfigSystem._STORY_CHAPTER++;
                            ConfigSystem._CHAPTER_ID = Chapters.getNewId();

                            ConfigSystem._CHANGE_DATA = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ConfigSystem._CHANGE_DATA = false;

                        this.Dispatcher.Invoke(() =>
                        {
                            fMessageOk.Show(this, ex.Message);
                        });
                    }
                }

                // Runs after success, after an error message, and for an empty name alike.
                this.Close();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+W closes without saving anything.
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && (e.Key == Key.W))
            {
                this.Close();
            }
        }

        private void txbNumchap_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                _CURRENT_NUMCHAP++;
                txbNumchap.Text = _CURRENT_NUMCHAP.ToString();
                txbNumchap.CaretIndex = txbNumchap.Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // At 0 the key is not handled, so the text box gets the Down key itself.
                if (_CURRENT_NUMCHAP > 0)
                {
                    _CURRENT_NUMCHAP--;
                    txbNumchap.Text = _CURRENT_NUMCHAP.ToString();
                    txbNumchap.CaretIndex = txbNumchap.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                // Marked as handled so that Return only moves focus here and does not also trigger
                // the name box's save.
                txbName.Focus();
                e.Handled = true;
            }
        }
    }
}
