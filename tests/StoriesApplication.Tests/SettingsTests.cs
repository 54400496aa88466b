/*
 * Checks that app.cnf, read by LoadConfig and written by SaveConfig, keeps the settings the two
 * settings dialogs change, and how a missing file or a zero value is read. The constructor writes
 * a known file first, so each test starts from the local connection and the padding "10 4 10 4".
 */
using StoriesApplication.DAO;
using System.IO;
using System.Text.Json;
using Xunit;

namespace StoriesApplication.Tests
{
    /// <summary>The settings in app.cnf (ConfigSystem), as fConfigHomePage and fConfigEditor change them.</summary>
    public class SettingsTests
    {
        public SettingsTests() => LocalDatabase.Use();

        [Fact]
        public void LoadConfig_WithoutAFile_WritesOneWithTheSettingsInUse()
        {
            // With no file present, LoadConfig writes a new one. The connection and padding loaded
            // by the constructor come through, and the other values match ConfigApplication's
            // defaults.
            File.Delete("app.cnf");

            ConfigSystem.LoadConfig();

            ConfigApplication written = JsonSerializer.Deserialize<ConfigApplication>(File.ReadAllText("app.cnf"));
            ConfigApplication defaults = new ConfigApplication();
            Assert.Equal(LocalDatabase.AppHost, written.STR_CONNECTION);
            Assert.Equal(defaults.FONT_SIZE, written.FONT_SIZE);
            Assert.Equal(defaults.PARAGRAPH_BOTTOM, written.PARAGRAPH_BOTTOM);
            Assert.Equal(defaults.MODEL_NAME, written.MODEL_NAME);
            Assert.Equal(defaults.API_KEY, written.API_KEY);
            Assert.Equal("10 4 10 4", written.EDITOR_PADDING);
            // LoadConfig also gives the connection string to DataProvider, which every DAO call
            // uses.
            Assert.Equal(LocalDatabase.AppHost, DataProvider.CONECTION_STRING);
            // The padding string "10 4 10 4" is split into left, top, right and bottom.
            Assert.Equal(new[] { 10, 4, 10, 4 }, new[] { ConfigSystem._PLEFT, ConfigSystem._PTOP, ConfigSystem._PRIGHT, ConfigSystem._PBOTTOM });
        }

        [Fact]
        public void SaveThenLoad_KeepsWhatTheSettingsDialogsSet()
        {
            ConfigSystem._USER = "writer";
            ConfigSystem._PASS = "hidden password";
            ConfigSystem._FONT_SIZE = 26;
            ConfigSystem.THREAD_SLEEP = 5;
            ConfigSystem._PARAGRAPH_BOTTOM = 30;
            ConfigSystem._APP_HOST = "Server=127.0.0.1;Database=other";
            ConfigSystem._MODEL_NAME = "model";
            ConfigSystem._API_KEY = "gemini key";
            ConfigSystem._EDITOR_MARGIN = "1 2 3 4";
            ConfigSystem._EDITOR_PADDING = "5 6 7 8";
            ConfigSystem._EDITOR_TIMESAVE = 9;
            ConfigSystem._RESIZE_FORM = 1;
            // A push or clone to the website just before, as F12 then Ctrl+S or F11 may follow one.
            WriteStories.GetAll();

            // SaveConfig runs right after a read from the website, and the file must still hold
            // _APP_HOST as STR_CONNECTION.
            ConfigSystem.SaveConfig();
            Assert.Equal("Server=127.0.0.1;Database=other", JsonSerializer.Deserialize<ConfigApplication>(File.ReadAllText("app.cnf")).STR_CONNECTION);
            // The password is written in some form other than its plain text, yet LoadConfig still
            // returns it.
            Assert.DoesNotContain("hidden password", File.ReadAllText("app.cnf"));
            // The fields are blanked so that each assert below proves its value came from the
            // file. _WRITE_HOST was never set here, so it comes back as the write host the
            // constructor wrote.
            ConfigSystem._USER = ConfigSystem._PASS = ConfigSystem._WRITE_HOST = ConfigSystem._MODEL_NAME = ConfigSystem._API_KEY = "";
            ConfigSystem._FONT_SIZE = ConfigSystem.THREAD_SLEEP = ConfigSystem._PARAGRAPH_BOTTOM = ConfigSystem._EDITOR_TIMESAVE = ConfigSystem._RESIZE_FORM = 0;
            ConfigSystem.LoadConfig();

            Assert.Equal("writer", ConfigSystem._USER);
            Assert.Equal("hidden password", ConfigSystem._PASS);
            Assert.Equal(26, ConfigSystem._FONT_SIZE);
            Assert.Equal(5, ConfigSystem.THREAD_SLEEP);
            Assert.Equal(30, ConfigSystem._PARAGRAPH_BOTTOM);
            Assert.Equal("Server=127.0.0.1;Database=other", ConfigSystem._APP_HOST);
            Assert.Equal(LocalDatabase.WriteHost, ConfigSystem._WRITE_HOST);
            Assert.Equal("model", ConfigSystem._MODEL_NAME);
            Assert.Equal("gemini key", ConfigSystem._API_KEY);
            Assert.Equal(9, ConfigSystem._EDITOR_TIMESAVE);
            Assert.Equal(1, ConfigSystem._RESIZE_FORM);
            // The margin and padding strings each come back split into four numbers.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { ConfigSystem._MLEFT, ConfigSystem._MTOP, ConfigSystem._MRIGHT, ConfigSystem._MBOTTOM,
                ConfigSystem._PLEFT, ConfigSystem._PTOP, ConfigSystem._PRIGHT, ConfigSystem._PBOTTOM });
        }

        [Fact]
        public void ParagraphBottomOfZero_IsReadAs22()
        {
            // A file with PARAGRAPH_BOTTOM set to 0 is written, so the test can show how
            // LoadConfig reads a zero.
            File.WriteAllText("app.cnf", JsonSerializer.Serialize(new ConfigApplication
            {
                STR_CONNECTION = LocalDatabase.AppHost,
                PARAGRAPH_BOTTOM = 0,
                EDITOR_MARGIN = "0 0 0 0",
                EDITOR_PADDING = "0 0 0 0"
            }));

            ConfigSystem.LoadConfig();

            // A zero paragraph spacing is read as 22, so a zero cannot survive a pass through the
            // file.
            Assert.Equal(22, ConfigSystem._PARAGRAPH_BOTTOM);
        }

        [Fact]
        public void GetServer_ReadsTheServerOfTheAppConnection()
        {
            // GetServer finds the server key whatever its case, its place in the string or the
            // spaces around key and value, and an "=" inside another value such as Pwd does not
            // confuse it.
            ConfigSystem._APP_HOST = "Database=x; server = 127.0.0.1 ;Pwd=a=b";
            Assert.Equal("127.0.0.1", ConfigSystem.GetServer());

            ConfigSystem._APP_HOST = "Database=x;Pwd=a";
            // With no server key, GetServer gives null.
            Assert.Null(ConfigSystem.GetServer());
        }
    }
}
