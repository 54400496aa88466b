/*
 * Loads one chapter's rich text from the database into rtxbMain, tracks edits to it and writes it
 * back, along with word counts and the scroll position. Each accepted edit goes through
 * rtxbMain_TextChanged, which marks the chapter dirty, starts a one-second countdown and restarts
 * a 300 ms debounce that recounts words. A save then comes from the countdown reaching zero, from
 * the autosave timer finding the text idle for long enough, or from explicit keys, buttons and
 * chapter switches. SaveChapterAsync reads the document on the UI thread and runs the database
 * writes on a worker thread. Settings are shared through static ConfigSystem members, and after
 * each child dialog closes the window checks ConfigSystem._CHANGE_DATA to decide whether to act,
 * then resets it. F6 can send a prompt to Gemini and type the reply into the document.
 */
using MaterialDesignThemes.Wpf;
using OpenAI.Chat;
using StoriesApplication.DAO;
using StoriesApplication.GUI.Children;
using StoriesApplication.GUI.Message;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GenerativeAI;
using GenerativeAI.Types;
using FontFamily = System.Windows.Media.FontFamily;
using System.ClientModel;

namespace StoriesApplication.GUI
{
    public partial class fEditorWindow : Window
    {
        private int is_load = 1;
        private DispatcherTimer autoSaveDispatcherTimer;
        /// <summary>
        /// Time of the last accepted text change; the autosave checks compare the time elapsed
        /// since then with autoSaveDelay.
        /// </summary>
        private DateTime lastEditTime;
        private DispatcherTimer selectionDebounceTimer;
        private DispatcherTimer textChangedDebounceTimer;
        private DispatcherTimer countdownTimer;
        /// <summary>
        /// Seconds left on the on-screen countdown; rtxbMain_TextChanged sets it to autoSaveDelay
        /// and CountdownTimer_Tick lowers it by one second per tick.
        /// </summary>
        private TimeSpan timeUntilSave;
        /// <summary>
        /// True while LoadChapterAsync fills the document, so rtxbMain_TextChanged ignores those
        /// changes.
        /// </summary>
        private bool isLoading = false;
        private string _NEW_MD5 = "";
        private string _OLD_MD5 = "";
        private bool first_load = false;
        /// <summary>
        /// Idle time required before the autosave timer saves; it is read from config here and
        /// updated again by the config and autosave-time dialogs.
        /// </summary>
        private TimeSpan autoSaveDelay = TimeSpan.FromSeconds(ConfigSystem._EDITOR_TIMESAVE);
        /// <summary>
        /// Set by accepted edits and by explicit saves, and cleared when SaveChapterAsync reads the
        /// text; SaveChapterAsync does nothing while it is false.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// Ends of the selection last seen by rtxbMain_SelectionChanged; the selection debounce
        /// counts words between them, and null means there is nothing to count.
        /// </summary>
        private TextPointer lastSelectionStart = null;
        private TextPointer lastSelectionEnd = null;
        /// <summary>
        /// Word count of the current selection, shown in lbSelect and also used to skip redundant
        /// label updates.
        /// </summary>
        private int lastWordCount = 0;
        /// <summary>
        /// Guards SelectionDebounceTimer_Tick against running twice at once, since it awaits
        /// dispatcher calls part way through.
        /// </summary>
        private bool isProcessingSelection = false;
        private DateTime lastSelectionUpdate = DateTime.MinValue;
        /// <summary>
        /// Minimum gap, in milliseconds, between handled text-change events and between selection
        /// updates; events arriving sooner return early.
        /// </summary>
        private const int MinUpdateIntervalMs = 100;
        /// <summary>
        /// A selection longer than this many characters is cut to this length before its words are
        /// counted.
        /// </summary>
        private const int MaxSelectionLength = 20000;
        private DateTime lastTextUpdate = DateTime.MinValue;
        /// <summary>
        /// Last whole-document word count from the text debounce; SaveChapterAsync stores this
        /// value instead of counting again.
        /// </summary>
        private int cachedWordCount = 0;
        /// <summary>
        /// True from an accepted edit until the text debounce fires, and while it is true the
        /// autosave timer does not save.
        /// </summary>
        private bool isTypingActive = false;
        /// <summary>
        /// Set on the first close that has to wait for a save, so the Close call made after the
        /// save goes through.
        /// </summary>
        private bool closingSaved = false;
        /// <summary>
        /// The LoadConfig task started in the constructor; Window_Loaded awaits it before loading
        /// the chapter.
        /// </summary>
        private Task configLoaded;

        // Gemini AI
        private string ApiKey = ConfigSystem._API_KEY;
        /// <summary>
        /// Built once from the constructor; it stays null if construction throws, and AskGemini
        /// checks for that before generating.
        /// </summary>
        private GenerativeAI.GenerativeModel _model;
        /// <summary>
        /// Wires up the editor: LoadConfig starts without being awaited, the three debounce and
        /// countdown timers are created, and the autosave timer is kept off. LoadConfig runs
        /// synchronously up to its first await, so the window size is already applied when the
        /// constructor returns; the rest of LoadConfig finishes later on the UI thread.
        /// LoadChapterAsync turns the autosave timer on once a chapter is in the box, so nothing is
        /// saved before real content exists.
        /// </summary>
        public fEditorWindow()
        {
            InitializeComponent();
            configLoaded = LoadConfig();
            InitAutoSave();
            InitCountdownTimer();
            InitializeGeminiModel();

            rtxbMain.SpellCheck.IsEnabled = false;
            rtxbMain.IsUndoEnabled = true;
            rtxbMain.IsDocumentEnabled = true;

            // Selection word counts run 150 ms after the last selection change, so dragging a
            // selection does not recount on every step.
            selectionDebounceTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(150),
                IsEnabled = false
            };
            selectionDebounceTimer.Tick += SelectionDebounceTimer_Tick;

            // The whole-document word count runs 300 ms after the last accepted edit; each edit
            // restarts this wait.
            textChangedDebounceTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(300),
                IsEnabled = false
            };
            textChangedDebounceTimer.Tick += TextChangedDebounceTimer_Tick;

