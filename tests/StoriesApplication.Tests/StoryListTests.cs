/*
 * Tests the story list's jobs, the login window it opens first, and the ConfigSystem helpers that
 * turn numbers and names into the shown text and back. Database tests run each step as MainWindow
 * and its dialogs would, against the local MariaDB, with unique names so that rows from earlier
 * runs cannot collide. Pure tests call ConfigSystem directly. AssertAgeWording is shared with the
 * chapter tests, because both row types word their age the same way.
 */
using Newtonsoft.Json;
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using StoriesApplication.GUI;
using StoriesApplication.GUI.Children;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace StoriesApplication.Tests
{
    /// <summary>The jobs of the story list (MainWindow), its dialogs and the login window it opens first.</summary>
    public class StoryListTests
    {
        public StoryListTests() => LocalDatabase.Use();

        /// <summary>
        /// Looks the story up in the full list, so the values are read as the list shows them.
        /// </summary>
        private static DTO_Stories Row(int id) => Stories.getAll().Single(s => s.Id == id);

        [Fact]
        public void Login_NewAccountLogsIn_WrongPasswordAndTakenNameRefused()
        {
            string user = LocalDatabase.NewName("user");

            // CreateAccount refuses a name that is taken, CheckAccount refuses a wrong password,
            // and the stored value must not contain the plain password.
            Assert.True(Accounts.CreateAccount(user, "secret"));
            Assert.True(Accounts.CheckAccount(user, "secret"));
            Assert.False(Accounts.CheckAccount(user, "wrong"));
            Assert.False(Accounts.CreateAccount(user, "other"));
            Assert.DoesNotContain("secret", StoredPassword(user));
        }

        /// <summary>
        /// Reads the password column straight from the account table, going around Accounts.
        /// </summary>
        private static string StoredPassword(string user) =>
            DataProvider.ExecuteQuery("SELECT password FROM account WHERE username = @username", new object[] { user }).Rows[0][0].ToString();

        [Fact]
        public void Login_AnAccountStoredBeforeHashingLogsInAndIsHashed()
        {
            string user = LocalDatabase.NewName("olduser");
            // Writes a row with a plain-text password directly, going around CreateAccount.
            DataProvider.ExecuteNonQuery("INSERT INTO account (username, password) VALUES ( @username , @password )", new object[] { user, "plain" });

            // A wrong password is refused even against plain text. The right one logs in and
            // rewrites the row as a "pbkdf2:" value, and the second login is checked against that
            // value.
            Assert.False(Accounts.CheckAccount(user, "wrong"));
            Assert.True(Accounts.CheckAccount(user, "plain"));
            Assert.StartsWith("pbkdf2:", StoredPassword(user));
            Assert.True(Accounts.CheckAccount(user, "plain"));
        }

        [Fact]
        public void NewIds_AreZeroOnEmptyTables()
        {
            // This empties both tables for every test that runs later, which is why each test
            // makes its own story rather than reading rows it did not add. On empty tables,
            // getNewId gives 0 instead of failing.
            DataProvider.ExecuteNonQuery("DELETE FROM chapters");
            DataProvider.ExecuteNonQuery("DELETE FROM stories");

            Assert.Equal(0, Stories.getNewId());
            Assert.Equal(0, Chapters.getNewId());
        }

        [Fact]
        public void FailingQueries_CloseTheirConnection()
        {
            // Threads_connected is the server's count of open connections. The connection strings
            // set Pooling=false, so a connection that is not closed stays in the count.
            string connected() => DataProvider.ExecuteQuery("SHOW STATUS LIKE 'Threads_connected'").Rows[0]["Value"].ToString();
            string before = connected();

            // Each of the three query kinds is made to fail, and afterwards the count must settle
            // back to its earlier value.
            Assert.ThrowsAny<Exception>(() => DataProvider.ExecuteQuery("SELECT * FROM no_such_table"));
            Assert.ThrowsAny<Exception>(() => DataProvider.ExecuteNonQuery("DELETE FROM no_such_table"));
            Assert.ThrowsAny<Exception>(() => DataProvider.ExecuteScalar("SELECT * FROM no_such_table"));

            // The server drops a closed connection from its count a moment later.
            string after = connected();
            // Waits up to 20 × 100 ms, two seconds in all, for the count to come back.
            for (int i = 0; i < 20 && after != before; i++)
            {
                System.Threading.Thread.Sleep(100);
                after = connected();
            }
            Assert.Equal(before, after);
        }

        [Fact]
        public void ListLoad_ShowsChapterCountWordsAndAge()
        {
            string name = LocalDatabase.NewName("Listed");
            // Clone sets the name, the chapter count and the word count at once, so 12 and 1234
            // show as "12 chapter" and "1,234 words".
            Stories.Clone(name, 12, 1234);
            int id = Stories.getNewId();

            List<DTO_Stories> list = Stories.getAll();

            DTO_Stories row = list.Single(s => s.Id == id);
            Assert.Equal(name, row.Name);
            Assert.Equal("12 chapter", row.Chapter);
            Assert.Equal("1,234 words", row.WordCount);
            // The story was just made, so its age is worded in seconds.
            Assert.EndsWith(" second ago", row.Update);
        }

        [Fact]
        public void AddStory_AppearsWithNoChaptersAndNoWords()
        {
            string name = LocalDatabase.NewName("Added");

            Stories.Insert(name);

            DTO_Stories row = Stories.getAll().Single(s => s.Name == name);
            Assert.Equal("0 chapter", row.Chapter);
            Assert.Equal("0 words", row.WordCount);
        }

        [Fact]
        public void Rename_ChangesTheName()
        {
            int id = LocalDatabase.NewStory();
            string name = LocalDatabase.NewName("Renamed");

            Stories.Rename(name, id);

            Assert.Equal(name, Row(id).Name);
        }

        [Fact]
        public void ChangeNumberOfChapters_IsReadBackFromTheRow()
        {
            int id = LocalDatabase.NewStory();
            ConfigSystem._STORY_ID = id;
            // ParseLeadingNumber turns the shown "0 chapter" back into 0.
            ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(Row(id).Chapter);
            Assert.Equal(0, ConfigSystem._STORY_CHAPTER);

            Stories.UpdateNumchap(7, ConfigSystem._STORY_ID);

            Assert.Equal(7, ConfigSystem.ParseLeadingNumber(Row(id).Chapter));
        }

        [Fact]
        public void MakeCopy_IsNamedWithTheNextVersionAndHoldsTheSameChapters()
        {
            string baseName = LocalDatabase.NewName("Copied");
            Stories.Clone(baseName, 2, 30);
            int sourceId = Stories.getNewId();
            Chapters.Clone("One", 1, "content one", "preview one", 10, sourceId);
            Chapters.Clone("Two", 2, "content two", "preview two", 20, sourceId);
            DTO_Stories selected = Row(sourceId);
            ConfigSystem._STORY_ID = selected.Id;
            ConfigSystem._STORY_NAME = selected.Name;
            ConfigSystem._STORY_CHAPTER = ConfigSystem.ParseLeadingNumber(selected.Chapter);
            ConfigSystem._STORY_WORD = selected.WordCount;

            // getVersionName reads the number in the name's brackets, or 1 when there are none.
            // countStory counts the stories with the bare name from getNewStoryName. The copy
            // takes one more than the larger of the two: here version 1 and a count of 1 give "
            // [v2]".
            int version = ConfigSystem.getVersionName(ConfigSystem._STORY_NAME);
            int countStory = Stories.countStory(ConfigSystem.getNewStoryName(ConfigSystem._STORY_NAME));
            string newName = version <= countStory
                ? $"{ConfigSystem.getNewStoryName(ConfigSystem._STORY_NAME)} [v{countStory + 1}]"
                : $"{ConfigSystem.getNewStoryName(ConfigSystem._STORY_NAME)} [v{version + 1}]";
            // ParseWordCount turns "30 words" back into 30 for the copy's total.
            Stories.Clone(newName, ConfigSystem._STORY_CHAPTER, ConfigSystem.ParseWordCount(ConfigSystem._STORY_WORD));
            int story_id = Stories.getNewId();
            // Chapters are copied field by field onto the new id, and the last assert compares all
            // five fields, in order, between the source and the copy.
            foreach (DataRow dr in Chapters.getAll(ConfigSystem._STORY_ID).Rows)
            {
                Chapters.Clone(dr["name"].ToString(), int.Parse(dr["numchap"].ToString()), dr["content"].ToString(),
                    dr["preview"].ToString(), int.Parse(dr["wordcount"].ToString()), story_id);
            }

            DTO_Stories copy = Row(story_id);
            Assert.Equal(baseName + " [v2]", copy.Name);
            Assert.Equal("2 chapter", copy.Chapter);
            Assert.Equal("30 words", copy.WordCount);
            string Chapter(DataRow r) => $"{r["numchap"]}|{r["name"]}|{r["content"]}|{r["preview"]}|{r["wordcount"]}";
            Assert.Equal(
                Chapters.getAll(sourceId).Rows.Cast<DataRow>().Select(Chapter),
                Chapters.getAll(story_id).Rows.Cast<DataRow>().Select(Chapter));
        }

        [Fact]
        public void DeleteStory_RemovesItsChaptersAndTheirHistory()
        {
            int id = LocalDatabase.NewStory();
            LocalDatabase.AddChapters(id, "One");
            int chapter_id = Chapters.getNewId();
            ChapterDetails.insert(1, "saved text", chapter_id, id);

            ChapterDetails.deleteStory(id);
            // History rows, chapters and the story row are removed by three separate calls, and
            // each assert below checks one of them.
            Chapters.deleteStory(id);
            Stories.Delete(id);

            Assert.DoesNotContain(Stories.getAll(), s => s.Id == id);
            Assert.Equal(0, Chapters.getAll(id).Rows.Count);
            Assert.Empty(ChapterDetails.getAllByChapterId(chapter_id));
        }

        [Fact]
        public void Export_WritesJsonThatTheImportReadsBack()
        {
            int id = LocalDatabase.NewStory();
            // The chapters are inserted out of order, 2 before 1, so the export's own order is
            // what puts First first when the list is read back.
            Chapters.InsertChapterList(2, "Second", "<Section>two</Section>", "", 1, id);
            Chapters.InsertChapterList(1, "First", "<Section>one</Section>", "", 1, id);

            List<IChapter> result = new List<IChapter>();
            foreach (DataRow dr in Chapters.getDownloadExport(id).Rows)
            {
                // IChapter is written with lower-case numchap, name and content. ImportChapter
                // reads them back as Numchap, Name and Content, because Json.NET matches property
                // names without regard to case when it reads.
                result.Add(new IChapter
                {
                    numchap = int.Parse(dr["numchap"].ToString()),
                    name = dr["name"].ToString(),
                    content = dr["content"].ToString()
                });
            }
            string json = JsonConvert.SerializeObject(result, Formatting.Indented);

            Assert.True(ConfigSystem.IsValidJson(json));
            List<ImportChapter> read = JsonConvert.DeserializeObject<List<ImportChapter>>(json);
            Assert.Equal(new[] { "1|First|<Section>one</Section>", "2|Second|<Section>two</Section>" },
                read.Select(c => $"{c.Numchap}|{c.Name}|{c.Content}"));
        }

        [Fact]
        public void ImportPlainText_InsertsNewNumbersUpdatesExistingOnesAndSetsTheTotals()
        {
            int id = LocalDatabase.NewStory();
            LocalDatabase.AddChapters(id, "Old first");
            Stories.UpdateNumchap(1, id);
            ConfigSystem._STORY_ID = id;
            ConfigSystem._STORY_CHAPTER = 1;
            // Chapter 1 already exists and chapter 2 does not, so the loop takes both paths: an
            // update for 1 and an insert for 2. The contents count 3 words ("one two\nthree") and
            // 2 words.
            string json = "[{\"Numchap\":1,\"Name\":\"First\",\"Content\":\"one two\\nthree\"},{\"Numchap\":2,\"Name\":\"Second\",\"Content\":\"four five\"}]";

            List<ImportChapter> listChaps = JsonConvert.DeserializeObject<List<ImportChapter>>(json);
            int current_chapters = 0, total_chapter = listChaps.Count;
            // IsRtf is false for plain text, and the loop stores the content as it is given.
            Assert.False(ConfigSystem.IsRtf(listChaps[0].Content));
            foreach (ImportChapter chap in listChaps)
            {
                int wk = ConfigSystem.WordsCount(chap.Content);
                string preview = ConfigSystem.SaveHTML(chap.Content);
                // A 0 means no chapter has this number, and any other value is the id to update.
                int check = Chapters.CheckChapterExist(chap.Numchap, ConfigSystem._STORY_ID);
                if (check == 0) Chapters.InsertChapterList(chap.Numchap, chap.Name, chap.Content, preview, wk, ConfigSystem._STORY_ID);
                else Chapters.UpdateChapterList(chap.Numchap, chap.Name, chap.Content, preview, wk, check);
                current_chapters++;
            }
            // The count changes only when the file holds more chapters than the story (2 > 1
            // here), and it is then set to the number of chapters read, not to the highest number.
            if (total_chapter > ConfigSystem._STORY_CHAPTER)
            {
                ConfigSystem._STORY_CHAPTER = current_chapters;
                Stories.UpdateNumchap(current_chapters, ConfigSystem._STORY_ID);
            }
            // The total is taken again after the loop: 3 + 2 gives "5 words".
            int total_wk = Chapters.getTotalWK();
            ConfigSystem._STORY_WORD = ConfigSystem.formatNumber(total_wk);
            Stories.UpdateWordCount(total_wk, ConfigSystem._STORY_ID);

            Assert.Equal(new[] { "1|First|3", "2|Second|2" },
                Chapters.getAll(id).Rows.Cast<DataRow>().Select(r => $"{r["numchap"]}|{r["name"]}|{r["wordcount"]}"));
            Assert.Equal("2 chapter", Row(id).Chapter);
            Assert.Equal("5 words", Row(id).WordCount);
            Assert.Equal("5 words", ConfigSystem._STORY_WORD);
        }

        [Fact]
        public void UpdateNotice_InsertedWhenNoneThenUpdatedWithTheNextVersion()
        {
            // With c_update empty, CheckForUpdateAvailable gives a DTO whose Id is 0, meaning no
            // notice.
            DataProvider.ExecuteNonQuery("DELETE FROM c_update");
            Assert.Equal(0, CheckForUpdate.CheckForUpdateAvailable().Id);

            CheckForUpdate.Insert("1.2.19", "first notice");
            DTO_CheckForUpdate dto = CheckForUpdate.CheckForUpdateAvailable();
            Assert.NotEqual(0, dto.Id);
            Assert.Equal("first notice", dto.Message);
            // IncrementVersion carries at 20, so 1.2.19 becomes 1.3.0.
            string proposed = ConfigSystem.IncrementVersion(dto.Version);
            // Update keeps the row's id and changes its version and message.
            CheckForUpdate.Update(dto.Id, proposed, "second notice");

            DTO_CheckForUpdate updated = CheckForUpdate.CheckForUpdateAvailable();
            Assert.Equal(dto.Id, updated.Id);
            Assert.Equal("1.3.0", updated.Version);
            Assert.Equal("second notice", updated.Message);
        }

        [Fact]
        public void IncrementVersion_CarriesAtTwentyAndRejectsOtherShapes()
        {
            // Each part runs from 0 to 19, and reaching 20 carries into the part before it, so
            // 1.19.19 rolls over to 2.0.0. Anything other than three parts throws
            // ArgumentException.
            Assert.Equal("1.2.4", ConfigSystem.IncrementVersion("1.2.3"));
            Assert.Equal("1.3.0", ConfigSystem.IncrementVersion("1.2.19"));
            Assert.Equal("2.0.0", ConfigSystem.IncrementVersion("1.19.19"));
            Assert.Throws<ArgumentException>(() => ConfigSystem.IncrementVersion("1.2"));
        }

        [Fact]
        public void NumbersShownInTheLists_AreParsedBack()
        {
            // formatNumber adds thousands commas and " words". The parse helpers undo it by
            // reading the leading number, and ParseChapterNumber reads the number after "Chapter
            // ".
            Assert.Equal("0 words", ConfigSystem.formatNumber(0));
            Assert.Equal("1,234,567 words", ConfigSystem.formatNumber(1234567));
            Assert.Equal(1234567, ConfigSystem.ParseLeadingNumber("1,234,567 words"));
            Assert.Equal(12, ConfigSystem.ParseLeadingNumber("12 chapter"));
            Assert.Equal(1234, ConfigSystem.ParseWordCount("1,234 words"));
            Assert.Equal(7, ConfigSystem.ParseChapterNumber("Chapter 7"));
        }

        [Fact]
        public void CopyNames_TakeTheVersionInBracketsAndDropIt()
        {
            // Without brackets the version is 1. The "v" is optional and may be either case, and
            // getNewStoryName drops the bracket part.
            Assert.Equal(1, ConfigSystem.getVersionName("Tale"));
            Assert.Equal(3, ConfigSystem.getVersionName("Tale [v3]"));
            Assert.Equal(4, ConfigSystem.getVersionName("Tale [V4]"));
            Assert.Equal(5, ConfigSystem.getVersionName("Tale [5]"));
            Assert.Equal("Tale", ConfigSystem.getNewStoryName("Tale [v3]"));
            Assert.Equal("Tale", ConfigSystem.getNewStoryName("Tale"));
        }

        [Fact]
        public void WordsCount_SplitsOnAnyWhitespace()
        {
            // Any run of spaces, tabs or line breaks separates words, and whitespace alone gives
            // 0. Letters with diacritics count as part of a word.
            Assert.Equal(0, ConfigSystem.WordsCount(" \r\n\t"));
            Assert.Equal(4, ConfigSystem.WordsCount("a  b\r\nc\td"));
            Assert.Equal(2, ConfigSystem.WordsCount("Chương một."));
        }

        [Fact]
        public void ImportFormatChecks_TellRtfAndJsonApart()
        {
            // IsRtf allows leading whitespace before {\rtf but not other text, and gives false for
            // an empty string. IsValidJson accepts an object or an array with spaces around it,
            // and refuses broken JSON, bare text and blanks.
            Assert.True(ConfigSystem.IsRtf("  {\\rtf1\\ansi text}"));
            Assert.False(ConfigSystem.IsRtf("plain {\\rtf1}"));
            Assert.False(ConfigSystem.IsRtf(""));
            Assert.True(ConfigSystem.IsValidJson(" [1, 2] "));
            Assert.True(ConfigSystem.IsValidJson("{\"a\": 1}"));
            Assert.False(ConfigSystem.IsValidJson("{\"a\": }"));
            Assert.False(ConfigSystem.IsValidJson("[1, 2"));
            Assert.False(ConfigSystem.IsValidJson("text"));
            Assert.False(ConfigSystem.IsValidJson(" "));
        }

        [Fact]
        public void StoryAge_WordingAtItsEdges()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("chapters", typeof(int));
            table.Columns.Add("wordcount", typeof(int));
            // The story row's time column is update_at.
            table.Columns.Add("update_at", typeof(DateTime));

            AssertAgeWording(ago => new DTO_Stories(table.Rows.Add(1, "s", 0, 0, DateTime.Now - ago)).Update);
        }

        /// <summary>The age wording that the story and chapter rows share, at its edges.</summary>
        internal static void AssertAgeWording(Func<TimeSpan, string> age)
        {
            // An age under a minute is worded in seconds.
            Assert.Equal("59 second ago", age(TimeSpan.FromSeconds(59)));
            // 90 seconds reads as "2 minute", so minutes are rounded rather than cut off.
            Assert.Equal("2 minute ago", age(TimeSpan.FromSeconds(90)));
            // 24 hours is still worded in hours, and 25 hours reads as "1 day".
            Assert.Equal("24 hour ago", age(TimeSpan.FromHours(24)));
            Assert.Equal("1 day ago", age(TimeSpan.FromHours(25)));
            // A time in the future gives a negative count of seconds: one hour ahead reads as
            // -3600.
            Assert.Equal("-3600 second ago", age(TimeSpan.FromHours(-1)));
        }
    }
}
