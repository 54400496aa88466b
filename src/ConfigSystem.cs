/*
 * Keeps the application's shared state in public static fields, together with the helpers that
 * persist and transform it. SaveConfig snapshots the fields into a ConfigApplication and writes it
 * to app.cnf. LoadConfig reads that file back into the fields, creating it from the current field
 * values if it is missing. LoadConfig also splits the margin and padding strings into per-side
 * integers and hands the connection string to DataProvider. The other methods are independent text
 * utilities: word counting and number formatting, version and story-name tags, connection-string
 * lookup, and conversions between plain text, paragraph HTML, RTF and WPF FlowDocument or Section
 * XAML. Several of them build WPF RichTextBox or FlowDocument objects in memory to do the
 * conversion.
 */
using GenerativeAI.Types;
using LibGit2Sharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace StoriesApplication
{
    public class ConfigSystem
    {
        public static string _USER = "";
        /// <summary>
        /// Kept as typed in memory; only the copy written by SaveConfig passes through ProtectText.
        /// </summary>
        public static string _PASS = "";
        public static bool _LOGIN_CHECK = false;
        public static bool _CHANGE_DATA = false;
        /// <summary>
        /// Starts at 10, but LoadConfig replaces it with the stored THREAD__SLEEP; on a first run
        /// that stored value is this 10, written by SaveConfig.
        /// </summary>
        public static int THREAD_SLEEP = 10;

        public static int _IS_SCROLL = 0;
        public static int _RESIZE_FORM = 0;
        public static double _FORM_WIDTH= 0;
        public static double _FORM_HEIGHT = 0;
        public static double _EDITOR_WIDTH = 450;
        public static double _EDITOR_HEIGHT = 578;

        /// <summary>
        /// Four integers in the order left, top, right, bottom, separated by single spaces;
        /// LoadConfig parses them into _MLEFT, _MTOP, _MRIGHT and _MBOTTOM, so any other shape
        /// makes LoadConfig throw.
        /// </summary>
        public static string _EDITOR_MARGIN = "0 0 0 0";
        /// <summary>
        /// Same four-integer format as _EDITOR_MARGIN; it feeds _PLEFT through _PBOTTOM.
        /// </summary>
        public static string _EDITOR_PADDING = "10 4 10 4";
        public static int _EDITOR_TIMESAVE = 3;
        public static int _EDITTOR_POSITION = 0;

        public static int _STORY_ID = 0;
        public static string _STORY_NAME = "";
        public static int _STORY_CHAPTER = 0;
        public static string _STORY_WORD = "";

        public static int _CHAPER_INSERT_NUMCHAP = 0;
        public static string _CHAPER_INSERT_NAME = "";

        public static string _SEARCH = "";
        public static string _REPLACE = "";

        public static int _CHAPTER_ID = 0;
        public static int _CHAPTER_NUMCHAP = 0;
        public static string _CHAPTER_NAME = "";

        /// <summary>
        /// Also used as the font size of every paragraph built by ConvertPlainTextToXaml.
        /// </summary>
        public static double _FONT_SIZE = 20;
        public static string _TEXT_ALIGNMENT = "Left";

        /// <summary>
        /// Derived from _EDITOR_PADDING by LoadConfig; SaveConfig does not write these back, so
        /// changing them alone is not persisted.
        /// </summary>
        public static int _PLEFT = 0;
        public static int _PTOP = 0;
        public static int _PRIGHT = 0;
        public static int _PBOTTOM = 0;

        /// <summary>
        /// Derived from _EDITOR_MARGIN by LoadConfig, with the same persistence rule as the padding
        /// sides.
        /// </summary>
        public static int _MLEFT = 0;
        public static int _MTOP = 0;
        public static int _MRIGHT = 0;
        public static int _MBOTTOM = 0;

        public static bool _INSERT_NEWCHAP = false;

        public static string _TYPE_RAW_COMPLETE = "";
        public static string _DOWNLOAD_EXPORT = "";

        public static int _CHECK_FOR_UPDATE = 0;
        public static string _LAST_USED_DIRECTORY = "";
        /// <summary>
        /// Must keep the x.y.z shape that IncrementVersion expects.
        /// </summary>
        public static string _VERSION = "0.0.0";
        /// <summary>
        /// Bottom margin, in device-independent units, of each paragraph made by
        /// ConvertPlainTextToXaml.
        /// </summary>
        public static int _PARAGRAPH_BOTTOM = 22;

        public static bool _IS_LOGIN_CHANGE_UPDAGE = false;

        public static string _CLONE_PUSH_WEBSITE = "";

        /// <summary>
        /// Copies DataProvider's initial connection string when the type initializes; LoadConfig
        /// later sets both to the stored value, and GetServer reads the host from here.
        /// </summary>
        public static string _APP_HOST = DataProvider.CONECTION_STRING;
        public static string _WRITE_HOST = "";

        public static string _PROMPT = "";
        public static string _CURRENT_PROMPT = "";

        public static string _API_KEY = "YOUR_GEMINI_API_KEY";
        public static string _MODEL_NAME = "gemini-2.5-flash-preview-04-17";

        public static string _CHATGPT_API_KEY = "YOUR_OPENAI_API_KEY";
        public static string _CHATGPT_MODEL_NAME = "gpt-3.5-turbo-16k-0613";


        public static bool _IS_CLEAR = false;
        public static bool _IS_CURRENT_DATA = false;

        public static void SaveConfig()
        {
             var jsonOptions = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            // The file is rewritten whole on each call, so every persisted field must be listed
            // here or its value is lost on the next save.
            string jsonContent = JsonSerializer.Serialize(new ConfigApplication
            {
                USER = _USER,
                PASS = ProtectText(_PASS),
                IS_SCROLL = _IS_SCROLL,
                FONT_SIZE = _FONT_SIZE,
                EDITOR_WIDTH = _EDITOR_WIDTH,
                EDITOR_HEIGHT= _EDITOR_HEIGHT,
                RESIZE_FORM= _RESIZE_FORM,
                TEXT_ALIGNMENT = _TEXT_ALIGNMENT,
                STR_CONNECTION = _APP_HOST,
                EDITOR_MARGIN = _EDITOR_MARGIN,
                EDITOR_PADDING = _EDITOR_PADDING,
                EDITOR_TIMESAVE = _EDITOR_TIMESAVE,
                UPDATE = _CHECK_FOR_UPDATE,
                LAST_USED_DIRECTORY = _LAST_USED_DIRECTORY,
                VERSION = _VERSION,
                THREAD__SLEEP = THREAD_SLEEP,
                PARAGRAPH_BOTTOM = _PARAGRAPH_BOTTOM,
                WRITE_HOST = _WRITE_HOST,
                MODEL_NAME = _MODEL_NAME,
                API_KEY = _API_KEY,
                CHATGPT_API_KEY = _CHATGPT_API_KEY,
                CHATGPT_MODEL_NAME = _CHATGPT_MODEL_NAME
            }, jsonOptions);

            // Relative path, so app.cnf is resolved against the process's current working
            // directory, not the executable's folder.
            File.WriteAllText("app.cnf", jsonContent);

        }

        public static void LoadConfig()
        {
            // On a first run this writes the current defaults, so the read below always finds a
            // file.
            if (!File.Exists("app.cnf"))
            {
                SaveConfig();
            }
            string jsonContent = File.ReadAllText("app.cnf");
            // Properties absent from the JSON keep ConfigApplication's initializers, such as
            // FONT_SIZE 20, while absent strings without an initializer come back null.
            ConfigApplication configs = JsonSerializer.Deserialize<ConfigApplication>(jsonContent);
            _USER = configs.USER;
            _PASS = UnprotectText(configs.PASS);
            _IS_SCROLL = configs.IS_SCROLL;
            _FONT_SIZE = configs.FONT_SIZE;
            _EDITOR_WIDTH = configs.EDITOR_WIDTH;
            _EDITOR_HEIGHT = configs.EDITOR_HEIGHT;
            _RESIZE_FORM = configs.RESIZE_FORM;
            _TEXT_ALIGNMENT = configs.TEXT_ALIGNMENT;            
            _EDITOR_MARGIN = configs.EDITOR_MARGIN;
            _EDITOR_PADDING = configs.EDITOR_PADDING;
            _EDITOR_TIMESAVE = configs.EDITOR_TIMESAVE;
            _CHECK_FOR_UPDATE = configs.UPDATE;
            _LAST_USED_DIRECTORY = configs.LAST_USED_DIRECTORY;
            _VERSION = configs.VERSION;
            THREAD_SLEEP = configs.THREAD__SLEEP;
            // Zero is read as unset, so a stored bottom margin of 0 becomes 22; a zero paragraph
            // gap cannot be persisted.
            _PARAGRAPH_BOTTOM = configs.PARAGRAPH_BOTTOM == 0 ? 22 : configs.PARAGRAPH_BOTTOM;
            _WRITE_HOST = configs.WRITE_HOST;
            _MODEL_NAME = configs.MODEL_NAME;
            _API_KEY = configs.API_KEY;
            _CHATGPT_API_KEY = configs.CHATGPT_API_KEY;
            _CHATGPT_MODEL_NAME = configs.CHATGPT_MODEL_NAME;


            // For example, "10 4 10 4" gives left 10, top 4, right 10, bottom 4; fewer than four
            // parts, or a non-integer part, throws here.
            string[] marginParts = getMarginPadding(_EDITOR_MARGIN);
            _MLEFT = int.Parse(marginParts[0]);
            _MTOP = int.Parse(marginParts[1]);
            _MRIGHT = int.Parse(marginParts[2]);
            _MBOTTOM = int.Parse(marginParts[3]);

            string[] paddingParts = getMarginPadding(_EDITOR_PADDING);
            _PLEFT = int.Parse(paddingParts[0]);
            _PTOP = int.Parse(paddingParts[1]);
            _PRIGHT = int.Parse(paddingParts[2]);
            _PBOTTOM = int.Parse(paddingParts[3]);

            // The connection string is applied last, so if a parse above throws, DataProvider
            // keeps its previous connection string.
            _APP_HOST = configs.STR_CONNECTION;

            DataProvider.CONECTION_STRING = _APP_HOST;
        }

        // The password is kept in app.cnf encrypted for the current Windows user, in base64.
        public static string ProtectText(string text)
        {
            // A null password is encrypted as an empty string. The result can only be decrypted
            // under the same Windows user account, so an app.cnf copied to another account falls
            // back in UnprotectText.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? ""), null, DataProtectionScope.CurrentUser));
        }

        public static string UnprotectText(string text)
        {
            try
            {
                // A null value makes FromBase64String throw, which the catch turns into an empty
                // string; text that is not valid base64, or that fails to decrypt, is returned
                // unchanged.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch
            {
                // An app.cnf written before the password was encrypted holds it as typed.
                return text ?? "";
            }
        }

        /// <summary>
        /// Rolls each part over at 20: "1.2.3" becomes "1.2.4", and "1.19.19" becomes "2.0.0"
        /// because the revision wraps and then carries the minor past 19; major is not capped, and
        /// a non-numeric part throws FormatException.
        /// </summary>
        public static string IncrementVersion(string version)
        {
            string[] parts = version.Split('.');
            if (parts.Length != 3)
                throw new ArgumentException("Version không hợp lệ. Định dạng đúng: x.y.z");

            int major = int.Parse(parts[0]);
            int minor = int.Parse(parts[1]);
            int revision = int.Parse(parts[2]);

            revision++;
            if (revision >= 20)
            {
                revision = 0;
                minor++;
                if (minor >= 20)
                {
                    minor = 0;
                    major++;
                }
            }

            return $"{major}.{minor}.{revision}";
        }


        public static string[] getMarginPadding(string text)
        {
            // Splits on single spaces only, so adjacent spaces produce empty entries.
            return text.Split(' ');
        }

        public static string CurrentDateTime()
        {
            // Local time in a sortable 24-hour form.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string formatNumber(int value)
        {
            // The "#,##" pattern renders 0 as an empty string, leaving just " words", which the
            // check below turns into "0 words"; 1234 becomes "1,234 words", with the group
            // separator taken from the current culture.
            string result = string.Format("{0:#,##}", value)+ " words";
            if(result== " words")
            {
                return "0 words";
            }
            return result;
        }

        public static string GetServer()
        {
            // Returns the value of the first Server key, compared case-insensitively, or null if
            // there is none. Splitting on the first '=' only keeps any '=' inside the value, so
            // "server = h ; Database=x" yields "h".
            string[] parts = _APP_HOST.Split(';');

            foreach (var part in parts)
            {
                var keyValue = part.Split(new[] { '=' }, 2);

                if (keyValue.Length == 2)
                {
                    string key = keyValue[0].Trim();
                    string value = keyValue[1].Trim();

                    if (key.Equals("Server", StringComparison.OrdinalIgnoreCase))
                    {                        
                        return value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts runs of non-whitespace characters: "a  b\nc" gives 3. Null, empty or
        /// whitespace-only input gives 0.
        /// </summary>
        public static int WordsCount(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return 0;

            int wordCount = 0;
            bool inWord = false;

            foreach (var c in str.AsSpan())
            {
                if (!char.IsWhiteSpace(c) && c != '\r' && c != '\n')
                {
                    inWord = true;
                }
                else
                {
                    if (inWord)
                    {
                        wordCount++;
                        inWord = false;
                    }
                }
            }

            // Counts a final word that has no whitespace after it.
            if (inWord) wordCount++;

            return wordCount;
        }


        /// <summary>
        /// Hashes only the document's plain text, so formatting changes leave the hash unchanged.
        /// The result is 32 lowercase hex characters, or empty on null input or any failure.
        /// </summary>
        public static string Md5Hash(RichTextBox richTextBox)
        {
            if (richTextBox == null)
                return string.Empty;

            try
            {
                TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                string textContent = textRange.Text;

                using (var md5 = MD5.Create())
                {
                    byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(textContent));
    
                    StringBuilder hashString = new StringBuilder();
                    foreach (var b in hashBytes)
                    {
                        hashString.Append(b.ToString("x2"));
                    }
                    return hashString.ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public static int ParseLeadingNumber(string text)
        {
            // Reads back a formatNumber result: commas are removed before splitting, so "1,234
            // words" gives 1234. Other group separators are not removed and make int.Parse throw.
            return int.Parse(text.Replace(",", string.Empty).Split(' ')[0]);
        }

        public static int ParseChapterNumber(string text)
        {
            // Takes the second space-separated token; "Chapter 12" gives 12, but a token with
            // trailing punctuation, such as "12:", throws.
            return int.Parse(text.Split(' ')[1]);
        }

        public static int ParseWordCount(string text)
        {
            // Keeps the first token before parsing, so "1,234 words" gives 1234, the same result
            // as ParseLeadingNumber.
            return ParseLeadingNumber(text.Split(' ')[0]);
        }

        public static string ReplaceText(string input, string oldValue, string newValue)
        {
            // String.Replace throws on an empty oldValue, so that case, and a null or empty input,
            // returns the input unchanged.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(oldValue))
                return input; 

            return input.Replace(oldValue, newValue); 
        }

        public static string SaveHTML(string text)
        {
            List<string> lines = new List<string>();
            // Each '\n'-separated line becomes one cls_content paragraph: "a\nb" gives two p
            // elements. A '\r' stays at the end of its line, and the text is inserted as is.
            lines.AddRange(text.Split('\n'));

            string html = "";
            foreach (var str in lines)
            {
                html += "<p class='cls_content'>" + str + "</p>";
            }

            return html; 
        }
       
        public static string GetRichTextBoxXamlContent(RichTextBox richTextBox)
        {
            TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            using (MemoryStream ms = new MemoryStream())
            {
                // TextRange.Save in Xaml format writes the range as a Section element, which is a
                // root that LoadXamlContentToRichTextBox and ConvertXamlToPlainText accept.
                textRange.Save(ms, DataFormats.Xaml);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static string ConvertPlainTextToXaml(string plainText)
        {
            if (string.IsNullOrWhiteSpace(plainText))
                return string.Empty;


            // Blank lines are collapsed, so "a\n\n\nb" gives two paragraphs, "a" and "b". The
            // visual gap comes from the paragraph bottom margin instead; a lone '\r' is not
            // normalized.
            string normalizedText = plainText.Replace("\r\n", "\n");
            normalizedText = System.Text.RegularExpressions.Regex.Replace(normalizedText, @"\n{2,}", "\n");


            string[] paragraphs = normalizedText.Split('\n');


            FlowDocument flowDocument = new FlowDocument();
            foreach (string paragraph in paragraphs)
            {
                // Every paragraph gets the same fixed styling: Noto Serif, left-aligned,
                // WhiteSmoke text, _FONT_SIZE and a bottom margin of _PARAGRAPH_BOTTOM.
                Paragraph paraBlock = new Paragraph(new Run(paragraph))
                {
                    Margin = new Thickness(0, 0 , 0, _PARAGRAPH_BOTTOM),
                    FontFamily = new FontFamily("Noto Serif"),
                    TextAlignment = TextAlignment.Left,
                    FontSize = _FONT_SIZE,
                    FontStretch = FontStretches.Normal,
                    FontWeight = FontWeights.Normal,
                    IsHyphenationEnabled = false,
                    Foreground = Brushes.WhiteSmoke
                };
                flowDocument.Blocks.Add(paraBlock);
            }

            // Lưu FlowDocument vào MemoryStream dưới dạng XAML
            using (MemoryStream stream = new MemoryStream())
            {
                // The root written is a FlowDocument; the stream is rewound so the reader starts
                // at its first byte.
                XamlWriter.Save(flowDocument, stream);
                stream.Position = 0;
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static void LoadXamlContentToRichTextBox(RichTextBox richTextBox, string xamlContent)
        {
            if (richTextBox == null || string.IsNullOrWhiteSpace(xamlContent))
                return;

            try
            {
                using (StringReader stringReader = new StringReader(xamlContent))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        object loadedContent = XamlReader.Load(xmlReader);

                        FlowDocument flowDocument = new FlowDocument();

                        // A FlowDocument replaces the box's document; a Section or any other Block
                        // is wrapped in a new document. Section is itself a Block, so both of
                        // those cases behave the same.
                        switch (loadedContent)
                        {
                            case FlowDocument doc:
                                flowDocument = doc;
                                break;


                            case Section section:
                                flowDocument.Blocks.Add(section);
                                break;

                            case Block block:
                                flowDocument.Blocks.Add(block);
                                break;

                            default:
                                // Roots that are not blocks, such as a bare Run, and parse errors
                                // below, are handed to TextRange.Load instead.
                                FallbackLoadAsFragment(richTextBox, xamlContent);
                                return;
                        }


                        richTextBox.Document = flowDocument;
                    }
                }
            }
            catch
            {
                FallbackLoadAsFragment(richTextBox, xamlContent);
            }
        }

        private static void FallbackLoadAsFragment(RichTextBox richTextBox, string xamlContent)
        {
            try
            {
                // Replaces the whole current content of the existing document with the loaded
                // XAML; if loading fails, nothing is reported.
                TextRange tr = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xamlContent));
                tr.Load(ms, DataFormats.Xaml);
            }
            catch
            {
                // Nếu vẫn lỗi → không gán gì
            }
        }

        public static string ConvertRtfToPlainText(string rtfString)
        {
            string plainText = string.Empty;

            // WPF controls can only be created on an STA thread, so the conversion runs on a
            // dedicated STA thread. Join blocks the caller until that thread has written plainText
            // through the closure.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                RichTextBox richTextBox = new RichTextBox();

                TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

                // The RTF string is encoded as UTF-8 bytes for TextRange.Load.
                using (MemoryStream rtfStream = new MemoryStream(Encoding.UTF8.GetBytes(rtfString)))
                {
                    textRange.Load(rtfStream, DataFormats.Rtf);
                }

                plainText = textRange.Text;
            });

            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();

            return plainText;
        }

 
        public static int ConvertStringToInt(string input, int defaultValue = 0)
        {
            // "12" gives 12; null, "12a" or a value outside the int range gives defaultValue.
            return int.TryParse(input, out int result) ? result : defaultValue;
        }


        public static string ConvertPlainTextToRtf(string plainText)
        {
            // The input goes through ConvertXamlToPlainText first, so it must be FlowDocument or
            // Section XAML; anything else throws there before any RTF is built.
            plainText = ConvertXamlToPlainText(plainText);
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;


            // This creates a WPF control on the calling thread, so the caller must be on an STA
            // thread, unlike ConvertRtfToPlainText, which makes its own.
            RichTextBox richTextBox = new RichTextBox
            {
                FontFamily = new FontFamily("Noto Serif"),                
                FontSize = 16,
                Foreground = Brushes.Black,
                Background = Brushes.White
            };

            // The paragraph's 21-point size overrides the box's 16 for all text in it.
            Paragraph paragraph = new Paragraph
            {
                Margin = new Thickness(0),
                FontFamily = new FontFamily("Noto Serif"),
                FontSize = 21,
                Foreground = Brushes.Black
            };

            string[] lines = plainText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);


            for (int i = 0; i < lines.Length; i++)
            {
                paragraph.Inlines.Add(new Run(lines[i]));

                // All lines share one paragraph, with two LineBreaks between neighbours, so "a\nb"
                // renders as a, a blank line, then b; no breaks follow the last line.
                if (i < lines.Length - 1)
                {
                    paragraph.Inlines.Add(new LineBreak()); 
                    paragraph.Inlines.Add(new LineBreak()); 
                }
            }


            richTextBox.Document.Blocks.Clear();
            richTextBox.Document.Blocks.Add(paragraph);

            TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            using (MemoryStream rtfStream = new MemoryStream())
            {
                textRange.Save(rtfStream, DataFormats.Rtf);
                // Rewinds after Save so the reader starts at the beginning of the RTF.
                rtfStream.Position = 0; 

                using (StreamReader reader = new StreamReader(rtfStream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static bool IsValidJson(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            input = input.Trim();
            // A cheap shape check runs before parsing, so scalars such as 5 or "x" return false
            // even though they are valid JSON. Only reader errors from the parse are turned into
            // false.
            if ((input.StartsWith("{") && input.EndsWith("}")) || // object
                (input.StartsWith("[") && input.EndsWith("]")))   // array
            {
                try
                {
                    var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(input);
                    return true;
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    return false;
                }
            }

            return false;
        }

        public static bool IsValidFlowDocumentOrSection(string xamlContent)
        {
            if (string.IsNullOrWhiteSpace(xamlContent))
                return false;
            try
            {
                using (StringReader stringReader = new StringReader(xamlContent))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        object loadedContent = XamlReader.Load(xmlReader);

                        // A bare Paragraph root returns false here, although
                        // LoadXamlContentToRichTextBox would accept it.
                        return loadedContent is FlowDocument || loadedContent is Section;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static string ConvertXamlToPlainText(string xamlContent)
        {

            // Null input throws here. XAML parse errors are not caught below and reach the caller,
            // unlike in XamlFragmentToPlainText.
            xamlContent = xamlContent.Trim();

            StringBuilder plainText = new StringBuilder();



            using (StringReader stringReader = new StringReader(xamlContent))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    object loadedContent = XamlReader.Load(xmlReader);
                    FlowDocument flowDocument = null;


                    if (loadedContent is FlowDocument doc)
                    {
                        flowDocument = doc;
                    }

                    else if (loadedContent is Section section)
                    {
                   
                        flowDocument = new FlowDocument();
                        flowDocument.Blocks.Add(section);
                    }

                    else
                    {
                        throw new ArgumentException("Định dạng XAML không được hỗ trợ. Chỉ hỗ trợ Section hoặc FlowDocument.");
                    }


                    ExtractTextFromBlocks(flowDocument.Blocks, plainText);
                }
            }

            // Removes the line ending added after the last paragraph.
            return plainText.ToString().TrimEnd(); 
        }


        /// <summary>
        /// Recurses through Sections and reads only Paragraphs, so lists, tables and other block
        /// types contribute no text. AppendLine adds Environment.NewLine.
        /// </summary>
        private static void ExtractTextFromBlocks(BlockCollection blocks, StringBuilder plainText)
        {
            foreach (Block block in blocks)
            {
                if (block is Paragraph paragraph)
                {
                    // One line a paragraph; a line break inside it starts a new line.
                    foreach (Inline inline in paragraph.Inlines)
                    {
                        // A paragraph holding a, LineBreak, LineBreak, b becomes a, a blank line,
                        // then b, which reproduces the layout that ConvertPlainTextToRtf builds.
                        if (inline is LineBreak) plainText.AppendLine();
                        else plainText.Append(new TextRange(inline.ContentStart, inline.ContentEnd).Text);
                    }
                    // A paragraph with no inlines adds nothing, so empty paragraphs disappear from
                    // the output.
                    if (paragraph.Inlines.Count > 0) plainText.AppendLine();
                }

                else if (block is Section section)
                {

                    ExtractTextFromBlocks(section.Blocks, plainText);
                }
            }
        }


        public static int getVersionName(string input)
        {
            // Regex để lấy số trong dấu []
            Match match = Regex.Match(input, @"\[v?(\d+)\]", RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // "Story [v3]" gives 3 and "Story [12]" gives 12; a bracketed number too large for
                // an int gives 0.
                return ConvertStringToInt(match.Groups[1].Value, 0);
            }
            // A name with no bracketed number counts as 1.
            return 1;
        }

        public static string getNewStoryName(string input)
        {
            // Removes every bracketed number tag together with the whitespace before it: "Story
            // [v3]" becomes "Story".
            return Regex.Replace(input, @"\s*\[v?\d+\]", "", RegexOptions.IgnoreCase).Trim();
        }

        public static bool IsRtf(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return false;

            // Only the prefix is checked, after leading whitespace and case-sensitively, so
            // "{\RTF" returns false and the body is never validated.
            if (!content.TrimStart().StartsWith(@"{\rtf"))
                return false;



            return true;

        }

        public static string XamlFragmentToPlainText(string xamlFragment)
        {
            if (string.IsNullOrWhiteSpace(xamlFragment))
                return string.Empty;

            try
            {
                using (StringReader stringReader = new StringReader(xamlFragment))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        object loadedContent = XamlReader.Load(xmlReader);

                        // Accepts a Section, any other Block or a FlowDocument as the root; any
                        // other root, or any exception, gives an empty string.
                        FlowDocument doc = new FlowDocument();

                        if (loadedContent is Section section)
                        {
                            doc.Blocks.Add(section);
                        }
                        else if (loadedContent is Paragraph para)
                        {
                            doc.Blocks.Add(para);
                        }
                        else if (loadedContent is Block block)
                        {
                            doc.Blocks.Add(block);
                        }
                        else if (loadedContent is FlowDocument fd)
                        {
                            doc = fd;
                        }
                        else
                        {
                            return string.Empty;
                        }

                        TextRange textRange = new TextRange(doc.ContentStart, doc.ContentEnd);

                        // TextRange.Text separates paragraphs with line endings; only the trailing
                        // CR and LF characters are removed.
                        return textRange.Text.TrimEnd('\r', '\n');
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }


        public static string getTextFromPreview(string input)
        {
            // Reverses SaveHTML, apart from a trailing newline: the two cls_content paragraphs for
            // "a\nb" give back "a\nb\n".
            input = input.Replace(@"<p class='cls_content'>", "");
            input = input.Replace("</p>", "\n");

            return input;
        }

        public static string FormatChapterTitle(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            // Regex match mọi dạng "Chương", có thể chữ hoa, thường
            Regex regex = new Regex(@"^Chương\s*\d+\s*[:\-]\s*", RegexOptions.IgnoreCase);

            // Thay thế phần đầu câu bằng chuỗi rỗng
            return regex.Replace(input.Trim(), "");
        }


        public static string GetCurrentExeCreationDateFormatted()
        {
            string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Uses the file-system creation time of the executing assembly in local time, with a
            // 12-hour clock and the AM/PM designator of the current culture.
            return System.IO.File.GetCreationTime(exePath)
                .ToString("dd/MM/yyyy hh:mm tt", System.Globalization.CultureInfo.CurrentCulture);
        }




    }
}