            autoSaveDispatcherTimer.IsEnabled = false;
        }

        /// <summary>
        /// Replaces the whole document with a new one holding a single empty paragraph whose bottom
        /// margin comes from config. Whatever the box held is dropped, which is why btnConfig_Click
        /// saves before calling LoadConfig.
        /// </summary>
        private void LoadMargin()
        {
            FlowDocument doc = new FlowDocument();

            Paragraph p = new Paragraph(new Run(""));
            p.Margin = new Thickness(0, 0, 0, ConfigSystem._PARAGRAPH_BOTTOM);
            doc.Blocks.Add(p);

            rtxbMain.Document = doc;
        }
        private void InitCountdownTimer()
        {
            countdownTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(1),
                IsEnabled = false
            };
            countdownTimer.Tick += CountdownTimer_Tick;
        }

        /// <summary>
        /// Counts down once per second from autoSaveDelay. For a 30-second delay, the 30th tick
        /// brings timeUntilSave to zero, stops the timer and saves; each earlier tick shows the
        /// seconds left.
        /// </summary>
        private async void CountdownTimer_Tick(object sender, EventArgs e)
        {
            if (countdownTimer == null) return;

            timeUntilSave = timeUntilSave.Subtract(TimeSpan.FromSeconds(1));
            if (timeUntilSave.TotalSeconds <= 0)
            {
                countdownTimer.Stop();
                lbStatus.Text = "Autosaving...";
                // SaveChapterAsync returns at once if a save in between already cleared isDirty.
                await SaveChapterAsync();
            }
            else
            {
                lbStatus.Text = $"Autosave in {(int)timeUntilSave.TotalSeconds} seconds";
            }
        }

        /// <summary>
        /// Runs once typing has paused for 300 ms. It counts every word in the document, refreshes
        /// the word and target labels, and can save if the idle time has already passed.
        /// </summary>
        private async void TextChangedDebounceTimer_Tick(object sender, EventArgs e)
        {
            textChangedDebounceTimer.Stop();
            // Typing has paused, so the autosave timer may save again.
            isTypingActive = false;
            // A failure here only shows "Words: Error" in the label; the cached count keeps its
            // previous value.
            try
            {
                // Chỉ tính số từ trong ContentStart đến ContentEnd
                (string text, int wordCount) = await Dispatcher.InvokeAsync(() =>
                {
                    var range = new TextRange(rtxbMain.Document.ContentStart, rtxbMain.Document.ContentEnd);
                    string text = range.Text;
                    int wordCount = FastWordCount(text);
                    return (text, wordCount);
                }, DispatcherPriority.Background);

                await Dispatcher.InvokeAsync(() =>
                {
                    // The labels are rewritten only when the count has changed since the last
                    // tick.
                    if (cachedWordCount != wordCount)
                    {
                        lbWord.Text = $"Words: {wordCount}";
                        // Shows the words still needed to reach the next of the 1500, 2000, 2500
                        // and 3000 targets. For example, 1720 words is over 1500 but not over
                        // 2000, so the label reads "Need: 280"; past 3000 it shows infinity.
                        if (wordCount <= 1500) lbNeed.Text = $"Need: {1500 - wordCount}";
                        else if (wordCount <= 2000) lbNeed.Text = $"Need: {2000 - wordCount}";
                        else if (wordCount <= 2500) lbNeed.Text = $"Need: {2500 - wordCount}";
                        else if (wordCount <= 3000) lbNeed.Text = $"Need: {3000 - wordCount}";
                        else lbNeed.Text = "Need: ∞";
                        cachedWordCount = wordCount;
                    }
                    // Refreshes the selection label from the last selection count, which the
                    // selection debounce keeps up to date.
                    lbSelect.Text = $"Select: {lastWordCount}";
                }, DispatcherPriority.Background);

                // The tick comes about 300 ms after the last accepted edit, so this saves only
                // when autoSaveDelay is that short or shorter; longer delays are handled by the
                // countdown and the autosave timer.
                if (isDirty && (DateTime.Now - lastEditTime) >= autoSaveDelay)
                {
                    await SaveChapterAsync();
                }
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    lbWord.Text = "Words: Error";
                    Debug.WriteLine($"TextChangedDebounceTimer_Tick Error: {ex.Message}");
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Reports whether a pointer lies between the start and end of the current document. A
        /// pointer from a document that has since been replaced cannot be compared with the current
        /// one and CompareTo throws; the catch turns that into false.
        /// </summary>
        private bool IsValidTextPointer(TextPointer pointer)
        {
            if (pointer == null) return false;
            try
            {
                var start = rtxbMain.Document.ContentStart;
                var end = rtxbMain.Document.ContentEnd;
                return pointer.CompareTo(start) >= 0 && pointer.CompareTo(end) <= 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Counts the words between the pointers stored by rtxbMain_SelectionChanged. The current
        /// selection is read only to see whether it is empty, so the count matches the range that
        /// started the debounce.
        /// </summary>
        private async void SelectionDebounceTimer_Tick(object sender, EventArgs e)
        {
            if (isProcessingSelection) return;
            // Returning here leaves the timer running, so it ticks again 150 ms later and retries
            // after the 100 ms gap.
            if ((DateTime.Now - lastSelectionUpdate).TotalMilliseconds < MinUpdateIntervalMs) return;

            isProcessingSelection = true;
            // Stopping the timer makes one tick handle a whole burst of selection changes.
            selectionDebounceTimer.Stop();

            try
            {
                lastSelectionUpdate = DateTime.Now;
                (TextSelection selection, bool isEmpty) = await Dispatcher.InvokeAsync(() =>
                    (rtxbMain.Selection, rtxbMain.Selection.IsEmpty), DispatcherPriority.Background);

                // An empty selection, or no stored range, resets the label to zero and clears the
                // stored pointers.
                if (isEmpty || lastSelectionStart == null || lastSelectionEnd == null)
                {
                    await UpdateSelectionUIAsync(0);
                    return;
                }

                // The document may have been replaced since the pointers were stored, for example
                // by a chapter load, so they are checked against the current one.
                bool isValid = await Dispatcher.InvokeAsync(() =>
                    IsValidTextPointer(lastSelectionStart) && IsValidTextPointer(lastSelectionEnd), DispatcherPriority.Background);
                if (!isValid)
                {
                    await UpdateSelectionUIAsync(0);
                    return;
                }

                string selectedText = await Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        var range = new TextRange(lastSelectionStart, lastSelectionEnd);
                        string text = range.Text;
                        // A selection of 25000 characters has only its first 20000 counted, so
                        // words past that point are left out of the count.
                        return text.Length > MaxSelectionLength ? text.Substring(0, MaxSelectionLength) : text;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }, DispatcherPriority.Background);

                if (string.IsNullOrEmpty(selectedText))
                {
                    await UpdateSelectionUIAsync(0);
                    return;
                }

                int wordCount = FastWordCount(selectedText);
                await Dispatcher.InvokeAsync(() =>
                {
                    // The label and lastWordCount change only when the count differs.
                    if (wordCount != lastWordCount)
                    {
                        lbSelect.Text = $"Select: {wordCount}";
                        lastWordCount = wordCount;
                    }
                }, DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    lbSelect.Text = "Select: Error";
                    Debug.WriteLine($"SelectionDebounceTimer_Tick Error: {ex.Message}");
                }, DispatcherPriority.Background);
            }
            finally
            {
                isProcessingSelection = false;
            }
        }

        /// <summary>
        /// Sets the selection label to the given count and clears the stored range, so the next
        /// rtxbMain_SelectionChanged is not taken as a repeat of an earlier range.
        /// </summary>
        private async Task UpdateSelectionUIAsync(int wordCount)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                lbSelect.Text = $"Select: {wordCount}";
                lastWordCount = wordCount;
                lastSelectionStart = null;
                lastSelectionEnd = null;
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Counts runs of characters that are not a space, tab, line feed or carriage return. For
        /// example, "Hello,  world\r\n" gives 2; other characters, such as punctuation or a
        /// non-breaking space, count as part of a word, so "a - b" gives 3. A null or empty string
        /// gives 0.
        /// </summary>
        private int FastWordCount(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;

            int count = 0;
            bool inWord = false;
            int length = text.Length;

            for (int i = 0; i < length; i++)
            {
                char c = text[i];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                {
                    inWord = false;
                }
                else
                {
                    if (!inWord)
                    {
                        count++;
                        inWord = true;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Creates the periodic autosave check with the interval from config. The interval only
        /// sets how often the check runs; the idle time it needs is autoSaveDelay.
        /// </summary>
        private void InitAutoSave()
        {
            autoSaveDispatcherTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(ConfigSystem._EDITOR_TIMESAVE)
            };
            autoSaveDispatcherTimer.Tick += AutoSaveDispatcherTimer_Tick;
        }

        /// <summary>
        /// Saves only when the text debounce has run since the last edit, the chapter is dirty and
        /// no accepted edit has happened for autoSaveDelay. The countdown is stopped first so its
        /// label stops counting while this save runs.
        /// </summary>
        private async void AutoSaveDispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!isTypingActive && isDirty && (DateTime.Now - lastEditTime) >= autoSaveDelay)
            {
                if (countdownTimer != null)
                {
                    countdownTimer.Stop();
                }
                await SaveChapterAsync();
            }
        }

        /// <summary>
        /// Stores the window size and the document alignment in config. The alignment is saved
        /// under its enum name ("Left", "Center", "Right" or "Justify"), which are the same strings
        /// ApplyTextAlignment matches when LoadConfig applies it.
        /// </summary>
        private void SaveConfig()
        {
            ConfigSystem._EDITOR_WIDTH = Width; ConfigSystem._EDITOR_HEIGHT = Height;
            ConfigSystem._TEXT_ALIGNMENT = rtxbMain.Document.TextAlignment.ToString();
            ConfigSystem.SaveConfig();
        }

        /// <summary>
        /// Applies the window and editor settings from config. The font size is read from the
        /// database on a worker thread and replaces the configured value. LoadMargin puts a blank
        /// document in place, so callers must save unsaved text first and load the chapter after
        /// this finishes.
        /// </summary>
        private async Task LoadConfig()
        {
            Width = ConfigSystem._EDITOR_WIDTH; Height = ConfigSystem._EDITOR_HEIGHT;
            ConfigSystem._FONT_SIZE = await Task.Run(() => DAO.Stories.getFontSize());
            rtxbMain.FontSize = ConfigSystem._FONT_SIZE;
            // A value of 1 turns resizing and the vertical scroll bar on; any other value turns
            // them off.
            ResizeMode = ConfigSystem._RESIZE_FORM == 1 ? ResizeMode.CanResize : ResizeMode.NoResize;
            myScrollBar.VerticalScrollBarVisibility = ConfigSystem._IS_SCROLL == 1 ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            SetFontSizeComboBox();
            // The alignment goes on the new document that LoadMargin puts in place.
            LoadMargin();
            ApplyTextAlignment(ConfigSystem._TEXT_ALIGNMENT);
            rtxbMain.Margin = new Thickness(ConfigSystem._MLEFT, ConfigSystem._MTOP, ConfigSystem._MRIGHT, ConfigSystem._MBOTTOM);
            rtxbMain.Padding = new Thickness(ConfigSystem._PLEFT, ConfigSystem._PTOP, ConfigSystem._PRIGHT, ConfigSystem._PBOTTOM);
        }

        /// <summary>
        /// Sets the document alignment and highlights the matching toolbar icon after clearing all
        /// four. Any string other than "Left", "Center" or "Right", including null or empty, falls
        /// back to Justify.
        /// </summary>
        private void ApplyTextAlignment(string alignment)
        {
            PackIcon[] aligns = { iconLeftAlign, iconRightAlign, iconCenterAlign, iconJustifyAlign };
            foreach (var i in aligns) i.Background = Brushes.Transparent;
            if (alignment == "Left") { rtxbMain.Document.TextAlignment = TextAlignment.Left; iconLeftAlign.Background = Brushes.LightGray; }
            else if (alignment == "Center") { rtxbMain.Document.TextAlignment = TextAlignment.Center; iconCenterAlign.Background = Brushes.LightGray; }
            else if (alignment == "Right") { rtxbMain.Document.TextAlignment = TextAlignment.Right; iconRightAlign.Background = Brushes.LightGray; }
            else { rtxbMain.Document.TextAlignment = TextAlignment.Justify; iconJustifyAlign.Background = Brushes.LightGray; }
        }

        /// <summary>
        /// Selects the font-size item whose text equals the current size; if no item matches, the
        /// previous selection stays. Choosing a different item raises cmbFontSize_SelectionChanged,
        /// which with no text selected applies that size to the whole document and saves it.
        /// </summary>
        private void SetFontSizeComboBox()
        {
            foreach (ComboBoxItem item in cmbFontSize.Items)
                if (item.Content.ToString() == ConfigSystem._FONT_SIZE.ToString()) { cmbFontSize.SelectedItem = item; break; }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only called for the left button, since it works only while that button
            // is down.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
        private void btnMiniSize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Function keys are handled first, then Ctrl-only shortcuts, then Ctrl+Shift shortcuts.
        /// Several of these call the same click handlers as the toolbar buttons.
        /// </summary>
        private async void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    // F1 colours the selected text gold and F3 colours it white smoke; both do
                    // nothing when the selection is empty.
                    if (!rtxbMain.Selection.IsEmpty) rtxbMain.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Gold);
                    e.Handled = true;
                    break;
                case Key.F2:
                    btnRename_Click(sender, e);
                    e.Handled = true;
                    break;
                case Key.F3:
                    if (!rtxbMain.Selection.IsEmpty) rtxbMain.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.WhiteSmoke);
                    e.Handled = true;
                    break;
                case Key.F5:
                    // F5 saves unsaved edits first, then reloads the chapter so the box shows what
                    // the database now holds.
                    first_load = false;
                    await SaveChapterAsync();
                    await LoadChapterAsync();
                    e.Handled = true;
                    break;
                case Key.F6:
                    {
                        e.Handled = true;

                        lbStatus.Text = "Get your prompt...";
                        // The editor stays read-only while the prompt dialog is open and while a
                        // reply is generated, and becomes editable again at the end of this case.
                        rtxbMain.IsReadOnly = true;
                        fGoogleGemini childWindow = new fGoogleGemini
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        bool? result = childWindow.ShowDialog();

                        // Nothing is generated when the dialog was closed without sending. Only
                        // model names that do not contain "gpt" are sent to Gemini; for other
                        // names nothing is generated here.
                        if (result == true && !ConfigSystem._MODEL_NAME.Contains("gpt"))
                        {
                            // With _IS_CURRENT_DATA on, the prompt sent is the document's plain
                            // text, a blank line, then the configured prompt.
                            if (ConfigSystem._IS_CURRENT_DATA)
                            {
                                // Nối với dữ liệu hiện có
                                string plainText = new TextRange(rtxbMain.Document.ContentStart, rtxbMain.Document.ContentEnd).Text;
                                string question = $"{plainText}\n\n{ConfigSystem._PROMPT}";

                                // Gửi prompt đến Gemini API
                                await AskGemini(question);

                            }
                            else
                            {
                                // Gửi prompt đến Gemini API
                                await AskGemini(ConfigSystem._PROMPT);
                            }
                        }
                        rtxbMain.IsReadOnly = false;
                    }
                    break;
                case Key.F7:
                    {
                        try
                        {
                            TextRange range = new TextRange(rtxbMain.Document.ContentStart, rtxbMain.Document.ContentEnd);

                            // F7 removes every property set on the document's text, then applies a
                            // single colour, transparent background, font and size to all of it.
                            // These changes raise TextChanged, so the chapter is marked dirty.
                            range.ClearAllProperties();

                            range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.WhiteSmoke);
                            range.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Transparent);
                            range.ApplyPropertyValue(TextElement.FontFamilyProperty, new FontFamily("Noto Serif"));
                            range.ApplyPropertyValue(TextElement.FontSizeProperty, ConfigSystem._FONT_SIZE);

                        }
                        catch (Exception ex)
                        {
                            await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message));
                        }
                    }
                    break;
                case Key.F8:
                    await LoadPrevChapterAsync();
                    e.Handled = true;
                    break;
                case Key.F9:
                    await LoadNextChapterAsync();
                    e.Handled = true;
                    break;
                case Key.F11:
                    btnTimeAutoSave_Click(sender, e);
                    e.Handled = true;
                    break;
                case Key.F12:
                    btnConfig_Click(sender, e);
                    e.Handled = true;
                    break;
            }

            // An exact Ctrl comparison keeps Ctrl+Shift+F and Ctrl+Shift+H from also running the
            // Ctrl+F and Ctrl+H cases.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.W:
                        btnClose_Click(sender, e);
                        e.Handled = true;
                        break;
                    case Key.S:
                        // Ctrl+S marks the chapter dirty so it saves even when no edit was
                        // recorded.
                        isDirty = true;
                        await SaveChapterAsync();
                        e.Handled = true;
                        break;
                    case Key.N:
                        btnAddNew_Click(sender, e);
                        e.Handled = true;
                        break;
                    case Key.F:
                        btnSearch_Click(sender, e);
                        e.Handled = true;
                        break;
                    case Key.H:
                        btnReplace_Click(sender, e);
                        e.Handled = true;
                        break;
                }
            }

            // Checks the physical Ctrl and Shift keys, so Ctrl+Shift combinations reach this
            // switch.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) &&
                (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                switch (e.Key)
                {
                    case Key.I:
                        btnChapterDetail_Click(sender, e);
                        e.Handled = true;
                        break;
                    case Key.F:
                        try
                        {
                            // Ctrl+Shift+F launches an executable from the application's base
                            // directory; on failure the message includes the full path that was
                            // tried.
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory + "SearchEngine.exe");
                        }
                        catch (Exception ex)
                        {
                            await Dispatcher.InvokeAsync(() => fMessageOk.Show(this, ex.Message + " => " + AppDomain.CurrentDomain.BaseDirectory + "SearchEngine.exe"));
                        }
                        e.Handled = true;
                        break;
                    case Key.H:
                        fReplaceAllChapter fReplace = new fReplaceAllChapter
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        fReplace.ShowDialog();

                        // After a replace across chapters, the current chapter is reloaded from
                        // the database so the box shows the replaced text.
                        if (ConfigSystem._CHANGE_DATA)
                        {
                            await LoadChapterAsync();
                            ConfigSystem._CHANGE_DATA = false;
                        }

                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the Gemini model from the API key and model name in config. On failure it shows a
        /// message and leaves _model null.
        /// </summary>
        private void InitializeGeminiModel()
        {
            try
            {
                // Khởi tạo model Gemini
                _model = new GenerativeAI.GenerativeModel(ApiKey, ConfigSystem._MODEL_NAME);
            }
            catch (Exception ex)
            {
                fMessageOk.Show(this, "Lỗi khởi tạo Gemini model: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends one prompt to Gemini and types the first text part of the first candidate into the
        /// document. It checks for a missing API key, a missing model and an empty prompt, showing
        /// a message for each. With _IS_CLEAR on, the document is emptied before the model and
        /// prompt checks run.
        /// </summary>
        private async Task AskGemini(string inputPrompt)
        {
            if (string.IsNullOrWhiteSpace(ApiKey))
            {
                fMessageOk.Show(this, "Vui lòng nhập API key!");
                return;
            }

            if (ConfigSystem._IS_CLEAR) rtxbMain.Document.Blocks.Clear();
            lbStatus.Text = "Gemini thinking...";

            if (_model == null)
            {
                fMessageOk.Show(this, "Gemini model chưa được khởi tạo.");
                return;
            }

            if (string.IsNullOrWhiteSpace(inputPrompt))
            {
                fMessageOk.Show(this, "Vui lòng nhập câu hỏi.");
                return;
            }

            try
            {
                var response = await _model.GenerateContentAsync(inputPrompt);

                if (response != null)
                {
                    lbStatus.Text = "Generating text...";
                    // Each level of the response is checked before indexing, so a reply with no
                    // candidates or no parts goes to the error branch.
                    if (response.Candidates != null && response.Candidates.Length > 0 && response.Candidates[0]?.Content?.Parts != null && response.Candidates[0].Content.Parts.Count > 0)
                    {
                        var generatedText = response.Candidates[0].Content.Parts[0].Text;

                        // Hiển thị text với hiệu ứng gõ chữ
                        await DisplayTextWithTypingEffect(generatedText);

                    }
                    else
                    {
                        // Xử lý khi không có nội dung trả về
                        var errorMsg = "Không nhận được phản hồi từ Gemini.";
                        // When the prompt was blocked, the block reason is added to the message.
                        if (response.PromptFeedback != null)
                        {
                            errorMsg += $" PromptFeedback: {response.PromptFeedback.BlockReason}";
                        }
                        // The error text is added to the document itself, which raises TextChanged
                        // and marks the chapter dirty.
                        rtxbMain.AppendText($"{errorMsg}\n");
                        MessageBox.Show(errorMsg, "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMsg = $"Đã xảy ra lỗi: {ex.Message}";
                rtxbMain.AppendText($"{errorMsg}\n");
                MessageBox.Show($"Lỗi khi gọi Gemini API: {ex.Message}", "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a new paragraph and fills it 10 characters at a time, with 50 ms between batches,
        /// scrolling to the end after each batch. For example, 95 characters make nine batches of
        /// 10 and one of 5, which takes about half a second. Each added Run counts as an edit and
        /// is picked up by the normal dirty and autosave handling.
        /// </summary>
        private async Task DisplayTextWithTypingEffect(string text)
        {
            Paragraph paragraph = new Paragraph();
            rtxbMain.Document.Blocks.Add(paragraph);

            StringBuilder buffer = new StringBuilder();
            int batchSize = 10; // Số ký tự thêm mỗi lần
            int delayMs = 50;   // Thời gian trễ giữa các batch (ms)

            for (int i = 0; i < text.Length; i++)
            {
                buffer.Append(text[i]);
                // The last character ends the final batch even when the buffer holds fewer than 10
                // characters.
                if (buffer.Length >= batchSize || i == text.Length - 1)
                {
                    string batchText = buffer.ToString();
                    buffer.Clear();
                    await Dispatcher.InvokeAsync(() =>
                    {
                        paragraph.Inlines.Add(new Run(batchText));
                        myScrollBar.ScrollToEnd();
                    });
                    await Task.Delay(delayMs);
                }
            }
            lbStatus.Text = "Generate successful";
            rtxbMain.IsReadOnly = false;
        }

        /// <summary>
        /// Sends the prompt to an OpenAI chat model using the ChatGPT key from config, and appends
        /// the first content part of the reply with an assistant prefix. Errors are not caught here
        /// and go to the caller.
        /// </summary>
        public async Task LoadChatGPTResponse(string prompt)
        {
            ChatClient client = new ChatClient(model: "gpt-4", apiKey: ConfigSystem._CHATGPT_API_KEY);
            ChatCompletion completion = await client.CompleteChatAsync(prompt);

            rtxbMain.AppendText($"[ASSISTANT]: {completion.Content[0].Text}\n");
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The chapter goes into the blank document that LoadConfig puts in place, not under it.
            await configLoaded;
            await LoadChapterAsync();
        }

        /// <summary>
        /// The button forces a save whether or not an edit was recorded.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            isDirty = true;
            await SaveChapterAsync();
        }

        /// <summary>
        /// Loads the chapter named by ConfigSystem._CHAPTER_ID into the box and resets the dirty
        /// state, the countdown and the MD5 baseline. TextChanged is unhooked for the whole load,
        /// so filling the document does not count as an edit; it is hooked back up on both the
        /// success path and the error path.
        /// </summary>
        private async Task LoadChapterAsync()
        {
            lbStatus.Text = "Loading chapter...";
            first_load = false;
            is_load = 1;

            try
            {
                rtxbMain.TextChanged -= rtxbMain_TextChanged;

                // Passes ConfigSystem._EDITTOR_POSITION to Stories.UpdateHeight on a worker thread
                // before the chapter is fetched.
                await Task.Run(() => Stories.UpdateHeight(ConfigSystem._EDITTOR_POSITION));
                var chapter = await Task.Run(() => Chapters.getContentById(ConfigSystem._CHAPTER_ID));
                string xamlContent = chapter["content"].ToString();
                // The record holds the XAML content, the chapter number, the name and the saved
                // scroll offset; a number that fails to parse goes to the catch.
                ConfigSystem._CHAPTER_NUMCHAP = int.Parse(chapter["numchap"].ToString());
                ConfigSystem._CHAPTER_NAME = chapter["name"].ToString();

                await Dispatcher.InvokeAsync(() =>
                {
                    isLoading = true;
                    lbTitle.Text = $"Chapter {ConfigSystem._CHAPTER_NUMCHAP}: {ConfigSystem._CHAPTER_NAME}";
                    rtxbMain.Document.Blocks.Clear();
                    ConfigSystem.LoadXamlContentToRichTextBox(rtxbMain, xamlContent);
                    // Restores the scroll offset that SaveChapterAsync stored as the chapter's
                    // height.
                    myScrollBar.ScrollToVerticalOffset(double.Parse(chapter["height"].ToString()));
                    lbStatus.Text = "Chapter loaded";
                    // Both hashes start from the content just loaded.
                    _OLD_MD5 = _NEW_MD5 = ConfigSystem.Md5Hash(rtxbMain);
                    isDirty = false;
                    isLoading = false;

                    // Stopping the countdown and zeroing the time left means the next edit starts
                    // a full countdown for this chapter.
                    if (countdownTimer != null)
                    {
                        countdownTimer.Stop();
                        timeUntilSave = TimeSpan.Zero;
                    }

                    autoSaveDispatcherTimer.IsEnabled = true;
                    rtxbMain.TextChanged += rtxbMain_TextChanged;
                }, DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    lbStatus.Text = "Loading error";
                    isLoading = false;
                    fMessageOk.Show(this, ex.Message);
                    autoSaveDispatcherTimer.IsEnabled = true;
                    rtxbMain.TextChanged += rtxbMain_TextChanged;
                });
            }
        }

        /// <summary>
        /// Writes the chapter to the database when it is dirty, and otherwise returns straight
        /// away, so callers that need an unconditional save set isDirty first. The text, XAML,
        /// preview, cached word count and scroll offset are read together on the UI thread; the
        /// database calls then run in order on a worker thread. On failure isDirty is set again, so
        /// a later timer tick or an explicit save tries again.
        /// </summary>
        private async Task SaveChapterAsync()
        {
            if (!isDirty) return;

            string text = "", content = "", preview = "";
            int wordcount = 0;
            double height = 0;

            try
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    var range = new TextRange(rtxbMain.Document.ContentStart, rtxbMain.Document.ContentEnd);
                    text = range.Text;
                    content = ConfigSystem.GetRichTextBoxXamlContent(rtxbMain);
                    preview = ConfigSystem.SaveHTML(text);
                    // This is the count from the last text debounce tick, not a new count of the
                    // text read here.
                    wordcount = cachedWordCount; // Dùng cachedWordCount
                    height = myScrollBar.VerticalOffset;
                    // Cleared with the text read, so edits made while the database save runs
                    // mark the chapter dirty again.
                    isDirty = false;
                }, DispatcherPriority.Background);

                await Task.Run(() =>
                {
                    // Saves the content first, then the details row, then recounts the total words
                    // for the story and stores it, then stores the font size.
                    Chapters.SaveContent(content, preview, wordcount, height, ConfigSystem._CHAPTER_ID);
                    ChapterDetails.insert(ConfigSystem._CHAPTER_NUMCHAP, text, ConfigSystem._CHAPTER_ID, ConfigSystem._STORY_ID);
                    int totalWordCount = Chapters.getTotalWK();
                    ConfigSystem._STORY_WORD = ConfigSystem.formatNumber(totalWordCount);
                    DAO.Stories.UpdateWordCount(totalWordCount, ConfigSystem._STORY_ID);
                    DAO.Stories.UpdateFontSize((int)ConfigSystem._FONT_SIZE);
                });

                await Dispatcher.InvokeAsync(() =>
                {
                    lbStatus.Text = "Saved at " + DateTime.Now.ToString("HH:mm:ss");
                    // Removing the asterisk shows that no unsaved edits remain.
                    lbTitle.Text = lbTitle.Text.Replace("*", string.Empty);

                    if (countdownTimer != null)
                    {
                        countdownTimer.Stop();
                    }
                }, DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    lbStatus.Text = "Saving error";
                    isDirty = true;
                    fMessageOk.Show(this, ex.Message);
                }, DispatcherPriority.Background);
            }
        }
        /// <summary>
        /// Applies the chosen size to the selection only, or, with no selection, to the whole
        /// document and as the new default. The null check covers the event firing while the window
        /// is still being built and rtxbMain is not yet assigned.
        /// </summary>
        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rtxbMain == null || !(cmbFontSize.SelectedItem is ComboBoxItem selectedItem)) return;
            // Items whose text does not parse as a number are ignored.
            if (double.TryParse(selectedItem.Content.ToString(), out double fontSize))
            {
                TextRange textRange = new TextRange(rtxbMain.Document.ContentStart, rtxbMain.Document.ContentEnd);
                if (!rtxbMain.Selection.IsEmpty)
                {
                    // A selection gets the size alone; with none the whole document gets it and it
                    // becomes the saved default.
                    rtxbMain.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize);
                }
                else
                {
                    textRange.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize);
                    rtxbMain.FontSize = fontSize;
                    ConfigSystem._FONT_SIZE = fontSize;
                    ConfigSystem.SaveConfig();
                    // The database update runs on a background thread and is not awaited; as a
                    // background thread it does not keep the process alive.
                    var thread = new Thread(() =>
                    {
                        DAO.Stories.UpdateFontSize((int)ConfigSystem._FONT_SIZE);
                    })
                    {
                        IsBackground = true
                    };
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// Marks the chapter dirty, records the edit time, adds an asterisk to the title, starts
        /// the countdown if it is not running, and restarts the word-count debounce. Events during
        /// a load, or within 100 ms of the last handled one, return early.
        /// </summary>
        private void rtxbMain_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isLoading) return;

            if ((DateTime.Now - lastTextUpdate).TotalMilliseconds < MinUpdateIntervalMs) return;
            lastTextUpdate = DateTime.Now;

            try
            {
                isDirty = true;
                lastEditTime = DateTime.Now;
                if (!lbTitle.Text.EndsWith("*")) lbTitle.Text += "*";

                // The countdown starts only when it is stopped, so later edits do not restart it.
                // With a 30-second delay and edits at 0 s and 20 s, it reaches zero at 30 s and
                // saves.
                if (countdownTimer != null && !countdownTimer.IsEnabled)
                {
                    timeUntilSave = autoSaveDelay;
                    countdownTimer.Start();
                    lbStatus.Text = $"Autosave in {(int)timeUntilSave.TotalSeconds} seconds";
                }

                // The flag holds off the autosave timer until the debounce tick clears it, which
                // happens 300 ms after this most recent restart.
                isTypingActive = true;
                textChangedDebounceTimer.Stop();
                textChangedDebounceTimer.Start();
            }
            catch (Exception ex)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    lbStatus.Text = "Text change error";
                    Debug.WriteLine($"TextChanged Error: {ex.Message}");
                }, DispatcherPriority.Background);
            }
        }
        /// <summary>
        /// Stores the new selection range and restarts the selection debounce. An empty selection
        /// clears the count at once, and an unchanged range or one outside the document is handled
        /// here without a recount.
        /// </summary>
        private void rtxbMain_SelectionChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Changes during a count, or within 100 ms of the last count starting, are
                // dropped.
                if (isProcessingSelection || (DateTime.Now - lastSelectionUpdate).TotalMilliseconds < MinUpdateIntervalMs) return;

                var selection = rtxbMain.Selection;
                if (selection.IsEmpty)
                {
                    if (lastWordCount != 0)
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            lbSelect.Text = $"Select: 0";
                            lastWordCount = 0;
                            lastSelectionStart = null;
                            lastSelectionEnd = null;
                        }, DispatcherPriority.Background);
                    }
                    // With the selection now empty, a pending debounce is cancelled so it does not
                    // count an old range.
                    selectionDebounceTimer.Stop();
                    return;
                }

                TextPointer start = selection.Start;
                TextPointer end = selection.End;
                if (start == null || end == null) return;

                // The same start and end as last time means the count already shown still holds.
                if (lastSelectionStart != null && lastSelectionEnd != null &&
                    lastSelectionStart.CompareTo(start) == 0 && lastSelectionEnd.CompareTo(end) == 0)
                {
                    return;
                }

                if (!IsValidTextPointer(start) || !IsValidTextPointer(end))
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        lbSelect.Text = "Select: 0";
                        lastWordCount = 0;
                        lastSelectionStart = null;
                        lastSelectionEnd = null;
                    }, DispatcherPriority.Background);
                    return;
                }

                lastSelectionStart = start;
                lastSelectionEnd = end;
                selectionDebounceTimer.Stop();
                selectionDebounceTimer.Start();
            }
            catch (Exception ex)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    lbSelect.Text = "Select: Error";
                    lastWordCount = 0;
                    lastSelectionStart = null;
                    lastSelectionEnd = null;
                    Debug.WriteLine($"SelectionChanged Error: {ex.Message}");
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Lowers the default size by one point, with 8 as the floor (8 becomes 7, then 8 again).
        /// It sets the box's own FontSize, which does not change runs that carry their own size,
        /// then saves config and syncs the combo box.
        /// </summary>
        private void btn_DOWN_Click(object sender, RoutedEventArgs e)
        {
            ConfigSystem._FONT_SIZE--;
            if (ConfigSystem._FONT_SIZE < 8) ConfigSystem._FONT_SIZE = 8;
            rtxbMain.FontSize = ConfigSystem._FONT_SIZE;
            ConfigSystem.SaveConfig();
            SetFontSizeComboBox();
        }
        /// <summary>
        /// Raises the default size by one point, with 72 as the ceiling; otherwise it works the
        /// same way as btn_DOWN_Click.
        /// </summary>
        private void btn_UP_Click(object sender, RoutedEventArgs e)
        {
            ConfigSystem._FONT_SIZE++;
            if (ConfigSystem._FONT_SIZE > 72) ConfigSystem._FONT_SIZE = 72;
            rtxbMain.FontSize = ConfigSystem._FONT_SIZE;
            ConfigSystem.SaveConfig();
            SetFontSizeComboBox();
        }
        /// <summary>
        /// Each alignment button applies its alignment and then saves it, together with the window
        /// size, through SaveConfig.
        /// </summary>
        private void btnLeftAlignment_Click(object sender, RoutedEventArgs e)
        {
            ApplyTextAlignment("Left");
            SaveConfig();
        }
        private void btnCenterAlignment_Click(object sender, RoutedEventArgs e)
        {
            ApplyTextAlignment("Center");
            SaveConfig();
        }
        private void btnRightAlignment_Click(object sender, RoutedEventArgs e)
        {
            ApplyTextAlignment("Right");
            SaveConfig();
        }

        private void btnJustifyAlignment_Click(object sender, RoutedEventArgs e)
        {
            ApplyTextAlignment("Justify");
            SaveConfig();
        }

        /// <summary>
        /// Opens the rename dialog and updates the title from config if the dialog reported a
        /// change. Any close that leaves _CHANGE_DATA false is reported as a rename error.
        /// </summary>
        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            fRenameChapter childWindow = new fRenameChapter
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.ShowDialog();


            if (ConfigSystem._CHANGE_DATA)
            {
                lbTitle.Text = $"Chapter {ConfigSystem._CHAPTER_NUMCHAP}: {ConfigSystem._CHAPTER_NAME}";
                ConfigSystem._CHANGE_DATA = false;
                lbStatus.Text = "Rename successful";
            }
            else
                lbStatus.Text = "Rename error";
        }

        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved edits are saved to the chapter being left.
            await SaveChapterAsync();
            // Stores the editor size in config before the dialog opens.
            ConfigSystem._FORM_WIDTH = this.Width;
            ConfigSystem._FORM_HEIGHT = this.Height;
            fAddNewChapter childWindow = new fAddNewChapter
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.ShowDialog();

            if (ConfigSystem._CHANGE_DATA)
            {
                // LoadChapterAsync then loads the chapter named by ConfigSystem._CHAPTER_ID and
                // sets the title again from that record.
                lbTitle.Text = $"Chapter {ConfigSystem._CHAPER_INSERT_NUMCHAP}: {ConfigSystem._CHAPER_INSERT_NAME}";
                is_load = 1;
                first_load = false;
                _NEW_MD5 = _OLD_MD5 = "";

                await LoadChapterAsync();

                ConfigSystem._CHANGE_DATA = false;
                lbStatus.Text = "Create successful";
            }
            else
                lbStatus.Text = "Create error";
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window settings are stored before the chapter save is awaited. With unsaved
            // edits the close waits for the save, then closes again.
            SaveConfig();
            // The first close with unsaved edits is cancelled, saves, then calls Close again; on
            // that second pass closingSaved lets it finish even if the save failed and set isDirty
            // again.
            if (!isDirty || closingSaved) return;
            e.Cancel = true;
            closingSaved = true;
            await SaveChapterAsync();
            Close();
        }

        /// <summary>
        /// Copies the document as plain text with a blank line between paragraphs; for example
        /// "A\r\nB" becomes "A\n\nB".
        /// </summary>
        private void btnCopyContent_Click(object sender, RoutedEventArgs e)
        {
            var range = new TextRange(rtxbMain.Document.ContentStart, rtxbMain.Document.ContentEnd);
            string text = range.Text;
            // Chuẩn hóa: thay \r\n bằng \n, \r bằng \n
            string normalizedText = text.Replace("\r\n", "\n").Replace("\r", "\n");
            // Mỗi \n là một đoạn, thêm \n để tạo dòng trống
            Clipboard.SetText(normalizedText.Replace("\n", "\n\n"));

            lbStatus.Text = "Copy content";
        }

        /// <summary>
        /// Highlights each case-insensitive match in yellow with black text. All properties on the
        /// document's text are removed first, which also removes colours set with F1, F3 or F7. The
        /// scan reads one text run at a time, so a match is found only when it lies inside a single
        /// run.
        /// </summary>
        private void HighlightText(RichTextBox rtb, string searchText)
        {
            TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            range.ClearAllProperties(); // Xóa highlight cũ

            TextPointer pointer = rtb.Document.ContentStart;
            while (pointer != null && pointer.CompareTo(rtb.Document.ContentEnd) < 0)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string text = pointer.GetTextInRun(LogicalDirection.Forward);
                    int index = text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);

                    if (index >= 0)
                    {
                        TextPointer start = pointer.GetPositionAtOffset(index);
                        TextPointer end = start.GetPositionAtOffset(searchText.Length);
                        TextRange highlightRange = new TextRange(start, end);

                        highlightRange.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow); // Tô màu vàng
                        highlightRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);  // Giữ chữ đen

                        // After a highlight the scan continues from the end of the match, so
                        // several matches in the same run are each found.
                        pointer = end; // Tiếp tục tìm sau đoạn vừa tô màu
                        continue;
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        /// <summary>
        /// Replaces every case-sensitive match in the document's plain text and writes the whole
        /// text back, which replaces the formatted content with plain text. An empty search string
        /// is skipped because String.Replace does not accept one.
        /// </summary>
        private void ReplaceText(RichTextBox rtb, string findText, string replaceText)
        {
            if (!string.IsNullOrEmpty(findText))
            {
                TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                range.Text = range.Text.Replace(findText, replaceText);
            }
        }

        /// <summary>
        /// A non-empty selection is stored as the search string before the dialog opens, so the
        /// dialog can use it; after the dialog, the highlight runs only when it reported a change
        /// and the search string is not blank.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!rtxbMain.Selection.IsEmpty)
                ConfigSystem._SEARCH = rtxbMain.Selection.Text;

            fSearchContent childWindow = new fSearchContent
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.ShowDialog();

            if (ConfigSystem._CHANGE_DATA)
            {
                if (!string.IsNullOrWhiteSpace(ConfigSystem._SEARCH))
                    HighlightText(rtxbMain, ConfigSystem._SEARCH);

                ConfigSystem._CHANGE_DATA = false;
            }
        }

        /// <summary>
        /// Works like btnSearch_Click, but runs ReplaceText with the search and replace strings
        /// from config.
        /// </summary>
        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            if (!rtxbMain.Selection.IsEmpty)
                ConfigSystem._SEARCH = rtxbMain.Selection.Text;

            fReplaceContent childWindow = new fReplaceContent
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.ShowDialog();

            if (ConfigSystem._CHANGE_DATA)
            {
                ReplaceText(rtxbMain, ConfigSystem._SEARCH, ConfigSystem._REPLACE);

                ConfigSystem._CHANGE_DATA = false;
            }
        }

        /// <summary>
        /// Opens the editor settings and, if they changed, saves edits, reapplies the settings,
        /// updates the autosave timing and reloads the chapter.
        /// </summary>
        private async void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            fConfigEditor childWindow = new fConfigEditor
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.ShowDialog();

            if (ConfigSystem._CHANGE_DATA)
            {
                // Unsaved edits are saved before LoadConfig puts a blank document in place; it is
                // awaited, so that happens before the chapter is reloaded.
                await SaveChapterAsync();
                await LoadConfig();
                autoSaveDelay = TimeSpan.FromSeconds(ConfigSystem._EDITOR_TIMESAVE);
                // After a settings change the autosave check runs every 2 seconds, whatever
                // interval InitAutoSave used.
                autoSaveDispatcherTimer.Interval = TimeSpan.FromSeconds(2);
                lbStatus.Text = "Change config";

                SaveConfig();
                ConfigSystem._CHANGE_DATA = false;
                await Task.Run(() => DAO.Stories.UpdateFontSize((int)ConfigSystem._FONT_SIZE));
                // The edits were saved above, and the chapter is reloaded from the database right
                // after.
                isDirty = false;

                if (countdownTimer != null)
                {
                    countdownTimer.Stop();
                }

                await LoadChapterAsync();
            }
        }

        /// <summary>
        /// Applies a new autosave delay and check interval from config. A countdown that is already
        /// running keeps its time left; the new delay is used from the next time it starts.
        /// </summary>
        private void btnTimeAutoSave_Click(object sender, RoutedEventArgs e)
        {
            fChangeTimeSave childWindow = new fChangeTimeSave
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.ShowDialog();

            if (ConfigSystem._CHANGE_DATA)
            {
                autoSaveDelay = TimeSpan.FromSeconds(ConfigSystem._EDITOR_TIMESAVE);
                // The check interval comes from ConfigSystem.THREAD_SLEEP, not from
                // _EDITOR_TIMESAVE.
                autoSaveDispatcherTimer.Interval = TimeSpan.FromSeconds(ConfigSystem.THREAD_SLEEP);
                lbStatus.Text = "Change time auto save";

                ConfigSystem._CHANGE_DATA = false;
            }
        }

        /// <summary>
        /// Shown without blocking, so the editor stays usable while the detail window is open.
        /// </summary>
        private void btnChapterDetail_Click(object sender, RoutedEventArgs e)
        {
            fChapterDetail childWindow = new fChapterDetail
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            childWindow.Show();
        }

        /// <summary>
        /// Moves to the chapter numbered one lower in the same story. The id lookup runs on the UI
        /// thread, and errors from the lookup, the save or the load are shown in a message.
        /// </summary>
        private async Task LoadPrevChapterAsync()
        {
            try
            {
                lbStatus.Text = "Prev loading chapter...";
                // An id of 0 means there is no chapter with that number, and the current chapter
                // stays loaded and stays the one that is saved.
                int id = Chapters.getPrevNextId(ConfigSystem._CHAPTER_NUMCHAP - 1, ConfigSystem._STORY_ID);
                if (id != 0)
                {
                    // Unsaved edits are saved to the chapter being left.
                    await SaveChapterAsync();
                    ConfigSystem._CHAPTER_ID = id;
                    first_load = false;
                    is_load = 1;
                    _NEW_MD5 = _OLD_MD5 = "";

                    await LoadChapterAsync();
                }
                else
                    lbStatus.Text = "The first chapter";
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    lbStatus.Text = "Prev loading error";
                    fMessageOk.Show(this, ex.Message);
                });
            }
        }

        /// <summary>
        /// Moves to the chapter numbered one higher, using the same steps as LoadPrevChapterAsync;
        /// an id of 0 means there is no later chapter and leaves the current one loaded.
        /// </summary>
        private async Task LoadNextChapterAsync()
        {
            try
            {
                lbStatus.Text = "Next loading chapter...";
                int id = Chapters.getPrevNextId(ConfigSystem._CHAPTER_NUMCHAP + 1, ConfigSystem._STORY_ID);
                if (id != 0)
                {
                    // Unsaved edits are saved to the chapter being left.
                    await SaveChapterAsync();
                    ConfigSystem._CHAPTER_ID = id;
                    first_load = false;
                    is_load = 1;
                    _NEW_MD5 = _OLD_MD5 = "";
                    await LoadChapterAsync();
                }
                else
                    lbStatus.Text = "The final chapter";
            }
            catch (Exception ex)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    lbStatus.Text = "Next loading error";
                    fMessageOk.Show(this, ex.Message);
                });
            }
        }
    }
}
