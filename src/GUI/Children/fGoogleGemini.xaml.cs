using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fGoogleGemini.xaml
    /// </summary>
    public partial class fGoogleGemini : Window
    {
        public fGoogleGemini()
        {
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ckbClean.IsChecked = ConfigSystem._IS_CLEAR;
            ckbGetData.IsChecked = ConfigSystem._IS_CURRENT_DATA;
            txbPrompt.Text = ConfigSystem._CURRENT_PROMPT;
        }

        /// <summary>
        /// Saves the two toggles and the prompt for the caller to read after the window closes.
        /// </summary>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            ConfigSystem._IS_CLEAR = ckbClean.IsChecked == true;
            ConfigSystem._IS_CURRENT_DATA = ckbGetData.IsChecked == true;

            // An empty prompt is replaced with a built-in default prompt, which is also what gets
            // saved.
            if (txbPrompt.Text.Length == 0)
                txbPrompt.Text = "=> Dựa vào nội dung trên, viết lại cho mượt mà và tả cảnh hay hơn, văn phong tiên hiệp, bối cảnh tu tiên, viết ít nhất 3000 từ";

            ConfigSystem._PROMPT = ConfigSystem._CURRENT_PROMPT = txbPrompt.Text;
            // Closing with Ctrl+W skips this method, leaving the saved prompt and toggles
            // unchanged. Only this way of closing tells the editor to send the prompt.
            DialogResult = true;
        }
    }
}
