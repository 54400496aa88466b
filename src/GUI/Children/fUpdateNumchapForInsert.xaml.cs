/*
 * Renumbers chapters after an insert point and can then insert a new chapter. On load the window
 * shows the expected count. A background thread then reads the chapters to shift for the shared
 * insert number and story id, and gives them consecutive numbers starting one above the insert
 * number. If _INSERT_NEWCHAP is set, it inserts the new chapter at the insert number and updates
 * the story. Progress reaches the window through the Dispatcher, and the window closes when the
 * thread ends, whether or not an error occurred.
 */
using StoriesApplication.DAO;
using StoriesApplication.GUI.Message;
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fUpdateNumchapForInsert.xaml
    /// </summary>
    public partial class fUpdateNumchapForInsert : Window
    {
        public fUpdateNumchapForInsert()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The count comes from the shared values, not the query. For example, a story of 10
            // chapters inserting at 4 shows "Found: 6 chapter".
            lbScan.Text = string.Format("Found: {0} chapter", (ConfigSystem._STORY_CHAPTER - ConfigSystem._CHAPER_INSERT_NUMCHAP));
            lbStatus.Text = "Process: ready update";

            Thread thr_Process = new Thread(() =>
            {
                try
                {
                    DataTable dataUpdate = Chapters.getListUpdateForInsert(ConfigSystem._CHAPER_INSERT_NUMCHAP, ConfigSystem._STORY_ID);
                    int update_count = 1;
                    int update_total = dataUpdate.Rows.Count;
                    // Rows are numbered in the order returned. When inserting at 4, the first row
                    // becomes 5, the next 6, and so on.
                    int update_current_numchap = ConfigSystem._CHAPER_INSERT_NUMCHAP + 1;

                    pgbProcess.Dispatcher.Invoke(new Action(() =>
                    {
                        pgbProcess.Maximum = update_total;
                    }));

                    foreach (DataRow row in dataUpdate.Rows)
                    {
                        int id = int.Parse(row["id"].ToString());
                        Chapters.UpdateNumchap(update_current_numchap, id);

                        // Invoke waits for the UI update, so the label shows the number just
                        // written, before it is incremented.
                        lbStatus.Dispatcher.Invoke(new Action(() =>
                        {
                            lbStatus.Text = string.Format("Process: update chapter {0}", update_current_numchap);
                        }));

                        pgbProcess.Dispatcher.Invoke(new Action(() =>
                        {
                            pgbProcess.Value = update_count;
                        }));

                        update_count += 1;
                        update_current_numchap += 1;
                        Thread.Sleep(ConfigSystem.THREAD_SLEEP);
                    }

                    // This is reached only if every renumbering succeeded. An exception skips the
                    // insert and clears the flag, and rows renumbered before it keep their new
                    // numbers.
                    if(ConfigSystem._INSERT_NEWCHAP == true)
                    {
                        lbStatus.Dispatcher.Invoke(new Action(() =>
                        {
                            lbStatus.Text = string.Format("Process: insert chapter {0}", ConfigSystem._CHAPER_INSERT_NUMCHAP);
                        }));

                        Chapters.Insert(ConfigSystem._CHAPER_INSERT_NUMCHAP, ConfigSystem._CHAPER_INSERT_NAME, ConfigSystem._STORY_ID);
                        Thread.Sleep(ConfigSystem.THREAD_SLEEP);

                        lbStatus.Dispatcher.Invoke(new Action(() =>
                        {
                            lbStatus.Text = "Process: update numchap for stories";
                        }));

                        Stories.UpdateNumchapForInsert(ConfigSystem._STORY_ID);
                        ConfigSystem._INSERT_NEWCHAP = false;
                    }
                }
                catch (Exception ex)
                {
                    ConfigSystem._INSERT_NEWCHAP = false;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        fMessageOk.Show(this, ex.Message);
                    }));
                }
                
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Close();
                }));
            });

            // As a background thread, it does not keep the process alive if the application exits
            // during the loop.
            thr_Process.IsBackground = true;
            thr_Process.Start();
        }
    }
}
