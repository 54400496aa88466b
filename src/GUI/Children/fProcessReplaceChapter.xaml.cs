/*
 * Applies the configured search-and-replace to every listed chapter of the current story and saves
 * each chapter. Window_Loaded runs the loop on a pool thread through Task.Run. For each chapter it
 * fetches the row with Chapters.getDetailForReplace, rewrites the name and the plain-text content,
 * rebuilds the preview and the XAML, and stores them with Chapters.UpdateReplace. Progress updates
 * and closing go through the window's dispatcher, and _CHANGE_DATA tells the caller that the data
 * changed.
 */
using StoriesApplication.DAO;
using StoriesApplication.GUI.Message;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fProcessReplaceChapter.xaml
    /// </summary>
    public partial class fProcessReplaceChapter : Window
    {
        public fProcessReplaceChapter()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbScan.Text = string.Format("Found: {0} chapter", ConfigSystem._STORY_CHAPTER);
            lbStatus.Text = "Process: ready replace";
            // Awaiting Task.Run keeps the UI thread free while the loop runs, and the async lambda
            // lets the loop await both the dispatcher and the delay.
            await Task.Run(async () =>
            {
                try
                {
                    DataTable dataUpdate = Chapters.getListReplace(ConfigSystem._STORY_ID);
                    int updateCount = 1;
                    int updateTotal = dataUpdate.Rows.Count;
                    await this.Dispatcher.InvokeAsync(() => pgbProcess.Maximum = updateTotal);

                    foreach (DataRow chapterUpdate in dataUpdate.Rows)
                    {
                        int chapterId = Convert.ToInt32(chapterUpdate["id"]);
                        DataRow dataChapter = Chapters.getDetailForReplace(chapterId);
                        string name = ConfigSystem.ReplaceText(dataChapter["name"].ToString(), ConfigSystem._SEARCH, ConfigSystem._REPLACE);
                        // Only XamlFragmentToPlainText is sent to the dispatcher; the replace,
                        // SaveHTML and the XAML rebuild all run on the pool thread.
                        string content = await this.Dispatcher.InvokeAsync(() => ConfigSystem.XamlFragmentToPlainText(dataChapter["content"].ToString()));
                        content = ConfigSystem.ReplaceText(content, ConfigSystem._SEARCH, ConfigSystem._REPLACE);
                        // The preview is built from the replaced plain text before that text is
                        // turned back into XAML, so both stored forms carry the same replacement.
                        string preview = ConfigSystem.SaveHTML(content);
                        content = ConfigSystem.ConvertPlainTextToXaml(content);
                        Chapters.UpdateReplace(name, content, preview, chapterId);

                        // The dispatcher call is awaited before updateCount++, so the first
                        // chapter shows as 1 and the bar reaches updateTotal on the last chapter.
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            lbStatus.Text = string.Format("Process: replace chapter {0}", updateCount);
                            pgbProcess.Value = updateCount;
                        });
                        updateCount++;
                        await Task.Delay(ConfigSystem.THREAD_SLEEP);
                    }

                    ConfigSystem._CHANGE_DATA = true;
                }
                catch (Exception ex)
                {
                    // An exception stops the loop and leaves earlier chapters already saved, so
                    // the caller still reloads.
                    ConfigSystem._CHANGE_DATA = true;
                    await this.Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message));
                }
                finally
                {
                    // The finally block closes the window after success and failure alike.
                    await this.Dispatcher.InvokeAsync(() => Close());
                }
            });
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                Close();
            }
        }
    }
}
