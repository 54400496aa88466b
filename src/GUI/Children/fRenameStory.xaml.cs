/*
 * Renames the current story. The window takes its size from the shared form dimensions, shows the
 * shared story name selected and clears _CHANGE_DATA. Enter writes the trimmed name to the
 * database and updates the shared name and flag, while Ctrl+W closes without saving.
 */
using StoriesApplication.DAO;
using StoriesApplication.GUI.Message;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fRenameStory.xaml
    /// </summary>
    public partial class fRenameStory : Window
    {
        public fRenameStory()
        {
            InitializeComponent();
            ConfigSystem._CHANGE_DATA = false;
            this.Height = ConfigSystem._FORM_HEIGHT;
            this.Width = ConfigSystem._FORM_WIDTH;

            txbName.Text = ConfigSystem._STORY_NAME;
            txbName.SelectAll();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                this.Close();
                e.Handled = true;
            }
        }

        private void txbName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string name = txbName.Text.Trim();
                // A name that trims to nothing skips the rename; the window still closes and
                // _CHANGE_DATA stays false.
                if(name.Length > 0)
                {
                    try
                    {
                        Stories.Rename(name, ConfigSystem._STORY_ID);
                        ConfigSystem._STORY_NAME = name;
                        ConfigSystem._CHANGE_DATA = true;
                    }
                    catch(Exception ex)
                    {
                        // A failed rename leaves the shared name and flag unchanged, and the
                        // message is shown before the window closes.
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
    }
}
