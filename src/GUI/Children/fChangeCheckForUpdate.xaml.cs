/*
 * Edits the update-notice record. On load it fetches the available update entry, remembers its id,
 * and fills the version box with that entry's version already incremented, along with the entry's
 * message. Ctrl+S inserts a new record when no entry was loaded or updates the loaded one, then
 * stores the version in ConfigSystem and saves the config. Ctrl+W closes without saving.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    public partial class fChangeCheckForUpdate : Window
    {
        /// <summary>
        /// Stays 0 when no entry was loaded; Ctrl+S uses it to choose between Insert and Update.
        /// </summary>
        private int _id = 0;
        public fChangeCheckForUpdate()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DTO.DTO_CheckForUpdate dtoCheckForUpdate = DAO.CheckForUpdate.CheckForUpdateAvailable();
            if (dtoCheckForUpdate.Id != 0)
            {
                _id = dtoCheckForUpdate.Id;
                // Because the incremented version is shown, saving without editing stores the next
                // version rather than the current one.
                txbVersion.Text = ConfigSystem.IncrementVersion(dtoCheckForUpdate.Version);
                txbMessage.Text = dtoCheckForUpdate.Message;
                txbMessage.CaretIndex = txbMessage.Text.Length;
            }
        }

        private void txbVersion_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbMessage.Focus();
                txbMessage.CaretIndex = txbMessage.Text.Length;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && (e.Key == Key.S))
            {
                string version = txbVersion.Text;
                string message = txbMessage.Text;

                // The record is written when either box has text; only when both are empty is it
                // skipped.
                if ((version != "") || (message != ""))
                {
                    if (_id == 0)
                    {
                        DAO.CheckForUpdate.Insert(version, message);
                    }
                    else
                    {
                        DAO.CheckForUpdate.Update(_id, version, message);
                    }
                }

                // Runs even when the record was skipped, so two empty boxes still store an empty
                // version in the config.
                ConfigSystem._VERSION = version;
                ConfigSystem.SaveConfig();

                this.Close();
                e.Handled = true;
            }
            else if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && (e.Key == Key.W))
            {
                this.Close();
                e.Handled = true;
            }
        }
    }
}
