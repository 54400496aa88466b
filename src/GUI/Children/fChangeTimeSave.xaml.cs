/*
 * Adjusts the editor's autosave interval. Up and Down change ConfigSystem._EDITOR_TIMESAVE
 * directly, and Return sets _CHANGE_DATA and closes the window.
 */
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    public partial class fChangeTimeSave : Window
    {
        public fChangeTimeSave()
        {
            InitializeComponent();

            txbName.Text = ConfigSystem._EDITOR_TIMESAVE.ToString();
            txbName.CaretIndex = txbName.Text.Length;
        }

        private void txbName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ConfigSystem._CHANGE_DATA = true;
                this.Close();
                e.Handled = true;
            }
            // Up and Down write straight into the shared setting, so a change made this way stays
            // even if the window is closed without Return. Typed text is never read back.
            if (e.Key == Key.Up)
            {
                // Up stops at 120: from 119 it goes to 120 and then no further.
                if (ConfigSystem._EDITOR_TIMESAVE < 120)
                {
                    ConfigSystem._EDITOR_TIMESAVE++;
                    txbName.Text = ConfigSystem._EDITOR_TIMESAVE.ToString();
                    txbName.CaretIndex = txbName.Text.Length;
                }
            }
            if (e.Key == Key.Down)
            {
                // Down allows 0 to become -1, so -1 is the lowest value that can be reached.
                if (ConfigSystem._EDITOR_TIMESAVE > -1)
                {
                    ConfigSystem._EDITOR_TIMESAVE--;
                    txbName.Text = ConfigSystem._EDITOR_TIMESAVE.ToString();
                    txbName.CaretIndex = txbName.Text.Length;
                }
            }
        }
    }
}
