/*
 * Two WPF windows, where the first window's button hides it, opens the second as a modal dialog,
 * and brings the first back once that dialog closes.
 */
using System.Windows;
using System.Windows.Controls;


namespace StoriesApplication.GUI.Children
{
    public partial class fTestWindow : Window
    {
        public fTestWindow()
        {
            InitializeComponent();
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            fTestWondow2 testWindow = new fTestWondow2();
            // ShowDialog blocks until the dialog closes, so the Show below runs only afterwards.
            testWindow.ShowDialog();

            this.Show();
        }
    }

    public partial class fTestWondow2 : Window
    {
        public fTestWondow2()
        {
            InitializeComponent();
        }
    }
}
