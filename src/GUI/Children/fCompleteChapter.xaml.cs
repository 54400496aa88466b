/*
 * Marks a range of the current story's chapters as raw or complete by rewriting their titles. The
 * user enters a begin chapter and an end chapter; the end box starts at the chapter count. Return
 * in the end box starts a background thread that fetches the chapters in that range, strips both
 * title markers, appends the marker chosen by ConfigSystem._TYPE_RAW_COMPLETE, and saves each
 * title back. Progress bar updates and the final close go through the Dispatcher, and _CHANGE_DATA
 * reports the outcome.
 */
using StoriesApplication.GUI.Message;
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    public partial class fCompleteChapter : Window
    {
        public fCompleteChapter()
        {
            InitializeComponent();

            txbChaperBegin.CaretIndex = txbChaperBegin.Text.Length;
            txbChapterEnd.Text = ConfigSystem._STORY_CHAPTER.ToString();
        }

        private void txbChaperBegin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txbChapterEnd.Focus();
                txbChapterEnd.CaretIndex = txbChapterEnd.Text.Length;
            }
        }

        private void txbChapterEnd_KeyDown(object sender, KeyEventArgs e)
        {
            // Read on every key press but used only on Return. The lambda captures these locals,
            // so the thread works with the values as they were when Return was pressed.
            int begin = ConfigSystem.ConvertStringToInt(txbChaperBegin.Text, 0);
            int end = ConfigSystem.ConvertStringToInt(txbChapterEnd.Text, 0);

            if (e.Key == Key.Return)
            {
                // Disabling both boxes stops the range from being edited, or Return from starting
                // a second thread, while the update runs.
                txbChaperBegin.IsEnabled = false;
                txbChapterEnd.IsEnabled = false;

                // A background thread keeps the UI responsive while the progress bar advances, and
                // it does not keep the process alive on exit.
                Thread th = new Thread(() =>
                {
                    try
                    {
                        DataTable chapters = DAO.Chapters.getChapter_Raw_Complete(begin, end, ConfigSystem._STORY_ID);

                        pgbProcess.Dispatcher.Invoke(() =>
                        {
                            pgbProcess.Maximum = chapters.Rows.Count;
                        });

                        // The loop is 1-based so that i is the progress value after each row, with
                        // row i-1 being the one processed.
                        for (int i = 1; i <= chapters.Rows.Count; i++)
                        {
                            int id = ConfigSystem.ConvertStringToInt(chapters.Rows[i - 1]["id"].ToString(), 0);
                            // Both markers are stripped first so they never stack: "Chapter 3
                            // [raw]" marked complete becomes "Chapter 3 ✓". Any other type value
                            // leaves the title with neither marker.
                            string name = chapters.Rows[i - 1]["name"].ToString().Replace(" [raw]", "").Replace(" ✓", "").Trim();
                            if (ConfigSystem._TYPE_RAW_COMPLETE == "raw") name += " [raw]";
                            else if (ConfigSystem._TYPE_RAW_COMPLETE == "complete") name += " ✓";

                            DAO.Chapters.UpdateTitle_RAW_COMPLETE(name, id);

                            pgbProcess.Dispatcher.Invoke(() =>
                            {
                                // Invoke runs synchronously, so the lambda reads i before the loop
                                // moves on.
                                pgbProcess.Value = i;
                            });

                            // Pauses between rows for ConfigSystem.THREAD_SLEEP.
                            Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                        }

                        ConfigSystem._CHANGE_DATA = true;
                    }
                    catch (Exception ex)
                    {
                        ConfigSystem._CHANGE_DATA = false;
                        this.Dispatcher.Invoke(() =>
                        {
                            fMessageOk.Show(this, ex.Message);
                        });
                    }

                    // Closing is marshalled to the UI thread and happens after success and after
                    // failure alike.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Close();
                    });
                })
                { IsBackground = true };
                th.Start();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && (e.Key == Key.W))
            {
                this.Close();
            }
        }
    }
}
