/*
 * A login window that checks the typed username and password through DAO.Accounts, stores the
 * outcome in ConfigSystem._LOGIN_CHECK and closes on success. Enter in the username box moves to
 * the password box, Enter there checks the account, and Ctrl+N creates an account instead. After
 * loading, the window stays topmost for three seconds and puts focus in the username box.
 */
using StoriesApplication.GUI.Message;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI
{
    /// <summary>
    /// Interaction logic for fLoginScreenWindow.xaml
    /// </summary>
    public partial class fLoginScreenWindow : Window
    {
        public fLoginScreenWindow()
        {
            InitializeComponent();
        }

        private void txbUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbPassword.Focus();
            }
        }

        private void txbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // With ConfigSystem._IS_LOGIN_CHANGE_UPDAGE set, a failed check only clears the
                // flag and shows no message.
                if (ConfigSystem._IS_LOGIN_CHANGE_UPDAGE == false)
                {
                    if (DAO.Accounts.CheckAccount(txbUsername.Text, txbPassword.Password) == true)
                    {
                        ConfigSystem._LOGIN_CHECK = true;
                        Close();
                    }
                    else
                    {
                        ConfigSystem._LOGIN_CHECK = false;
                        Message.fMessageOk.Show(this, "The username or password is incorrect.");
                    }
                }
                else
                {
                    if (DAO.Accounts.CheckAccount(txbUsername.Text, txbPassword.Password) == true)
                    {
                        ConfigSystem._LOGIN_CHECK = true;
                        Close();
                    }
                    else ConfigSystem._LOGIN_CHECK = false;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OnOperationCompleted();
        }
        private void OnOperationCompleted()
        {
            this.Topmost = true;
            this.Activate();
            this.Focus();
            this.txbUsername.Focus();
            // The delay is awaited inside a dispatcher callback, so Topmost is reset on the UI
            // thread three seconds later without blocking input.
            this.Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(3000);
                this.Topmost = false;
            });
        }

        /// <summary>
        /// PreviewKeyDown tunnels from the window before the text boxes see the key, so Ctrl+N is
        /// caught whichever box has focus.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Only the username must be non-empty; an empty password is passed on to
                // CreateAccount.
                if (txbUsername.Text.Length > 0)
                {
                    // A false result is reported as an existing login name.
                    if (DAO.Accounts.CreateAccount(txbUsername.Text, txbPassword.Password) == true)
                    {
                        ConfigSystem._LOGIN_CHECK = true;
                        Close();
                    }
                    else
                    {
                        ConfigSystem._LOGIN_CHECK = false;
                        Message.fMessageOk.Show(this, "The login name already exists in the system.");
                    }
                }
                else
                {
                    Message.fMessageOk.Show(this, "Please enter username and password to create an account.");
                }
            }
        }
    }
}
