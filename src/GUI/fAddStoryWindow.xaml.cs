/*
 * Lets the user add a story by typing a name and pressing Enter, which calls Stories.Insert and
 * then closes the window. ConfigSystem._CHANGE_DATA tells the caller whether anything was added:
 * it is true only after a successful insert, and false after a close without adding, an empty name
 * or a failed insert.
 */
using System;
using System.Windows.Input;

using StoriesApplication.DAO;

using StoriesApplication.GUI.Message;

namespace StoriesApplication.GUI
{
    /// <summary>
    /// Interaction logic for fAddStoryWindow.xaml
    /// </summary>
    public partial class fAddStoryWindow
    {
        public fAddStoryWindow()
        {
            InitializeComponent();
        }

        private void AddStoryWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Control + W
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                // Reuses the menu handler, so Ctrl+W also resets the change flag before closing.
                mnsClose_Click(sender, e);
            }
        }

        private void mnsClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ConfigSystem._CHANGE_DATA = false;
            this.Close();
        }

        private void txbName_KeyDown(object sender, KeyEventArgs e)
        {
            // key enter
            if (e.Key == Key.Enter)
            {
                string name = txbName.Text.Trim();
                if (name.Length == 0)
                {
                    // A name of only spaces trims to empty, so nothing is inserted and the window
                    // simply closes.
                    ConfigSystem._CHANGE_DATA = false;
                }
                else
                {
                    try
                    {
                        txbName.IsEnabled = false;

                        Stories.Insert(name);

                        ConfigSystem._CHANGE_DATA = true;
                    }
                    catch(Exception ex)
                    {
                        // A failed insert counts as no change, and the exception message is shown
                        // before the window closes.
                        ConfigSystem._CHANGE_DATA = false;
                        this.Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
                    }
                }
                // Reached in every Enter case (empty name, success or failure), so one Enter
                // always ends the dialog.
                this.Close();
            }
        }
    }
}
