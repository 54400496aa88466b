/*
 * Shows the detail rows of the chapter whose id and name were placed in ConfigSystem before the
 * window opened. Loading fills the grid from ChapterDetails.getAllByChapterId. Double-clicking a
 * row fetches that row's content by its id and shows it in the rich text box. Any error from
 * either lookup is shown in a message box. The window can be dragged by its border and closed with
 * Ctrl+W or the close button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using StoriesApplication.GUI.Message;

namespace StoriesApplication.GUI
{
    public partial class fChapterDetail
    {
        public fChapterDetail()
        {
            InitializeComponent();

            // The title is read once at construction, so ConfigSystem._CHAPTER_NAME must be set
            // before the window is created.
            lbTitle.Text = "[Details] " + ConfigSystem._CHAPTER_NAME;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // WPF's DragMove needs the left button to be down, which is why the button is
                // checked first.
                DragMove();
            }
        }

        private void fChapterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadChapterDetails();
        }

        private void LoadChapterDetails()
        {
            try
            {
                // Lấy chi tiết chapter và gán vào DataGrid
                dgvMain.ItemsSource = ChapterDetails.getAllByChapterId(ConfigSystem._CHAPTER_ID);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Control + W
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void dgvMain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgvMain.Items.Count > 0)
            {
                // The as-cast gives null when the double-click selected nothing or a non-detail
                // item, and then nothing happens.
                DTO_ChapterDetails row = dgvMain.SelectedItem as DTO_ChapterDetails;
                if (row != null)
                {
                    try
                    {
                        string content = ChapterDetails.getContentById(row.Id);
                        // Clearing first makes the new content replace the previous row's text
                        // instead of being added after it.
                        rtxbMain.Document.Blocks.Clear();
                        rtxbMain.AppendText(content);
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
                    }
                }
            }
        }
    }
}
