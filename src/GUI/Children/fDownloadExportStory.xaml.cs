/*
 * Writes every chapter of the current story to a JSON file under a relative Export folder, picking
 * one of three modes from ConfigSystem._DOWNLOAD_EXPORT. The constructor shows the target file
 * name and the chapter count. Window_Loaded then starts a background thread that loads the rows
 * with Chapters.getDownloadExport and builds a list of IChapter records. The thread reports
 * progress through the window's dispatcher and closes the window when it is done or after it shows
 * an error. "download" passes content through ConvertXamlToPlainText, "export" keeps the stored
 * content unchanged, and any other value passes it through ConvertPlainTextToRtf.
 */
using StoriesApplication.DAO;
using StoriesApplication.GUI.Message;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// IChapter is the record that gets serialized, and its lowercase property names become the
    /// JSON keys, as in {"numchap": 1, "name": ..., "content": ...}.
    /// </summary>
    public class IChapter
    {
        public int numchap { get; set; }
        public string name { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// Interaction logic for fDownloadExportStory.xaml
    /// </summary>
    public partial class fDownloadExportStory : Window
    {
        public fDownloadExportStory()
        {
            InitializeComponent();

            // Any value other than "download" or "export" falls through to the .rtf label, which
            // matches the else branch in Window_Loaded.
            if(ConfigSystem._DOWNLOAD_EXPORT == "download")
                lbName.Text = ConfigSystem._STORY_NAME + ".txt";
            else if (ConfigSystem._DOWNLOAD_EXPORT == "export")
                lbName.Text = ConfigSystem._STORY_NAME + ".data";
            else
                lbName.Text = ConfigSystem._STORY_NAME + ".rtf";

            // _STORY_CHAPTER is shown as the caller set it; the thread counts the rows on its own
            // and never updates this label.
            lbScan.Text = string.Format("Found: {0}", ConfigSystem._STORY_CHAPTER);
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
            if(ConfigSystem._DOWNLOAD_EXPORT == "download")
            { 
                // IsBackground lets the process exit while this thread is still running. Every
                // control access goes through Dispatcher.Invoke because this thread is not the
                // window's own.
                new Thread(() =>
                {
                    try
                    {
                        // count starts at 1, so the first row shows as chapter 1 and the bar
                        // reaches Maximum on the last row.
                        int count = 1;
                        DataTable dataTable = Chapters.getDownloadExport(ConfigSystem._STORY_ID);
                        List<IChapter> result = new List<IChapter>();
                        // Maximum is the row count, so with 40 rows the bar runs from 0 to 40.
                        pgbProcess.Dispatcher.Invoke(() => pgbProcess.Maximum = dataTable.Rows.Count);

                        foreach (DataRow dr in dataTable.Rows)
                        {
                            try
                            {
                                // The conversion runs on the window's thread through
                                // this.Dispatcher.Invoke, and the worker waits for the returned
                                // string. A row whose numchap does not parse, or whose conversion
                                // throws, is dropped by the empty catch, but the status and the
                                // bar still advance for it.
                                IChapter chapter = new IChapter()
                                {
                                    numchap = int.Parse(dr["numchap"].ToString()),
                                    name = dr["name"].ToString(),
                                    content = this.Dispatcher.Invoke(new Func<string>(() => ConfigSystem.ConvertXamlToPlainText(dr["content"].ToString())))
                                };
                                result.Add(chapter);
                            }
                            catch (Exception) { }
                            lbStatus.Dispatcher.Invoke(() => lbStatus.Text = string.Format("Process: download chapter {0}", count));
                            // count++ runs inside the synchronous Invoke, so the bar gets the
                            // current value and count moves on before the next row; the status
                            // line has already shown the same number.
                            pgbProcess.Dispatcher.Invoke(() => pgbProcess.Value = count++);
                            // The loop pauses THREAD_SLEEP milliseconds per row; a value of 0 only
                            // gives up the rest of the thread's time slice.
                            Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                        }

                        // Formatting.Indented writes one property per line, and the list keeps the
                        // row order that the query returned.
                        string json = JsonConvert.SerializeObject(result, Formatting.Indented);
                        // The path is relative, so the Export folder is created under the
                        // process's current directory; CreateDirectory is only needed the first
                        // time.
                        if (!Directory.Exists("Export\\" + "text"))
                        {
                            Directory.CreateDirectory("Export\\" + "text");
                        }

                        lbStatus.Dispatcher.Invoke(() => lbStatus.Text = "Process: create export file");

                        // WriteAllText replaces any existing file with the same story name.
                        File.WriteAllText("Export\\" + "text" + "\\" + ConfigSystem._STORY_NAME + ".txt", json);
                    }
                    catch (Exception ex) 
                    {
                        // Any failure shows its message and skips the file write.
                        this.Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
                    }

                    // Close sits outside the try, so it runs after both success and failure.
                    this.Dispatcher.Invoke(() => Close());
                })
                { IsBackground = true }.Start();
            }
            else if (ConfigSystem._DOWNLOAD_EXPORT == "export")
            {
                new Thread(() =>
                {
                    try
                    {
                        int count = 1;
                        DataTable dataTable = Chapters.getDownloadExport(ConfigSystem._STORY_ID);
                        List<IChapter> result = new List<IChapter>();
                        pgbProcess.Dispatcher.Invoke(() => pgbProcess.Maximum = dataTable.Rows.Count);

                        foreach (DataRow dr in dataTable.Rows)
                        {
                            // This mode has no per-row catch, so a numchap that does not parse
                            // ends the whole loop at the outer catch and no file is written.
                            IChapter chapter = new IChapter()
                            {
                                numchap = int.Parse(dr["numchap"].ToString()),
                                name = dr["name"].ToString(),
                                content = dr["content"].ToString()
                            };
                            result.Add(chapter);

                            lbStatus.Dispatcher.Invoke(() => lbStatus.Text = string.Format("Process: export chapter {0}", count));
                            pgbProcess.Dispatcher.Invoke(() => pgbProcess.Value = count++);
                            Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                        }

                        string json = JsonConvert.SerializeObject(result, Formatting.Indented);
                        if(!Directory.Exists("Export\\" + "data"))
                        {
                            Directory.CreateDirectory("Export\\" + "data");
                        }

                        lbStatus.Dispatcher.Invoke(() => lbStatus.Text = "Process: create export file");

                        File.WriteAllText("Export\\" + "data" + "\\" + ConfigSystem._STORY_NAME + ".data", json);
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
                    }

                    this.Dispatcher.Invoke(() => Close());
                })
                { IsBackground = true }.Start();
            }
            else
            {
                new Thread(() =>
                {
                    try
                    {
                        int count = 1;
                        DataTable dataTable = Chapters.getDownloadExport(ConfigSystem._STORY_ID);
                        List<IChapter> result = new List<IChapter>();
                        pgbProcess.Dispatcher.Invoke(() => pgbProcess.Maximum = dataTable.Rows.Count);

                        foreach (DataRow dr in dataTable.Rows)
                        {
                            // Content passes through ConvertPlainTextToRtf on the window's thread,
                            // and each chapter's RTF is stored as a JSON string value.
                            IChapter chapter = new IChapter()
                            {
                                numchap = int.Parse(dr["numchap"].ToString()),
                                name = dr["name"].ToString(),
                                content = this.Dispatcher.Invoke(new Func<string>(() => ConfigSystem.ConvertPlainTextToRtf(dr["content"].ToString())))
                            };
                            result.Add(chapter);
                            lbStatus.Dispatcher.Invoke(() => lbStatus.Text = string.Format("Process: download chapter {0}", count));
                            pgbProcess.Dispatcher.Invoke(() => pgbProcess.Value = count++);
                            Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                        }

                        string json = JsonConvert.SerializeObject(result, Formatting.Indented);
                        if (!Directory.Exists("Export\\" + "rtf"))
                        {
                            Directory.CreateDirectory("Export\\" + "rtf");
                        }

                        lbStatus.Dispatcher.Invoke(() => lbStatus.Text = "Process: create export file");

                        File.WriteAllText("Export\\" + "rtf" + "\\" + ConfigSystem._STORY_NAME + ".data", json);
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
                    }

                    this.Dispatcher.Invoke(() => Close());
                })
                { IsBackground = true }.Start();
            }
        }
    }
}
