/*
 * Lists the chapters of the story chosen in ConfigSystem and runs chapter operations from keyboard
 * shortcuts. Loads and deletes run in Task.Run while an overlay hides the grid and shows progress.
 * Child dialogs read the selected chapter from ConfigSystem statics and set
 * ConfigSystem._CHANGE_DATA, which decides whether the list is reloaded afterwards. A click sound
 * from fx.wav is prepared once in the constructor and replayed on each selection change, at most
 * once per 50 ms. Most operations end with OnOperationCompleted, which keeps the window on top for
 * three seconds.
 */
using NAudio.Wave;
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using StoriesApplication.GUI.Children;
using StoriesApplication.GUI.Message;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace StoriesApplication.GUI
{
    public partial class fChapterWindow : Window
    {
        /// <summary>
        /// Bound as the grid's ItemsSource, so adding or removing items changes the rows directly.
        /// LoadChaptersAsync clears and refills it, DeleteAllChapter clears it and
        /// DeleteSelectedChapterAsync removes one item.
        /// </summary>
        private readonly ObservableCollection<DTO_Chapters> _chapters = new ObservableCollection<DTO_Chapters>();
        /// <summary>
        /// Base directory of the running program; fx.wav and debug.log are resolved against it.
        /// </summary>
        private readonly string startupPath = AppDomain.CurrentDomain.BaseDirectory;
        private byte[] soundBytes;
        /// <summary>
        /// Stays null when fx.wav fails to load, together with waveStream; the selection handler
        /// checks both before playing.
        /// </summary>
        private WaveOutEvent waveOut;
        private RawSourceWaveStream waveStream;
        /// <summary>
        /// Starting at MinValue makes the first selection always pass the 50 ms check.
        /// </summary>
        private DateTime lastPlayTime = DateTime.MinValue;
        /// <summary>
        /// Readonly, so it can only be set in the constructor, which does so before the first
        /// LogDebug call.
        /// </summary>
        private readonly string debugLogPath;

        public fChapterWindow()
        {
            // Must run first, because the named controls such as dgvMain only exist after it.
            InitializeComponent();
            dgvMain.ItemsSource = _chapters;

            // Debug logging
            debugLogPath = Path.Combine(startupPath, "debug.log");

            // Nạp âm fx.wav
            try
            {
                string wavPath = Path.Combine(startupPath, "fx.wav");
                LogDebug($"[fChapterWindow] Attempting to load fx.wav from: {wavPath}");
                // Throwing sends a missing file through the same catch as an unreadable one: it is
                // logged and shown, and the window still opens, only without sound.
                if (!File.Exists(wavPath))
                {
                    throw new FileNotFoundException("fx.wav not found in output directory.");
                }

                // The bytes are read once and reused for every playback. The WaveFileReader
                // supplies the samples and the WaveFormat for the raw stream and is disposed
                // straight after.
                soundBytes = File.ReadAllBytes(wavPath);
                using (var ms = new MemoryStream(soundBytes))
                using (var reader = new WaveFileReader(ms))
                {
                    // The raw stream holds only the samples of the data chunk, so the header is not
                    // played.
                    byte[] samples = new byte[reader.Length];
                    // The buffer is sized from reader.Length, the byte length of the audio data.
                    reader.Read(samples, 0, samples.Length);
                    // The in-memory raw stream allows Position to be reset, which the selection
                    // handler does before each replay.
                    waveStream = new RawSourceWaveStream(samples, 0, samples.Length, reader.WaveFormat);
                }

                // WaveOutEvent plays on its own thread, so Play returns at once and selection
                // changes do not wait for the sound.
                waveOut = new WaveOutEvent();
                waveOut.Init(waveStream);
                LogDebug("[fChapterWindow] NAudio initialized successfully.");
            }
            catch (Exception ex)
            {
                LogDebug($"[fChapterWindow] Error loading fx.wav: {ex.Message}");
                fMessageOk.Show(this, $"Lỗi khi tải âm thanh fx.wav: {ex.Message}");
            }
        }

        /// <summary>
        /// Appends a timestamped line to debug.log and swallows any I/O error, so logging cannot
        /// break sound playback or selection. Every selection change writes at least one line.
        /// </summary>
        private void LogDebug(string message)
        {
            try
            {
                File.AppendAllText(debugLogPath, $"{DateTime.Now}: {message}\n");
            }
            catch { /* Ignore logging errors */ }
        }

        private void fChapterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Story name and word count come from ConfigSystem statics set before this window is
            // shown.
            lbTitle.Text = $"{ConfigSystem._STORY_NAME} ({ConfigSystem._STORY_WORD})";
            // Not awaited; the Loaded handler returns at once, and LoadChaptersAsync handles its
            // own exceptions.
            LoadChaptersAsync();
        }

        /// <summary>
        /// Tải chapters từ database và cập nhật UI với giao diện chờ.
        /// </summary>
        private async Task LoadChaptersAsync()
        {
            try
            {
                ShowLoading(true);

                // The database read runs off the UI thread; the code after each await resumes on
                // the UI thread, so it can touch _chapters and the controls directly.
                var chapters = await Task.Run(() => Chapters.getAllByStoryId(ConfigSystem._STORY_ID));
                // The index of the row to reselect after loading, used as an index into _chapters
                // when it is below the row count.
                int position = await Task.Run(() => Stories.getHeight());
                // Titles are sorted by marker: one containing "[raw]" counts as raw even if it
                // also has the check mark, because raw is tested first; any other title counts as
                // temp.
                int raw = 0, temp = 0, complete = 0;
                var total = chapters.Count;

                // Clearing first makes a reload (F5 or after a dialog) replace the rows instead of
                // appending a second copy.
                _chapters.Clear();
                for (int i = 0; i < chapters.Count; i++)
                {
                    var chapter = chapters[i];
                    if (chapter.Title.Contains("[raw]")) raw++;
                    else if (chapter.Title.Contains("✓")) complete++;
                    else temp++;

                    _chapters.Add(chapter);
                    // Example: with 200 chapters, after i = 49 the text is 50 / 200 * 100 = "25%".
                    // With no chapters the loop never runs, so the division by zero cannot happen.
                    txbLoading.Text = $"{Math.Round((i + 1) / (double)total * 100)}%";
                    // The delay per row yields to the dispatcher so the overlay repaints; total
                    // load time grows as chapters times THREAD_SLEEP, e.g. 500 rows at 10 ms is
                    // about 5 seconds.
                    await Task.Delay(ConfigSystem.THREAD_SLEEP);
                }

                UpdateUI(raw, temp, complete);

                // Example: with 10 rows, position 9 selects the last row and position 10 selects
                // nothing.
                if (_chapters.Count > position)
                {
                    // A stored index past the last row, e.g. after chapters were deleted or
                    // another story was opened, selects nothing.
                    dgvMain.SelectedIndex = position;
                    // Setting SelectedIndex above raises SelectionChanged, so a reload that
                    // reselects a row also plays the click sound.
                    dgvMain.ScrollIntoView(_chapters[position]);
                }

                OnOperationCompleted();
            }
            catch (Exception ex)
            {
                // The finally block still hides the overlay after an error, so the grid becomes
                // usable again.
                await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message));
            }
            finally
            {
                ShowLoading(false);
            }
        }
        /// <summary>
        /// Hiển thị hoặc ẩn giao diện chờ.
        /// </summary>
        private void ShowLoading(bool isVisible)
        {
            // Invoke runs synchronously, so the overlay state has changed by the time ShowLoading
            // returns.
            Dispatcher.Invoke(() =>
            {
                loadingOverlay.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                // Hiding the grid is what disables most shortcuts: the key handler checks
                // dgvMain.Visibility before acting, so they are ignored while loading, renumbering
                // or deleting.
                dgvMain.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
                // Showing resets the text to "0%", so callers that want other text (RENUMBER,
                // Deleting...) must set it after calling ShowLoading(true).
                txbLoading.Text = isVisible ? "0%" : string.Empty;
            });
        }

        private void UpdateUI(int raw, int temp, int complete)
        {
            Dispatcher.Invoke(() =>
            {
                lbRaw.Text = raw.ToString();
                lbTemp.Text = temp.ToString();
                lbComplete.Text = complete.ToString();
            });
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Thu nhỏ cửa sổ.
        /// </summary>
        private void btnMiniSize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        /// <summary>
        /// Đóng cửa sổ hiện tại.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Also called by Ctrl+W from the key handler, which passes its KeyEventArgs through.
            e.Handled = true;
        }

        /// <summary>
        /// Thay đổi số thứ tự của chapters.
        /// </summary>
        private async void RenumberChapter()
        {
            // async void: the F11 handler does not await it, so renumbering goes on after the key
            // handler returns; every error is caught below.
            if (!fMessageYesNo.Show(this, "Do you want to renumber the chapters?")) return;

            try
            {
                ShowLoading(true);
                txbLoading.Text = "RENUMBER 0%";

                // The order of the returned rows defines the new numbers: the first row gets 1,
                // the second 2, and so on.
                var chapters = await Task.Run(() => Chapters.getChapterRenumber(ConfigSystem._STORY_ID));
                double total = chapters.Rows.Count;
                for (int count = 1; count <= chapters.Rows.Count; count++)
                {
                    int id = int.Parse(chapters.Rows[count - 1]["id"].ToString());

                    bool success = false;
                    int attempts = 0;
                    // Each update is tried up to three times; the third failure goes to the catch
                    // below.
                    while (!success)
                    {
                        try
                        {
                            // The lambda captures the loop variable count; it reads the current
                            // value because each update is awaited before count is incremented.
                            await Task.Run(() => Chapters.UpdateNumchap(count, id));
                            success = true;
                        }
                        catch when (++attempts < 3)
                        {
                            // The filter increments attempts on every failure: failures 1 and 2
                            // wait and retry, the third fails the filter and leaves the loop,
                            // stopping the rest of the renumbering while rows already updated keep
                            // their new numbers.
                            await Task.Delay(ConfigSystem.THREAD_SLEEP);
                        }
                    }

                    // Example: with 40 rows, after count = 10 the text is "RENUMBER 25%".
                    txbLoading.Text = $"RENUMBER {Math.Round(count / total * 100)}%";
                    await Task.Delay(ConfigSystem.THREAD_SLEEP);
                }

                // Reloads to show the new numbers. LoadChaptersAsync also hides the overlay; the
                // catch hides it when the reload is not reached.
                await LoadChaptersAsync();
            }
            catch (Exception ex)
            {
                ShowLoading(false);
                await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Phát âm thanh khi chọn chapter trong danh sách chapters.
        /// </summary>
        private void dgvMain_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing or removing rows can raise this event with nothing selected; no sound is
            // played then.
            if (dgvMain.SelectedItem != null)
            {
                LogDebug("[fChapterWindow] SelectionChanged triggered.");
                // Changes less than 50 ms apart, e.g. when an arrow key repeats, play only the
                // first sound.
                if ((DateTime.Now - lastPlayTime).TotalMilliseconds > 50)
                {
                    try
                    {
                        if (waveOut != null && waveStream != null)
                        {
                            // Rewinding is needed because after one playback the stream sits at
                            // its end and Play would produce nothing.
                            waveStream.Position = 0; // Reset to start
                            waveOut.Play();
                            LogDebug("[fChapterWindow] Sound played with NAudio.");
                        }
                        else
                        {
                            LogDebug("[fChapterWindow] WaveOut or WaveStream is null.");
                        }
                        // The timestamp is also updated when the audio objects are null, so the
                        // debounce applies either way.
                        lastPlayTime = DateTime.Now;
                    }
                    catch (Exception ex)
                    {
                        LogDebug($"[fChapterWindow] Error playing sound: {ex.Message}");
                        Dispatcher.Invoke(() => fMessageOk.Show(this, $"Lỗi khi phát âm thanh fx.wav: {ex.Message}"));
                    }
                }
                else
                {
                    LogDebug("[fChapterWindow] Sound skipped due to debounce.");
                }
            }
        }

        /// <summary>
        /// Mở chapter theo số chapter được chọn.
        /// </summary>
        private void dgvMain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenChapter();
            e.Handled = true;
        }

        /// <summary>
        /// Mở chapter theo số chapter được chọn.
        /// </summary>
        private void OpenChapter()
        {
            try
            {
                if (dgvMain.SelectedItem is DTO_Chapters selectedItem)
                {
                    // These statics are how the editor learns which chapter to open, so they are
                    // set before the editor window is created.
                    ConfigSystem._CHAPTER_ID = selectedItem.Id;
                    ConfigSystem._CHAPTER_NUMCHAP = ConfigSystem.ParseChapterNumber(selectedItem.Numchap);
                    ConfigSystem._CHAPTER_NAME = selectedItem.Title;
                    ConfigSystem._EDITTOR_POSITION = dgvMain.SelectedIndex;

                    var fEditor = new fEditorWindow
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };
                    // Registered before ShowDialog so that closing the editor shows and activates
                    // this window again; Hide below keeps it out of view while the editor is open.
                    fEditor.Closed += (s, args) =>
                    {
                        Show();
                        Activate();
                    };
                    Hide();
                    // Blocks until the editor closes; the list is not reloaded here, so edits
                    // appear only after a later reload.
                    fEditor.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => fMessageOk.Show(this, ex.Message));
            }
        }

        /// <summary>
        /// Xóa tất cả chapters đang có.
        /// </summary>
        private async void DeleteAllChapter()
        {
            if (!fMessageYesNo.Show(this, "Do you want to delete all chapters?")) return;

            try
            {
                ShowLoading(true);
                txbLoading.Text = "Deleting...";
                // The three deletions run in one background task, in this order; if one throws,
                // the later ones are skipped and the grid is not cleared.
                await Task.Run(() =>
                {
                    ChapterDetails.deleteStory(ConfigSystem._STORY_ID);
                    Chapters.deleteAllChapter(ConfigSystem._STORY_ID);
                    Stories.UpdateNumchap_WK_ForDelete(ConfigSystem._STORY_ID);
                });

                // The grid and counters are reset locally instead of reloading from the database.
                _chapters.Clear();
                UpdateUI(0, 0, 0);
                ConfigSystem._STORY_CHAPTER = 0;
                ConfigSystem._STORY_WORD = "0 words";
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message));
            }
            finally
            {
                ShowLoading(false);
            }
        }
        /// <summary>
        /// Xử lý các phím tắt và chức năng điều hướng trong cửa sổ.
        /// </summary>
        private async void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled must be set before the first await: once the handler yields, routing
            // continues and a later value would come too late. The Up, Down and default branches
            // set it back to false without awaiting.
            e.Handled = true;
            switch (e.Key)
            {
                case Key.F1:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        // F1, F2 and F3 open the same dialog; this static tells it which mode to
                        // use.
                        ConfigSystem._TYPE_RAW_COMPLETE = "raw";
                        await ShowDialogAsync<fCompleteChapter>();
                    }
                    break;
                case Key.F2:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        ConfigSystem._TYPE_RAW_COMPLETE = "complete";
                        await ShowDialogAsync<fCompleteChapter>();
                    }
                    break;
                case Key.F3:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        ConfigSystem._TYPE_RAW_COMPLETE = "clear";
                        await ShowDialogAsync<fCompleteChapter>();
                    }
                    break;
                case Key.F5:
                    // Unlike most shortcuts, F5 is not gated on grid visibility.
                    await LoadChaptersAsync();
                    break;
                case Key.F8:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        if (dgvMain.SelectedItem is DTO_Chapters selectedItem)
                        {
                            ConfigSystem._CHAPTER_ID = selectedItem.Id;
                            ConfigSystem._CHAPTER_NUMCHAP = ConfigSystem.ParseChapterNumber(selectedItem.Numchap);
                            ConfigSystem._CHAPTER_NAME = selectedItem.Title;
                            var fRenameC = new fRenameChapter()
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            };
                            fRenameC.ShowDialog();
                            // The rename dialog sets the flag when it saves; the row is then
                            // updated in place, with the number written back in the "Chapter N"
                            // form.
                            if (ConfigSystem._CHANGE_DATA)
                            {
                                selectedItem.Numchap = $"Chapter {ConfigSystem._CHAPTER_NUMCHAP}";
                                selectedItem.Title = ConfigSystem._CHAPTER_NAME;
                                // Refresh redraws the rows so the changed Numchap and Title show
                                // up without a reload.
                                dgvMain.Items.Refresh();
                                // Reset so the next dialog starts with the flag cleared.
                                ConfigSystem._CHANGE_DATA = false;
                            }
                        }
                    }
                    break;
                case Key.F9:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        await ShowDialogAsync<fReMarginChapter>();
                    }
                    break;
                case Key.F11:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        // Not awaited; the renumbering continues in the background under the
                        // overlay.
                        RenumberChapter();
                    }
                    break;
                case Key.F12:
                    await ShowDialogAsync<fShowInfoFormChapters>();
                    break;
                // Without Ctrl the guard fails and N falls through to default, which leaves the
                // key unhandled.
                case Key.N when Keyboard.Modifiers == ModifierKeys.Control:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        await ShowDialogAsync<fAddNewChapter>();
                    }
                    break;
                // Matches F with or without modifiers and is not gated on grid visibility.
                case Key.F:
                    try
                    {
                        Process.Start(new ProcessStartInfo()
                        {
                            FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SearchEngine.exe"),
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message + " => SearchEngine.exe"));
                    }
                    break;
                case Key.H when Keyboard.Modifiers == ModifierKeys.Control:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        await ShowDialogAsync<fReplaceAllChapter>();
                    }
                    break;
                case Key.W when Keyboard.Modifiers == ModifierKeys.Control:
                    btnClose_Click(sender, e);
                    break;
                // Must come before the plain Delete case, which has no modifier guard and would
                // otherwise also catch Ctrl+Delete.
                case Key.Delete when Keyboard.Modifiers == ModifierKeys.Control:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        DeleteAllChapter();
                    }
                    break;
                case Key.Delete:
                    if (dgvMain.Visibility == Visibility.Visible)
                    {
                        await DeleteSelectedChapterAsync();
                    }
                    break;
                // Putting visibility in the guard sends Enter, Up and Down to default while the
                // grid is hidden, so they stay unhandled.
                case Key.Return when dgvMain.Visibility == Visibility.Visible:
                    OpenChapter();
                    break;
                case Key.Up when dgvMain.Visibility == Visibility.Visible:
                    // At the first row the key is passed on instead of handled.
                    if (dgvMain.SelectedIndex > 0)
                    {
                        dgvMain.SelectedIndex--;
                        dgvMain.ScrollIntoView(dgvMain.Items[dgvMain.SelectedIndex]);
                    }
                    else
                    {
                        e.Handled = false;
                    }
                    break;
                case Key.Down when dgvMain.Visibility == Visibility.Visible:
                    // At the last row, or with an empty grid, the key is passed on.
                    if (dgvMain.SelectedIndex < dgvMain.Items.Count - 1)
                    {
                        dgvMain.SelectedIndex++;
                        dgvMain.ScrollIntoView(dgvMain.Items[dgvMain.SelectedIndex]);
                    }
                    else
                    {
                        e.Handled = false;
                    }
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }
        /// <summary>
        /// Hiển thị cửa sổ dialog được chỉ định và cập nhật dữ liệu nếu cần.
        /// </summary>
        private async Task ShowDialogAsync<T>() where T : Window, new()
        {
            // The new() constraint lets any dialog with a parameterless constructor be opened
            // through this one method.
            var dialog = new T
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            dialog.ShowDialog();

            // Only a dialog that set _CHANGE_DATA triggers a reload; the flag is cleared
            // afterwards.
            if (ConfigSystem._CHANGE_DATA)
            {
                await LoadChaptersAsync();
                ConfigSystem._CHANGE_DATA = false;
            }
            // After a reload this runs a second time, because LoadChaptersAsync also calls it.
            OnOperationCompleted();
        }

        /// <summary>
        /// Xóa chapter được chọn.
        /// </summary>
        private async Task DeleteSelectedChapterAsync()
        {
            try
            {
                // Because of the short-circuit, confirmation is asked only when a row is selected.
                if (dgvMain.SelectedItem is DTO_Chapters selectedItem && fMessageYesNo.Show(this, $"Do you want to delete {selectedItem.Numchap}?"))
                {
                    await Task.Run(() =>
                    {
                        ChapterDetails.deleteChapter(selectedItem.Id);
                        Chapters.Delete(selectedItem.Id);
                        // The open story's chapter count is lowered after the chapter row has
                        // been deleted.
                        Stories.UpdateNumchapForDelete(ConfigSystem._STORY_ID);
                    });
                    _chapters.Remove(selectedItem);
                    // The in-memory chapter count is lowered separately from the database update
                    // above.
                    ConfigSystem._STORY_CHAPTER--;
                    if (_chapters.Count > 0)
                    {
                        // Selection moves to the first row, not to a neighbour of the deleted one,
                        // and this plays the click sound.
                        dgvMain.SelectedIndex = 0;
                        dgvMain.ScrollIntoView(_chapters[0]);
                    }
                    OnOperationCompleted();
                }
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message));
            }
        }

        private void OnOperationCompleted()
        {
            this.Topmost = true;           // đặt tạm lên đầu
            this.Activate();               // lấy focus
            this.Focus();                  // focus logic
            // Each call schedules its own reset; with two calls a second apart, Topmost is cleared
            // about three seconds after the first.
            this.Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(3000);
                this.Topmost = false;      // trả lại trạng thái bình thường
            });
        }
    }
}
