/*
 * A window whose only behaviour is to close on Ctrl+W or Ctrl+S, with Control as the only modifier
 * held; the key is then marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fShowInfoFormChapters.xaml
    /// </summary>
    public partial class fShowInfoFormChapters : Window
    {
        public fShowInfoFormChapters()
        {
            InitializeComponent();
        }

        private void fShowChaptersFormInfo_KeyDown(object sender, KeyEventArgs e)
        {
            if((e.Key == Key.W || e.Key == Key.S) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.Close();
                e.Handled = true;
            }
        }
    }
}
