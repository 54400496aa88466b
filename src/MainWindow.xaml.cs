/*
 * Shows the list of stories from the database in a grid and sends every user action on the
 * selected story to a child dialog or a DAO call. Actions pass data through static ConfigSystem
 * fields: the story's id, name, chapter count and word count are written there before a dialog
 * opens and read back after it closes, when _CHANGE_DATA is true. Each change that succeeds
 * refreshes the grid and calls OnOperationCompleted, which briefly brings the window to the front.
 * Loading the stories runs the database query on a worker thread and does all control access
 * through the Dispatcher. A short sound plays on each selection change, with a debounce between
 * plays.
 */
using MySqlX.XDevAPI;
using NAudio.Wave;
using StoriesApplication.DAO;
using StoriesApplication.GUI;
using StoriesApplication.GUI.Children;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

namespace StoriesApplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raw bytes of fx.wav as read from disk; the playable samples are copied out of these into
        /// waveStream in the constructor.
        /// </summary>
        private byte[] soundBytes;
        /// <summary>
        /// Created once in the constructor and bound to waveStream; it stays null if loading the
        /// sound failed, and SelectionChanged checks for that.
        /// </summary>
        private WaveOutEvent waveOut;
        /// <summary>
        /// In-memory PCM data with no WAV header; its Position is set back to 0 before each play so
        /// the sound always starts from the beginning.
        /// </summary>
        private RawSourceWaveStream waveStream;
        /// <summary>
        /// Starts at MinValue so the first selection change always passes the 50 ms debounce check.
        /// </summary>
        private DateTime lastPlayTime = DateTime.MinValue;
        /// <summary>
        /// Set in the constructor before the first LogDebug call; a LogDebug call made before that
        /// would pass a null path, throw, and have its message dropped.
        /// </summary>
        private readonly string debugLogPath;
        /// <summary>
        /// Application base directory; fx.wav, debug.log and the CheckForUpdate folder are all
        /// resolved against it.
        /// </summary>
        private readonly string startupPath = AppDomain.CurrentDomain.BaseDirectory;
        public MainWindow()
        {
            InitializeComponent();
            // The config must be loaded before LoadTitle and before _CHECK_FOR_UPDATE is read
            // further down, because both depend on values it sets.
            ConfigSystem.LoadConfig();
            LoadTitle();
            debugLogPath = Path.Combine(startupPath, "debug.log");

            // Nạp và xử lý file fx.wav bằng NAudio
            try
            {
                string soundPath = Path.Combine(startupPath, "fx.wav");
                LogDebug($"Attempting to load fx.wav from: {soundPath}");
                // A missing file goes to the catch like any other failure, so the window still
                // opens with waveOut and waveStream left null and no sound.
                if (!File.Exists(soundPath))
                {
                    throw new FileNotFoundException("fx.wav not found in output directory.");
                }

                soundBytes = File.ReadAllBytes(soundPath);
                using (var memoryStream = new MemoryStream(soundBytes))
                using (var waveFileReader = new WaveFileReader(memoryStream))
                {
                    // The raw stream holds only the samples of the data chunk, copied out of the
                    // reader, so the header is not played and the readers can be disposed.
                    byte[] samples = new byte[waveFileReader.Length];
                    // The sample buffer is sized from the reader's Length, which counts only the
                    // audio data bytes and not the header.
                    waveFileReader.Read(samples, 0, samples.Length);
                    waveStream = new RawSourceWaveStream(samples, 0, samples.Length, waveFileReader.WaveFormat);
                }

                waveOut = new WaveOutEvent();
                // Init binds the player to the stream once; later plays only reset the stream's
                // Position and call Play.
                waveOut.Init(waveStream);

                LogDebug("NAudio initialized successfully.");
            }
            catch (Exception ex)
            {
                LogDebug($"Error loading fx.wav: {ex.Message}");
                // The sound is optional: after the message is shown, the constructor carries on
                // with the login step.
                GUI.Message.fMessageOk.Show(this, $"Lỗi khi tải âm thanh fx.wav: {ex.Message}");
            }

            // A value of 0 means normal start-up, so a login dialog is required, and a failed
            // login closes the window. A value of 1 is written by the F11 path just before the
            // updater is launched; the next start skips login once, sets the flag back to 0, marks
            // the user as logged in and saves the config so later starts ask again.
            if (ConfigSystem._CHECK_FOR_UPDATE == 0)
            {
                fLoginScreenWindow fLoginScreenWindow = new fLoginScreenWindow();
                fLoginScreenWindow.ShowDialog();
                // ShowDialog blocks until the login window closes, so _LOGIN_CHECK already holds
                // its result when it is read here.
                if(!ConfigSystem._LOGIN_CHECK) this.Close();
            }
            else
            {
                ConfigSystem._CHECK_FOR_UPDATE = 0;
                ConfigSystem._LOGIN_CHECK = true;
                ConfigSystem.SaveConfig();
            }
        }

        /// <summary>
        /// Appends one line with a local timestamp to debug.log; any write error is swallowed so
        /// logging can never interrupt the UI.
        /// </summary>
        private void LogDebug(string message)
        {
            try
            {
                File.AppendAllText(debugLogPath, $"{DateTime.Now}: {message}\n");
            }
            catch { /* Bỏ qua nếu không ghi được log */ }
        }

        private void LoadTitle()
        {
            // Called at start-up and again after F6 switches hosts, so the title is rebuilt from
            // the current config each time.
            lbTitlerBar.Text = $"StoryDesk [Publish Debug Version - {ConfigSystem.GetCurrentExeCreationDateFormatted()}]";
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts DragMove; DragMove is meant for use while the left
            // button is held down.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMiniSize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadStoriesAsync is started without awaiting it; it catches and shows its own
            // errors, so nothing reaches this handler.
            Activate();
            LoadStoriesAsync();
        }
        /// <summary>
        /// Hides the grid behind a loading overlay, queries every story on a worker thread, steps a
        /// percent counter once per story, then binds the list and selects the first row. It is
        /// called at load time, on F5, after F6, after Ctrl+N adds a story, and from the worker
        /// thread at the end of a clone.
        /// </summary>
        private async Task LoadStoriesAsync()
        {
            try
            {
                // Hiển thị loading
                await this.Dispatcher.InvokeAsync(() =>
                {
                    dgvMain.Visibility = Visibility.Hidden;
                    loadingOverlay.Visibility = Visibility.Visible;
                    txbLoading.Text = "";
                });

                // Lấy danh sách từ cơ sở dữ liệu trên thread riêng
                var storiesList = await Task.Run(() => Stories.getAll());
                // If the query returns no stories, total is 0 and the loop below does not run, so
                // no division by zero happens and the overlay is hidden straight away.
                int total = storiesList.Count;

                // Hiển thị hiệu ứng %
                for (int i = 1; i <= total; i++)
                {
                    // Example with total = 3: i = 1, 2, 3 gives 33.33, 66.67 and 100, which round
                    // to "33%", "67%" and "100%".
                    double percent = Math.Round((i / (double)total) * 100, 0);
                    await this.Dispatcher.InvokeAsync(() => txbLoading.Text = $"{percent}%");
                    // The delay is paid once per story, so the overlay stays up for about total ×
                    // THREAD_SLEEP milliseconds after the query returns.
                    await Task.Delay(ConfigSystem.THREAD_SLEEP);
                }

                // Cập nhật UI
                await this.Dispatcher.InvokeAsync(() =>
                {
                    loadingOverlay.Visibility = Visibility.Hidden;
                    // DeleteStory later casts ItemsSource back to List<DTO.DTO_Stories> and
                    // removes items from it in place, so the object bound here must stay of that
                    // type.
                    dgvMain.ItemsSource = storiesList;
                    dgvMain.Visibility = Visibility.Visible;

                    // Setting SelectedIndex raises SelectionChanged, so a successful load also
                    // plays the selection sound.
                    if (dgvMain.Items.Count > 0)
                    {
                        // Chọn item đầu tiên
                        dgvMain.SelectedIndex = 0;

                        // Cuộn đến item đầu tiên để đảm bảo nó được focus
                        dgvMain.ScrollIntoView(dgvMain.Items[0]);
                    }

                    // This runs inside the same dispatcher callback, after the grid is visible
                    // again, so the window comes to the front with the data already shown.
                    OnOperationCompleted();
                });
            }
            catch (Exception ex)
            {
                // Errors from the query or from any UI step end the load and show a message; the
                // overlay keeps whatever visibility it had when the error occurred.
                await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Plays the selection sound when a story is selected. Clearing the selection (SelectedItem
        /// is null) plays nothing.
        /// </summary>
        private void dgvMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgvMain.SelectedItem != null)
            {
                LogDebug("SelectionChanged triggered.");

                // Debounce: Chỉ phát âm thanh nếu đủ 50ms kể từ lần cuối
                if ((DateTime.Now - lastPlayTime).TotalMilliseconds > 50)
                {
                    try
                    {
                        // The null check covers the case where the constructor failed to load
                        // fx.wav; the debounce time is still updated in that case.
                        if (waveOut != null && waveStream != null)
                        {
                            // Đặt lại vị trí stream về đầu
                            waveStream.Position = 0;
                            waveOut.Play();
                            LogDebug("Sound played with NAudio.");
                        }
                        else
                        {
                            LogDebug("WaveOut or WaveStream is null.");
                        }

                        lastPlayTime = DateTime.Now;
                    }
                    catch (Exception ex)
                    {
                        LogDebug($"Error playing sound: {ex.Message}");
                        // This handler already runs on the UI thread, so Invoke runs the message
                        // box straight away.
                        this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, $"Lỗi khi phát âm thanh fx.wav: {ex.Message}"));
                    }
                }
                else
                {
                    LogDebug("Sound skipped due to debounce.");
                }
            }
        }

        private void dgvMain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the double-click from also going to the grid's own
            // handling.
            OpenChapterList(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Asks for confirmation, deletes the story's data on a worker thread, then removes the row
        /// from the bound list and refreshes the grid. It is async void and is started without
        /// awaiting, so all errors must be caught inside it.
        /// </summary>
        private async void DeleteStory()
        {
            try
            {
                // Kiểm tra nếu selectedItem là DTO_Stories
                if (dgvMain.SelectedItem is DTO.DTO_Stories selectedStory)
                {
                    // fMessageYesNo.Show returns the user's choice; nothing is deleted unless it
                    // is true.
                    bool result = await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageYesNo.Show(this, $"Do you want to delete {selectedStory.Name}?"));
                    if (result)
                    {
                        // Xóa trên thread riêng
                        await Task.Run(() =>
                        {
                            // The three deletes run in this order on one worker thread. If one
                            // throws, the later ones are skipped and the catch shows the message
                            // without touching the grid.
                            DAO.ChapterDetails.deleteStory(selectedStory.Id);
                            DAO.Chapters.deleteStory(selectedStory.Id);
                            DAO.Stories.Delete(selectedStory.Id);
                        });

                        // Cập nhật UI
                        var currentList = (List<DTO.DTO_Stories>)dgvMain.ItemsSource;
                        // Remove uses the same object reference as the grid row, so only that row
                        // is removed, even if other rows have the same name.
                        currentList.Remove(selectedStory);

                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            // Gán lại ItemsSource để force DataGrid refresh
                            dgvMain.ItemsSource = null;
                            dgvMain.ItemsSource = currentList;

                            // Chọn và focus item đầu tiên sau khi xóa
                            if (dgvMain.Items.Count > 0)
                            {
                                dgvMain.SelectedIndex = 0;
                                dgvMain.ScrollIntoView(dgvMain.Items[0]);
                            }
                            OnOperationCompleted();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }


        /// <summary>
        /// Copies the selected story into ConfigSystem, hides this window and shows fChapterWindow
        /// as a modal dialog. When that dialog closes, its final chapter count and word count are
        /// written back into the grid row. It is used for double-click and for Return.
        /// </summary>
        private void OpenChapterList(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kiểm tra nếu selectedItem là DTO_Stories
                if (dgvMain.SelectedItem is DTO.DTO_Stories selectedStory)
                {
                    // Tạo Window mới
                    ConfigSystem._STORY_ID = selectedStory.Id;
                    ConfigSystem._STORY_NAME = selectedStory.Name;
                    ConfigSystem._STORY_WORD = selectedStory.WordCount;
                    // _STORY_CHAPTER holds the number only, so the chapter window can change it as
                    // an integer and the Closed handler can rebuild the text from it.
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedStory.Chapter);

                    var childWindow = new fChapterWindow
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    // The window is hidden before ShowDialog, and the Closed handler shows it
                    // again, so the main window comes back even if the child closes in some
                    // unexpected way.
                    this.Hide();

                    // Xử lý khi child window đóng
                    childWindow.Closed += (s, args) =>
                    {
                        this.Show();
                        // The Chapter text is rebuilt in the "N chapter" form that
                        // ParseLeadingNumber reads back, e.g. 12 becomes "12 chapter".
                        selectedStory.Chapter = ConfigSystem._STORY_CHAPTER.ToString() + " chapter";
                        selectedStory.WordCount = ConfigSystem._STORY_WORD;
                        // The Update column gets a fixed text instead of a computed time; the next
                        // full reload replaces it with whatever the database returns.
                        selectedStory.Update = "1 second ago";
                        // Bắt buộc DataGrid refresh
                        dgvMain.Items.Refresh();

                        OnOperationCompleted();
                    };

                    childWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        private void mnsDeleteStory_Click(object sender, RoutedEventArgs e)
        {
            DeleteStory();
        }

        /// <summary>
        /// Passes the window size and the story's id and name to fRenameStory. After the dialog
        /// closes, the new name is applied only if _CHANGE_DATA is true.
        /// </summary>
        private void mnsRenameStory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    // The current size of this window is stored in ConfigSystem before the rename
                    // dialog is created.
                    ConfigSystem._FORM_WIDTH = this.Width;
                    ConfigSystem._FORM_HEIGHT = this.Height;
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_NAME = selectedItem.Name;
                    var childWindow = new GUI.Children.fRenameStory
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();

                    if (ConfigSystem._CHANGE_DATA)
                    {
                        selectedItem.Name = ConfigSystem._STORY_NAME;
                        selectedItem.Update = "1 second ago";
                        // Bắt buộc DataGrid refresh
                        dgvMain.Items.Refresh();
                        // The shared flag is cleared after it is used, so the next dialog starts
                        // from false and a cancelled dialog does not look like a change.
                        ConfigSystem._CHANGE_DATA = false;
                        OnOperationCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Opens the dialog that changes a story's chapter count, starting from the number read
        /// from the Chapter text, and rewrites that text if _CHANGE_DATA comes back true.
        /// </summary>
        private void mnsChangeNumchap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedItem.Chapter);
                    var childWindow = new GUI.Children.fChangeNumchapForStory
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();

                    if (ConfigSystem._CHANGE_DATA)
                    {
                        selectedItem.Chapter = ConfigSystem._STORY_CHAPTER.ToString() + " chapter";
                        selectedItem.Update = "1 second ago";
                        // Bắt buộc DataGrid refresh
                        dgvMain.Items.Refresh();
                        ConfigSystem._CHANGE_DATA = false;
                        OnOperationCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Opens the import dialog for the selected story. When it reports a change, both the
        /// chapter count and the word count are read back from ConfigSystem into the row.
        /// </summary>
        private void mnsImportStory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_NAME = selectedItem.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedItem.Chapter);
                    var childWindow = new fImportStoryWindow
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();

                    if (ConfigSystem._CHANGE_DATA)
                    {
                        selectedItem.Chapter = ConfigSystem._STORY_CHAPTER.ToString() + " chapter";
                        // _STORY_WORD is not set before this dialog opens, so the value read here
                        // is whatever the import dialog, or an earlier action, left in it.
                        selectedItem.WordCount = ConfigSystem._STORY_WORD;
                        selectedItem.Update = "1 second ago";
                        // Bắt buộc DataGrid refresh
                        dgvMain.Items.Refresh();
                        ConfigSystem._CHANGE_DATA = false;
                        OnOperationCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Handles all keyboard shortcuts. The handler is async void so cases can await
        /// LoadStoriesAsync. Handled is set at the end for every key, matched or not, so no key
        /// press reaches controls inside this window. Moving through the grid, opening a story and
        /// deleting one are done by the Up, Down, Return and Delete cases. Most cases check that
        /// the grid is visible, so they do nothing while the loading overlay is up.
        /// </summary>
        private async void mainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // A visible grid means no load or clone is running, so the selected row
                    // matches the bound data.
                    if (dgvMain.Visibility == Visibility.Visible) mnsRenameStory_Click(sender, e);
                    break;
                case Key.F5:
                    await LoadStoriesAsync();
                    break;
                case Key.F6:
                    // Switches the connection text in _APP_HOST between a local form (localhost,
                    // UId=root) and the other host form. The presence of "localhost" decides which
                    // way the Replace calls go, so pressing F6 twice returns to the starting text.
                    if (!ConfigSystem._APP_HOST.Contains("localhost"))
                    {
                        ConfigSystem._APP_HOST = ConfigSystem._APP_HOST.Replace("203.0.113.10", "localhost");
                        ConfigSystem._APP_HOST = ConfigSystem._APP_HOST.Replace("<DB_PASSWORD>", "");
                        ConfigSystem._APP_HOST = ConfigSystem._APP_HOST.Replace("UId=<DB_USER>", "UId=root");
                    }
                    else
                    {
                        ConfigSystem._APP_HOST = ConfigSystem._APP_HOST.Replace("localhost", "203.0.113.10");
                        ConfigSystem._APP_HOST = ConfigSystem._APP_HOST.Replace("Pwd=", "Pwd=<DB_PASSWORD>");
                        ConfigSystem._APP_HOST = ConfigSystem._APP_HOST.Replace("UId=root", "UId=<DB_USER>");
                    }
                    // The title and the story list are both reloaded, so the window shows data
                    // from the newly selected host.
                    LoadTitle();
                    await LoadStoriesAsync();
                    break;
                // Asks for a login again, with _IS_LOGIN_CHANGE_UPDAGE set. Only after a
                // successful login are both flags cleared and the dialog for changing the update
                // setting shown.
                case Key.F9:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        ConfigSystem._IS_LOGIN_CHANGE_UPDAGE = true;
                        fLoginScreenWindow fLoginScreenWindow = new fLoginScreenWindow();
                        fLoginScreenWindow.ShowDialog();
                        if (ConfigSystem._LOGIN_CHECK)
                        {
                            ConfigSystem._LOGIN_CHECK = false;
                            ConfigSystem._IS_LOGIN_CHANGE_UPDAGE = false;
                            GUI.Children.fChangeCheckForUpdate fChangeCheckForUpdate = new GUI.Children.fChangeCheckForUpdate
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            fChangeCheckForUpdate.ShowDialog();
                        }
                    }
                    break;
                // Shows the update dialog, then sets _CHECK_FOR_UPDATE to 1 and saves it, so the
                // next start skips login, as handled in the constructor. It then launches the
                // updater executable and closes this window.
                case Key.F11:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        GUI.fCheckForUpdate fCheckForUpdate = new GUI.fCheckForUpdate
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        fCheckForUpdate.ShowDialog();
                        ConfigSystem._CHECK_FOR_UPDATE = 1;
                        ConfigSystem.SaveConfig();
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = $@"{startupPath}\CheckForUpdate\CheckForUpdate2.exe",
                            UseShellExecute = true
                        });
                        // Sleeps on the UI thread for 300 ms after starting the updater process
                        // and before closing this window.
                        Thread.Sleep(300);
                        Close();
                    }
                    break;
                case Key.F12:
                    // The config page opens whether or not the grid is visible.
                    new GUI.Children.fConfigHomePage
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    }.ShowDialog();
                    break;

                // Ctrl+C alone runs clone-to-app. C with no modifier or any other modifier mix
                // runs make-copy. Neither branch checks whether the grid is visible.
                case Key.C:
                    if (Keyboard.Modifiers == ModifierKeys.Control) mnsCloneToApp_Click(sender, e);
                    else mnsMakeCopy_Click(sender, e);
                    break;
                case Key.I:
                    if (dgvMain.Visibility == Visibility.Visible) mnsImportStory_Click(sender, e);
                    break;
                case Key.D:
                    if (dgvMain.Visibility == Visibility.Visible) mnsDownloadStory_Click(sender, e);
                    break;
                case Key.E:
                    if (dgvMain.Visibility == Visibility.Visible) mnsExportStory_Click(sender, e);
                    break;
                case Key.T:
                    if (dgvMain.Visibility == Visibility.Visible) mnsExportRtf_Click(sender, e);
                    break;
                case Key.R:
                    if (dgvMain.Visibility == Visibility.Visible) mnsChangeNumchap_Click(sender, e);
                    break;

                // The when guard means plain N matches no case; it only reaches the final Handled
                // line.
                case Key.N when Keyboard.Modifiers == ModifierKeys.Control:
                    var childWindow = new fAddStoryWindow
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    childWindow.ShowDialog();
                    // The list is reloaded only if the add dialog reports a change, and the flag
                    // is cleared after the reload finishes.
                    if (ConfigSystem._CHANGE_DATA)
                    {
                        await LoadStoriesAsync();
                        ConfigSystem._CHANGE_DATA = false; // Reset lại giá trị
                    }
                    break;

                case Key.W when Keyboard.Modifiers == ModifierKeys.Control:
                    btnClose_Click(sender, e);
                    break;

                // Opens the Export folder next to the executing assembly, creating it first if it
                // does not exist. The path is wrapped in quotes so Explorer gets it as one
                // argument even when it contains spaces.
                case Key.O when Keyboard.Modifiers == ModifierKeys.Control:
                    try
                    {
                        // Lấy đường dẫn file .exe hiện tại
                        string currentExePath = Assembly.GetExecutingAssembly().Location;

                        // Lấy thư mục chứa file .exe
                        string currentDirectory = Path.GetDirectoryName(currentExePath);

                        // Xác định đường dẫn thư mục "Export"
                        string exportPath = Path.Combine(currentDirectory, "Export");

                        // CreateDirectory would also do nothing for an existing folder; the check
                        // only skips that call.
                        if (!Directory.Exists(exportPath))
                        {
                            // Tạo thư mục nếu không tồn tại
                            Directory.CreateDirectory(exportPath);
                        }

                        // Mở thư mục Export bằng trình duyệt File Explorer
                        System.Diagnostics.Process.Start("explorer.exe", "\"" + exportPath + "\"");
                    }
                    catch (Exception ex)
                    {
                        await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
                    }
                    break;

                // DeleteStory is started without awaiting; it asks for confirmation itself and
                // catches its own errors.
                case Key.Delete:
                    if (dgvMain.Visibility == Visibility.Visible) DeleteStory();
                    break;
                case Key.Return:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        OpenChapterList(sender, e);
                    }
                    break;
                // At index 0, or with no selection (-1), the condition is false and nothing
                // changes.
                case Key.Up:
                    try
                    {
                        if (dgvMain.Visibility == System.Windows.Visibility.Visible && dgvMain.SelectedIndex > 0)
                        {
                            dgvMain.SelectedIndex--;
                            // Scrolling keeps the newly selected row on screen; the SelectedIndex
                            // change also plays the selection sound.
                            dgvMain.ScrollIntoView(dgvMain.Items[dgvMain.SelectedIndex]);
                        }
                    }
                    catch (Exception ex)
                    {
                        await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
                    }
                    break;
                case Key.Down:
                    try
                    {
                        // With no selection (-1) and at least one row, Down selects row 0. With an
                        // empty grid, -1 < -1 is false and nothing happens.
                        if (dgvMain.Visibility == System.Windows.Visibility.Visible && dgvMain.SelectedIndex < dgvMain.Items.Count - 1)
                        {
                            dgvMain.SelectedIndex++;
                            dgvMain.ScrollIntoView(dgvMain.Items[dgvMain.SelectedIndex]);
                        }
                    }
                    catch (Exception ex)
                    {
                        await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
                    }
                    break;

                case Key.P when Keyboard.Modifiers == ModifierKeys.Control:
                    if (dgvMain.Visibility == System.Windows.Visibility.Visible) mnsPushToWebsite_Click(sender, e);
                    break;
            }

            e.Handled = true; // Đánh dấu sự kiện đã xử lý
        }

        /// <summary>
        /// Opens the shared download/export dialog in "download" mode. The same dialog serves
        /// export and RTF export, chosen by the _DOWNLOAD_EXPORT text. OnOperationCompleted runs
        /// after the dialog closes, whether or not anything was downloaded.
        /// </summary>
        private void mnsDownloadStory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_NAME = selectedItem.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedItem.Chapter);
                    ConfigSystem._DOWNLOAD_EXPORT = "download";
                    var childWindow = new GUI.Children.fDownloadExportStory
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();
                    OnOperationCompleted();
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Same flow as download, with _DOWNLOAD_EXPORT set to "export".
        /// </summary>
        private void mnsExportStory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_NAME = selectedItem.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedItem.Chapter);
                    ConfigSystem._DOWNLOAD_EXPORT = "export";
                    var childWindow = new GUI.Children.fDownloadExportStory
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();
                    OnOperationCompleted();
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Makes a copy of the selected story under a new versioned name and copies each chapter
        /// row of the source story to it, updating a percent counter. It then reloads the list. The
        /// work runs on a worker thread, and UI updates go through the Dispatcher.
        /// </summary>
        private async void mnsMakeCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kiểm tra nếu selectedItem là DTO_Stories
                if (dgvMain.SelectedItem is DTO.DTO_Stories selectedStory)
                {
                    ConfigSystem._STORY_ID = selectedStory.Id;
                    ConfigSystem._STORY_NAME = selectedStory.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedStory.Chapter);
                    ConfigSystem._STORY_WORD = selectedStory.WordCount;

                    // Hiển thị loading
                    await this.Dispatcher.InvokeAsync(() => {
                        dgvMain.Visibility = Visibility.Hidden;
                        loadingOverlay.Visibility = Visibility.Visible;
                        txbLoading.Text = $"CLONE 0%";
                    });

                    // Thực hiện clone trên thread riêng
                    await Task.Run(async () =>
                    {
                        try
                        {
                            // The suffix is one more than the larger of the two numbers. For
                            // example, version 2 with countStory 3 gives "[v4]", and version 5
                            // with countStory 3 gives "[v6]".
                            int version = ConfigSystem.getVersionName(ConfigSystem._STORY_NAME);
                            int countStory = Stories.countStory(ConfigSystem.getNewStoryName(ConfigSystem._STORY_NAME));

                            string newName = version <= countStory
                                ? $"{ConfigSystem.getNewStoryName(ConfigSystem._STORY_NAME)} [v{countStory + 1}]"
                                : $"{ConfigSystem.getNewStoryName(ConfigSystem._STORY_NAME)} [v{version + 1}]";

                            // Tạo story mới
                            DAO.Stories.Clone(newName, ConfigSystem._STORY_CHAPTER, ConfigSystem.ParseWordCount(ConfigSystem._STORY_WORD));
                            // The id that getNewId returns right after Clone is used as the new
                            // story's id; every copied chapter is attached to it.
                            int story_id = DAO.Stories.getNewId();

                            // Clone chapters
                            DataTable chapters = DAO.Chapters.getAll(ConfigSystem._STORY_ID);
                            int count = 1;
                            // With no chapters, the loop does not run and the percent division
                            // never happens; the new story is created with no chapters.
                            int maxcount = chapters.Rows.Count;

                            foreach (DataRow dr in chapters.Rows)
                            {
                                // Column values are read as text and parsed. If a parse or DAO
                                // call throws, the inner catch shows the message, the chapters
                                // copied so far remain, and no reload happens.
                                DAO.Chapters.Clone(
                                    dr["name"].ToString(),
                                    int.Parse(dr["numchap"].ToString()),
                                    dr["content"].ToString(),
                                    dr["preview"].ToString(),
                                    int.Parse(dr["wordcount"].ToString()),
                                    story_id
                                );

                                // Cập nhật loading percent
                                double percent = Math.Round((count / (double)maxcount) * 100, 0);
                                // txbLoading belongs to the UI thread, so this worker code updates
                                // it only through the Dispatcher. With 4 chapters it shows "CLONE
                                // 25%", "CLONE 50%", "CLONE 75%" and "CLONE 100%".
                                await this.Dispatcher.InvokeAsync(() => txbLoading.Text = $"CLONE {percent}%");
                                await Task.Delay(ConfigSystem.THREAD_SLEEP);
                                count++;
                            }

                            // Hoàn tất clone
                            await this.Dispatcher.InvokeAsync(() =>
                            {
                                txbLoading.Text = "0%";
                            });

                            // Cập nhật UI
                            await LoadStoriesAsync();
                        }
                        catch (Exception ex)
                        {
                            await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                await this.Dispatcher.InvokeAsync(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }


        /// <summary>
        /// Same flow as download, with _DOWNLOAD_EXPORT set to "rtf".
        /// </summary>
        private void mnsExportRtf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_NAME = selectedItem.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedItem.Chapter);
                    ConfigSystem._DOWNLOAD_EXPORT = "rtf";
                    var childWindow = new GUI.Children.fDownloadExportStory
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();
                    OnOperationCompleted();
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }
        /// <summary>
        /// Opens fPushToWebsite in "push" mode. Clone-to-app uses the same window in "clone" mode,
        /// chosen through _CLONE_PUSH_WEBSITE.
        /// </summary>
        private void mnsPushToWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = dgvMain.SelectedItem as DTO.DTO_Stories;
                if (selectedItem != null)
                {
                    ConfigSystem._STORY_ID = selectedItem.Id;
                    ConfigSystem._STORY_NAME = selectedItem.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedItem.Chapter);
                    ConfigSystem._STORY_WORD = selectedItem.WordCount;
                    ConfigSystem._CLONE_PUSH_WEBSITE = "push";
                    var childWindow = new GUI.WrireHost.fPushToWebsite
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    childWindow.ShowDialog();
                    OnOperationCompleted();
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Opens fPushToWebsite in "clone" mode. When it closes, only the chapter count is written
        /// back into the row; the word count is left unchanged.
        /// </summary>
        private void mnsCloneToApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kiểm tra nếu selectedItem là DTO_Stories
                if (dgvMain.SelectedItem is DTO.DTO_Stories selectedStory)
                {
                    // Tạo Window mới
                    ConfigSystem._STORY_ID = selectedStory.Id;
                    ConfigSystem._STORY_NAME = selectedStory.Name;
                    ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selectedStory.Chapter);
                    ConfigSystem._STORY_WORD = selectedStory.WordCount;
                    ConfigSystem._CLONE_PUSH_WEBSITE = "clone";
                    var childWindow = new GUI.WrireHost.fPushToWebsite
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    // Xử lý khi child window đóng
                    childWindow.Closed += (s, args) =>
                    {
                        // This window was not hidden on this path, so Show has no visible effect
                        // here.
                        this.Show();
                        selectedStory.Chapter = ConfigSystem._STORY_CHAPTER.ToString() + " chapter";
                        selectedStory.Update = "1 second ago";
                        // Bắt buộc DataGrid refresh
                        dgvMain.Items.Refresh();

                        OnOperationCompleted();
                    };

                    childWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => GUI.Message.fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Brings the window to the front after an action by making it Topmost and activating it. A
        /// callback queued on the Dispatcher turns Topmost off 3 s later. The callback is not
        /// awaited, so this method returns at once.
        /// </summary>
        private void OnOperationCompleted()
        {
            Topmost = true;
            Activate();
            this.Focus();

            // Each call queues its own reset. If calls come within 3 s of each other, an earlier
            // call's reset can clear Topmost before the later call's 3 s are up.
            this.Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(3000);
                Topmost = false;
            });
        }
    }
}
