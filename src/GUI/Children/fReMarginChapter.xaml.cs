/*
 * Lets the user adjust the font size and paragraph bottom spacing held in ConfigSystem, then
 * rewrites every chapter of the current story with them. Up and Down in either box change the
 * shared value at once, and Enter in the font box moves to the spacing box. Enter in the spacing
 * box saves the configuration and runs the rewrite on a worker thread while a progress bar tracks
 * it. Afterwards the window sets _CHANGE_DATA and closes.
 */
using StoriesApplication.DAO;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fReMarginChapter.xaml
    /// </summary>
    public partial class fReMarginChapter : Window
    {
        public fReMarginChapter()
        {
            InitializeComponent();
            txbFontsize.Text = ConfigSystem._FONT_SIZE.ToString();
            txbNumchap.Text = ConfigSystem._PARAGRAPH_BOTTOM.ToString();
            txbFontsize.CaretIndex = txbFontsize.Text.Length;
        }

        /// <summary>
        /// The modifier test masks only Control, so Ctrl+Shift+W closes the window as well.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.W)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Up raises the spacing by 1, and Down lowers it only while it is above 0, so it stops at
        /// 0. When Down is ignored, the key is left unhandled for the text box.
        /// </summary>
        private async void txbNumchap_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // The change goes straight into the shared setting, but nothing is saved until
                // Enter.
                ConfigSystem._PARAGRAPH_BOTTOM++;
                txbNumchap.Text = ConfigSystem._PARAGRAPH_BOTTOM.ToString();
                txbNumchap.CaretIndex = txbNumchap.Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (ConfigSystem._PARAGRAPH_BOTTOM > 0)
                {
                    ConfigSystem._PARAGRAPH_BOTTOM--;
                    txbNumchap.Text = ConfigSystem._PARAGRAPH_BOTTOM.ToString();
                    txbNumchap.CaretIndex = txbNumchap.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Enter)
            {
                // Spacing text that does not parse becomes 0, and that value is saved and applied to
                // every chapter with the typed font size, which keeps the old size when it does not
                // parse.
                ConfigSystem._PARAGRAPH_BOTTOM = ConfigSystem.ConvertStringToInt(txbNumchap.Text, 0);
                ConfigSystem._FONT_SIZE = ConfigSystem.ConvertStringToInt(txbFontsize.Text, (int)ConfigSystem._FONT_SIZE);
                ConfigSystem.SaveConfig();
                txbNumchap.IsEnabled = false;

                // Runs off the UI thread; every control access below goes through the Dispatcher.
                // A failed database call ends the pass with a message; the chapters done before
                // it stay updated, so the caller still reloads.
                try
                {
                    await Task.Run(async () =>
                    {
                        // Each listed row supplies only an id, and the full content is fetched per
                        // chapter, so a story with 40 chapters makes 40 detail reads and 40 margin
                        // updates.
                        DataTable dataUpdate = Chapters.getListReplace(ConfigSystem._STORY_ID);
                        int updateCount = 1;
                        int updateTotal = dataUpdate.Rows.Count;
                        await this.Dispatcher.InvokeAsync(() => progressBar1.Maximum = updateTotal);

                        foreach (DataRow row in dataUpdate.Rows)
                        {
                            int id = Convert.ToInt32(row["id"]);
                            DataRow chapter = Chapters.getDetailForReplace(id);

                            // replace
                            string content = await this.Dispatcher.InvokeAsync(() => ConfigSystem.XamlFragmentToPlainText(chapter["content"].ToString()));
                            content = ConfigSystem.ConvertPlainTextToXaml(content);
                            Chapters.UpdateMargin(content, id);

                            await this.Dispatcher.InvokeAsync(() =>
                            {
                                // updateCount is read inside the awaited call before it is
                                // incremented, so the bar shows 1 after the first chapter and
                                // reaches Maximum on the last.
                                progressBar1.Value = updateCount;
                            });
                            updateCount++;
                            await Task.Delay(ConfigSystem.THREAD_SLEEP);
                        }

                        ConfigSystem._CHANGE_DATA = true;
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            this.Close();
                            e.Handled = true;
                        });
                    });
                }
                catch (Exception ex)
                {
                    ConfigSystem._CHANGE_DATA = true;
                    Message.fMessageOk.Show(this, ex.Message);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Up and Down step the shared font size by 1, and Down acts only while it is above 0.
        /// Enter does not save here; it moves focus to the spacing box, where Enter runs the
        /// update.
        /// </summary>
        private void txbFontsize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                ConfigSystem._FONT_SIZE++;
                txbFontsize.Text = ConfigSystem._FONT_SIZE.ToString();
                txbFontsize.CaretIndex = txbFontsize.Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (ConfigSystem._FONT_SIZE > 0d)
                {
                    ConfigSystem._FONT_SIZE--;
                    txbFontsize.Text = ConfigSystem._FONT_SIZE.ToString();
                    txbFontsize.CaretIndex = txbFontsize.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Enter)
            {
                txbNumchap.Focus();
                txbNumchap.CaretIndex = txbNumchap.Text.Length;
            }
        }
    }
}
