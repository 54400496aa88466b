/*
 * Imports chapters into the current story (ConfigSystem._STORY_ID) from a file holding a JSON
 * array of chapter number, name and content. Loading the window opens the file picker straight
 * away. Picking a file stores its path, remembers the folder in config and enables Start. Start
 * runs a worker that guesses the content format from the first chapter only and turns each chapter
 * into plain text. From that text it derives the word count, XAML content and HTML preview, then
 * inserts or updates the chapter by number. Finally it updates the chapter count and word total,
 * lists failed chapters, sets ConfigSystem._CHANGE_DATA to true and closes.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using StoriesApplication.GUI.Message;

namespace StoriesApplication.GUI
{
    /// <summary>
    /// One element of the imported JSON array. Json.NET matches these properties to keys without
    /// regard to case, and a missing Numchap stays 0.
    /// </summary>
    public class ImportChapter
    {
        public int Numchap { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Interaction logic for fImportStoryWindow.xaml
    /// </summary>
    public partial class fImportStoryWindow : Window
    {
        public fImportStoryWindow()
        {
            InitializeComponent();
            // Cleared on open. Only the end of the import worker sets it to true, whether or not
            // the import hit an error.
            ConfigSystem._CHANGE_DATA = false;
            lbName.Text = ConfigSystem._STORY_NAME.ToUpper();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Start is enabled only after a file is chosen and is disabled once an import
                // starts, so Enter cannot launch a second import.
                if (btnStart.IsEnabled) { btnStart_Click(sender, e); }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                Close();
            }
        }

        /// <summary>
        /// Written by btnBrowse_Click and read by the import worker. Start stays disabled while it
        /// is still empty.
        /// </summary>
        private string filePath = "";
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The picker suggests "<story name>.data" only when that file exists in the last used
            // folder. Otherwise it opens in that folder with no name.
            string selectedFileName = ConfigSystem._STORY_NAME + ".data";
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = ConfigSystem._LAST_USED_DIRECTORY;
                openFileDialog.Filter = "Data Text files (*.data;*.txt)|*.data;*.txt";
                openFileDialog.Title = "Select a file";
                openFileDialog.Multiselect = false;
                // If building this path or opening the dialog throws, the catch below opens a
                // plain dialog with no starting folder or name.
                string initialFilePath = System.IO.Path.Combine(openFileDialog.InitialDirectory, selectedFileName);
                if (File.Exists(initialFilePath))
                {
                    openFileDialog.FileName = selectedFileName;
                    // ShowDialog returns a nullable bool, so a cancelled dialog leaves the path,
                    // the Start button and the saved folder as they were.
                    if (openFileDialog.ShowDialog() == true)
                    {
                        btnStart.IsEnabled = true;
                        txbPath.Text = openFileDialog.FileName;
                        filePath = openFileDialog.FileName;
                        // The folder is saved to config at once so the next browse starts there.
                        ConfigSystem._LAST_USED_DIRECTORY = System.IO.Path.GetDirectoryName(filePath);
                        ConfigSystem.SaveConfig();
                        txbPath.Focus();
                    }
                }
                else
                {
                    if (openFileDialog.ShowDialog() == true)
                    {
                        btnStart.IsEnabled = true;
                        txbPath.Text = openFileDialog.FileName;
                        filePath = openFileDialog.FileName;
                        ConfigSystem._LAST_USED_DIRECTORY = System.IO.Path.GetDirectoryName(filePath);
                        ConfigSystem.SaveConfig();
                        txbPath.Focus();
                    }
                }
            }
            catch
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Data Text files (*.data;*.txt)|*.data;*.txt";
                openFileDialog.Title = "Select a file";
                openFileDialog.Multiselect = false;
                if (openFileDialog.ShowDialog() == true)
                {
                    btnStart.IsEnabled = true;
                    txbPath.Text = openFileDialog.FileName;
                    filePath = openFileDialog.FileName;
                    ConfigSystem._LAST_USED_DIRECTORY = System.IO.Path.GetDirectoryName(filePath);
                    ConfigSystem.SaveConfig();
                    txbPath.Focus();
                }
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // All three buttons stay disabled until the worker closes the window.
            btnExit.IsEnabled = btnStart.IsEnabled = btnBrowse.IsEnabled = false;

            new Thread(() =>
            {
                // count drives the progress bar and advances for every chapter, failed or not.
                // current_chapters advances only on success, so after n successful chapters it
                // holds n.
                int count = 1;
                // Stays 0 when the file cannot be read or parsed, which makes the chapter-count
                // update below do nothing.
                int total_chapter = 0;
                int current_chapters = 0;
                // Numbers of the chapters that threw, listed to the user at the end.
                List<int> failed_chapters = new List<int>();
                try
                {
                    // Đọc nội dung từ file JSON và chuyển thành danh sách
                    string jsonContent = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    // Reading or parsing errors, including a null list, are caught by the outer
                    // catch. When that happens the chapter count stays as it is, and the word total
                    // below is read back from the stored chapters.
                    List<ImportChapter> listChaps = JsonConvert.DeserializeObject<List<ImportChapter>>(jsonContent);

                    // Kiểm tra format
                    total_chapter = listChaps.Count;
                    // An empty array skips the whole loop, but the word total below is still
                    // recomputed.
                    if (listChaps.Count > 0)
                    {
                        // Only the first chapter's content decides the format for every chapter.
                        // If both checks pass, the label says txt but the loop still converts as
                        // RTF, because it tests isRtf first.
                        bool isRtf = ConfigSystem.IsRtf(listChaps[0].Content);
                        bool isXaml = ConfigSystem.IsValidFlowDocumentOrSection(listChaps[0].Content);
                        if (isRtf && !isXaml)
                        {
                            lbScan.Dispatcher.Invoke(new Action(() =>
                            {
                                lbScan.Text = string.Format("Found: {0} chapters.rtf", total_chapter.ToString());
                            }));
                        }
                        else if (isXaml && !isRtf)
                        {
                            lbScan.Dispatcher.Invoke(new Action(() =>
                            {
                                lbScan.Text = string.Format("Found: {0} chapters.xaml", total_chapter.ToString());
                            }));
                        }
                        else
                        {
                            lbScan.Dispatcher.Invoke(new Action(() =>
                            {
                                lbScan.Text = string.Format("Found: {0} chapters.txt", total_chapter.ToString());
                            }));
                        }

                        // The bar's maximum is the chapter count in the file, matching count,
                        // which starts at 1.
                        pgbProcess.Dispatcher.Invoke(new Action(() =>
                        {
                            pgbProcess.Maximum = total_chapter;
                        }));

                        foreach (ImportChapter chap in listChaps)
                        {
                            try
                            {
                                // Kiểm tra kiểu 1
                                int numchap = chap.Numchap;
                                string name = chap.Name;
                                if (isRtf)
                                {
                                    // The RTF is reduced to plain text first, and the word count,
                                    // XAML content and HTML preview are all built from that text,
                                    // so RTF formatting is not kept.
                                    string content_to_preview = ConfigSystem.ConvertRtfToPlainText(chap.Content);
                                    int wk = ConfigSystem.WordsCount(content_to_preview);
                                    string content = ConfigSystem.ConvertPlainTextToXaml(content_to_preview);
                                    string preview = ConfigSystem.SaveHTML(content_to_preview);
                                    // CheckChapterExist gives 0 when the story has no chapter with
                                    // this number, which leads to an insert. Any other value is
                                    // used as the id of the row to update.
                                    int check = DAO.Chapters.CheckChapterExist(numchap, ConfigSystem._STORY_ID);
                                    if (check == 0)
                                    {
                                        // The database call runs inside Dispatcher.Invoke, on the
                                        // UI thread, and the worker waits for it. An exception it
                                        // throws comes back through Invoke to the per-chapter
                                        // catch, which records the chapter as failed.
                                        lbStatus.Dispatcher.Invoke(new Action(() =>
                                        {
                                            lbStatus.Text = string.Format("Process: insert chapter {0}", numchap.ToString());
                                            DAO.Chapters.InsertChapterList(numchap, name, content, preview, wk, ConfigSystem._STORY_ID);
                                        }));
                                    }
                                    else
                                    {
                                        lbStatus.Dispatcher.Invoke(new Action(() =>
                                        {
                                            lbStatus.Text = string.Format("Process: update chapter {0}", numchap.ToString());
                                            DAO.Chapters.UpdateChapterList(numchap, name, content, preview, wk, check);
                                        }));
                                    }
                                }
                                else
                                {
                                    // Kiểm tra kiểu 2
                                    if (isXaml)
                                    {
                                        // XAML content is also flattened to plain text and rebuilt
                                        // as new XAML, so only its text carries over.
                                        string content_to_preview = ConfigSystem.XamlFragmentToPlainText(chap.Content);
                                        int wk = ConfigSystem.WordsCount(content_to_preview);
                                        string content = ConfigSystem.ConvertPlainTextToXaml(content_to_preview);
                                        string preview = ConfigSystem.SaveHTML(content_to_preview);
                                        int check = DAO.Chapters.CheckChapterExist(numchap, ConfigSystem._STORY_ID);
                                        if (check == 0)
                                        {
                                            lbStatus.Dispatcher.Invoke(new Action(() =>
                                            {
                                                lbStatus.Text = string.Format("Process: insert chapter {0}", numchap.ToString());
                                                DAO.Chapters.InsertChapterList(numchap, name, content, preview, wk, ConfigSystem._STORY_ID);
                                            }));
                                        }
                                        else
                                        {
                                            lbStatus.Dispatcher.Invoke(new Action(() =>
                                            {
                                                lbStatus.Text = string.Format("Process: update chapter {0}", numchap.ToString());
                                                DAO.Chapters.UpdateChapterList(numchap, name, content, preview, wk, check);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        // Trường hợp khác
                                        string content_to_preview = chap.Content;
                                        // Plain content is used as it is for the word count, the
                                        // XAML content and the preview.
                                        int wk = ConfigSystem.WordsCount(content_to_preview);
                                        string content = ConfigSystem.ConvertPlainTextToXaml(content_to_preview);
                                        string preview = ConfigSystem.SaveHTML(content_to_preview);
                                        int check = DAO.Chapters.CheckChapterExist(numchap, ConfigSystem._STORY_ID);
                                        if (check == 0)
                                        {
                                            lbStatus.Dispatcher.Invoke(new Action(() =>
                                            {
                                                lbStatus.Text = string.Format("Process: insert chapter {0}", numchap.ToString());
                                                DAO.Chapters.InsertChapterList(numchap, name, content, preview, wk, ConfigSystem._STORY_ID);
                                            }));
                                        }
                                        else
                                        {
                                            lbStatus.Dispatcher.Invoke(new Action(() =>
                                            {
                                                lbStatus.Text = string.Format("Process: update chapter {0}", numchap.ToString());
                                                DAO.Chapters.UpdateChapterList(numchap, name, content, preview, wk, check);
                                            }));
                                        }
                                    }
                                }

                                pgbProcess.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Invoke waits for the UI, so the bar shows count before the
                                    // count++ below raises it.
                                    pgbProcess.Value = count;
                                }));
                            }
                            catch
                            {
                                // A chapter that throws is skipped and reported at the end. count
                                // still advances so the progress bar stays aligned, but
                                // current_chapters does not.
                                failed_chapters.Add(chap.Numchap);
                                count++;
                                continue;
                            }
                            count++;
                            current_chapters++;

                            // The pause follows successful chapters only; the continue in the
                            // catch skips it for a failed chapter.
                            Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read or parse failure lands here. The flag is cleared, yet the final step
                    // still sets it to true before closing.
                    ConfigSystem._CHANGE_DATA = false;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The message box is modal, so the worker waits and then goes on to update
                        // the counts.
                        fMessageOk.Show(this, ex.Message);
                    }));
                }

                try
                {
                    // The count changes only when the file has more chapters than the story holds,
                    // and it becomes the number imported without error. E.g. with 10 stored, 12 in
                    // the file and 2 failed, numchap becomes 10; with none failed it becomes 12.
                    if (total_chapter > ConfigSystem._STORY_CHAPTER)
                    {
                        lbStatus.Dispatcher.Invoke(new Action(() =>
                        {
                            lbStatus.Text = "Process: update numchap";
                            ConfigSystem._STORY_CHAPTER = current_chapters;
                            // The in-memory count and the stored count are both set, on the UI
                            // thread.
                            DAO.Stories.UpdateNumchap(current_chapters, ConfigSystem._STORY_ID);
                        }));
                    }

                    lbStatus.Dispatcher.Invoke(new Action(() =>
                    {
                        lbStatus.Text = "Process: update words";
                        // The story's word total is the sum over all of its stored chapters, so
                        // chapters not in the file, and chapters that failed, count as stored.
                        int total_wk = DAO.Chapters.getTotalWK();
                        // The total is kept as formatted text in ConfigSystem._STORY_WORD and as a
                        // number in the stored story.
                        ConfigSystem._STORY_WORD = ConfigSystem.formatNumber(total_wk);
                        DAO.Stories.UpdateWordCount((total_wk), ConfigSystem._STORY_ID);
                    }));
                }
                catch (Exception ex)
                {
                    // Errors in the count or word update are shown here. The worker still runs the
                    // final step and closes the window.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        fMessageOk.Show(this, ex.Message);
                    }));
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Failed numbers are joined with commas, e.g. "Chapters not imported: 3, 7".
                    // The box is modal, so the flag is set and the window closes only after the
                    // box is dismissed.
                    if (failed_chapters.Count > 0) fMessageOk.Show(this, "Chapters not imported: " + string.Join(", ", failed_chapters));
                    ConfigSystem._CHANGE_DATA = true;
                    this.Close();
                }));
            })
            {
                // As a background thread it does not keep the process alive if the app exits
                // mid-import.
                IsBackground = true
            }.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is brought forward and focused, then the file picker opens at once, so a
            // file can be chosen without pressing Browse.
            this.Activate();
            this.Focus();
            btnBrowse_Click(sender, e);
        }
    }
}
