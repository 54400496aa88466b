/*
 * Transfers a story's chapters in one of two directions, chosen by
 * ConfigSystem._CLONE_PUSH_WEBSITE, between the current story (ConfigSystem._STORY_ID, through
 * Chapters and Stories) and a story picked from WriteStories. Loading fills the combo box on a
 * worker thread and preselects the entry named like the current story. Browse or Enter disables
 * the controls and starts a worker. "push" inserts or updates each current chapter by number in
 * the picked story, and any other value copies the picked story's chapters into the current one.
 * Progress reaches the UI through Dispatcher.Invoke. Success closes the window, and
 * ShowThreadError reports a failure and re-enables the controls.
 */
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.WrireHost
{
    /// <summary>
    /// Interaction logic for fPushToWebsite.xaml
    /// </summary>
    public partial class fPushToWebsite : Window
    {
        public fPushToWebsite()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any value other than exactly "push" is treated as clone, here and in
            // btnBrowse_Click.
            if (ConfigSystem._CLONE_PUSH_WEBSITE == "push") lbName.Text = "[Push] " + ConfigSystem._STORY_NAME;
            else lbName.Text = "[Clone] " + ConfigSystem._STORY_NAME;
            LoadStories();
        }

        /// <summary>
        /// The stories are read on a worker thread and bound on the UI thread through
        /// Dispatcher.Invoke, because WPF controls may only be touched from the thread that owns
        /// them. This runs on load and again after Ctrl+N inserts a story.
        /// </summary>
        private void LoadStories()
        {
            new System.Threading.Thread(() =>
            {
                try
                {
                    List<StoriesApplication.DTO.DTO_WriteStories> stories = DAO.WriteStories.GetAll();
                    this.Dispatcher.Invoke(() =>
                    {
                        // ItemsSource is set to null before Items.Clear because WPF throws when
                        // Items is changed while an ItemsSource is bound.
                        cmbStories.ItemsSource = null;
                        cmbStories.Items.Clear();

                        cmbStories.ItemsSource = stories;
                        cmbStories.DisplayMemberPath = "Name";
                        cmbStories.SelectedValuePath = "Id";

                        if (stories.Count > 0 && !string.IsNullOrEmpty(ConfigSystem._STORY_NAME))
                        {
                            // The match is exact and case-sensitive. With duplicate names the
                            // first one wins, and with no match nothing is selected, so Browse
                            // does nothing until the user picks a story.
                            var selectedStory = stories.FirstOrDefault(s => s.Name == ConfigSystem._STORY_NAME);
                            if (selectedStory != null)
                            {
                                cmbStories.SelectedItem = selectedStory;
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    ShowThreadError(ex);
                }
            })
            {
                // As a background thread it does not keep the process alive if the app exits
                // mid-load.
                IsBackground = true
            }.Start();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // This test only needs Control among the modifiers, so Ctrl+Shift+W also closes the
            // window, while Ctrl+N below needs Control alone.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                this.Close();
            }
            else if (e.Key == Key.Return)
            {
                // Enter runs the same transfer as the button; KeyEventArgs is a RoutedEventArgs,
                // so it can be passed through.
                this.btnBrowse_Click(sender, e);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.N)
            {
                string name = ConfigSystem._STORY_NAME;
                int numchap = ConfigSystem._STORY_CHAPTER;
                // The stored word text loses its " words" suffix and its commas before parsing,
                // e.g. "12,345 words" becomes "12345" and then 12345. Any other leftover text
                // makes int.Parse throw.
                int wordcount = int.Parse(ConfigSystem._STORY_WORD.Replace(" words", string.Empty).Replace(",", string.Empty));
                WriteStories.Insert(name, numchap, wordcount);
                LoadStories();
            }
        }

        /// <summary>
        /// A database error or a count that does not parse on a background thread is shown from
        /// the UI thread, and the controls are enabled again.
        /// </summary>
        private void ShowThreadError(Exception ex)
        {
            // Invoke is synchronous and the message box is modal, so the worker thread waits until
            // the user dismisses it.
            this.Dispatcher.Invoke(() =>
            {
                GUI.Message.fMessageOk.Show(this, ex.Message);
                this.btnBrowse.IsEnabled = true;
                this.cmbStories.IsEnabled = true;
            });
        }

        /// <summary>
        /// Counts runs of text between single spaces. Tabs and line breaks do not split, so "a
        /// b\nc" gives ["a", "b\nc"] and 2. Null, empty or all-whitespace text gives 0.
        /// </summary>
        private int DemSoTu(string vanBan)
        {
            if (string.IsNullOrWhiteSpace(vanBan)) return 0;
            string[] tu = vanBan.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return tu.Length;
        }
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            if (cmbStories.Items.Count > 0 && cmbStories.SelectedItem != null)
            {
                if (ConfigSystem._CLONE_PUSH_WEBSITE == "push")
                {
                    // The controls stay disabled while the worker runs. Success closes the window,
                    // and failure re-enables them through ShowThreadError.
                    this.btnBrowse.IsEnabled = false;
                    this.cmbStories.IsEnabled = false;

                    // The selection is read here on the UI thread, before the worker starts,
                    // because the worker may not touch the combo box.
                    DTO.DTO_WriteStories dto = (DTO.DTO_WriteStories)this.cmbStories.SelectedItem;
                    int storyId = dto.Id;

                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // Rows come from the current story, each with name, numchap, wordcount
                            // and preview columns.
                            System.Data.DataTable dt = Chapters.getPushToWebsite(ConfigSystem._STORY_ID);
                            int count = 1;
                            int max = dt.Rows.Count;
                            this.Dispatcher.Invoke(() => { this.pgbProcess.Maximum = max; });
                            foreach (System.Data.DataRow dr in dt.Rows)
                            {
                                string name = dr["name"].ToString();
                                int numchap = int.Parse(dr["numchap"].ToString());
                                int wordcount = int.Parse(dr["wordcount"].ToString());
                                // Carriage returns become line feeds, so a "\r\n" break turns into
                                // "\n\n".
                                string content = ConfigSystem.getTextFromPreview(dr["preview"].ToString()).Replace("\r", "\n");
                                // Invoke is synchronous, so the UI reads count before the count++
                                // below changes it, and the bar runs from 1 to max.
                                this.Dispatcher.Invoke(() => { this.pgbProcess.Value = count; });

                                // CheckChapter gives -1 when the picked story has no chapter with
                                // this number, which leads to an insert. Any other value is the id
                                // of the row to update.
                                int id = WriteChapter.CheckChapter(numchap, storyId);
                                if (id == -1) WriteChapter.Insert(numchap, name, content, wordcount, storyId);
                                else WriteChapter.Update(numchap, name, content, wordcount, id);
                                count++;
                                System.Threading.Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                            }
                            // The picked story's chapter count becomes the number of rows pushed.
                            WriteStories.UpdateNumChap(max, storyId);

                            this.Dispatcher.Invoke(() => { 
                                this.Close();
                            });
                        }
                        catch (Exception ex)
                        {
                            ShowThreadError(ex);
                        }
                    })
                    {
                        IsBackground = true
                    }.Start();
                }
                else
                {
                    this.btnBrowse.IsEnabled = false;
                    this.cmbStories.IsEnabled = false;

                    DTO.DTO_WriteStories dto = (DTO.DTO_WriteStories)this.cmbStories.SelectedItem;
                    int storyId = dto.Id;

                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            System.Data.DataTable dt = WriteChapter.getIdAllChapter(storyId);
                            int count = 1;
                            int max = dt.Rows.Count;
                            this.Dispatcher.Invoke(() => { this.pgbProcess.Maximum = max; });

                            // When the picked story has more chapters than the current one,
                            // placeholder rows are added for the numbers after the current count.
                            // E.g. with a current count of 3 and 5 rows, Insert_Temp runs for 4
                            // and 5, so the lookup by number in the loop finds a row to update.
                            if (ConfigSystem._STORY_CHAPTER < dt.Rows.Count)
                            {
                                int vt_current = ConfigSystem._STORY_CHAPTER + 1;
                                for(int r = vt_current; r <= dt.Rows.Count; r++)
                                {
                                    Chapters.Insert_Temp(r, ConfigSystem._STORY_ID);
                                }
                            }
                            // The chapter count is set before the loop to the number of remote
                            // chapters when that is more, so local chapters past it stay counted.
                            Stories.UpdateNumchap(Math.Max(dt.Rows.Count, ConfigSystem._STORY_CHAPTER), ConfigSystem._STORY_ID);

                            foreach (System.Data.DataRow dr in dt.Rows)
                            {
                                System.Data.DataRow drc = WriteChapter.getChapter(int.Parse(dr["id"].ToString()));
                                string name = ConfigSystem.FormatChapterTitle(drc["name"].ToString());
                                int numchap = int.Parse(drc["numchap"].ToString());
                                // Words are counted with DemSoTu on the raw content, and the
                                // preview and XAML below are built from the same raw text.
                                int wordcount = DemSoTu(drc["content"].ToString());
                                string preview = ConfigSystem.SaveHTML(drc["content"].ToString());
                                string content = ConfigSystem.ConvertPlainTextToXaml(drc["content"].ToString());

                                int id = Chapters.getIdByNumChapAndStoryId(numchap, ConfigSystem._STORY_ID);
                                // This step only updates. It relies on a row with this number
                                // already existing or having been added as a placeholder above.
                                Chapters.UpdateChapterList(numchap, name, content, preview, wordcount, id);

                                this.Dispatcher.Invoke(() => { this.pgbProcess.Value = count; });
                                count++;
                                System.Threading.Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                            }

                            // This also keeps the in-memory ConfigSystem._STORY_CHAPTER in step
                            // with the stored count. When the picked story has no more chapters,
                            // both stay as they were.
                            if(ConfigSystem._STORY_CHAPTER < max)
                            {
                                Stories.UpdateNumchap(max, ConfigSystem._STORY_ID);
                                ConfigSystem._STORY_CHAPTER = max;
                            }
                            // The local word total is the sum over all of the story's chapters, so
                            // local chapters past the cloned ones stay counted.
                            int totalWordCount = Chapters.getTotalWK();
                            Stories.UpdateWordCount(totalWordCount, ConfigSystem._STORY_ID);
                            Stories.UpdateDate(ConfigSystem._STORY_ID);

                            this.Dispatcher.Invoke(() => { this.Close(); });
                        }
                        catch (Exception ex)
                        {
                            ShowThreadError(ex);
                        }
                    })
                    {
                        IsBackground = true
                    }.Start();
                }
            }
        }
    }
}
