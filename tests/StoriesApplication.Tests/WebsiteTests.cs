/*
 * Tests for the website window's jobs, run against a local database: pushing a local story's
 * chapters to a website story, creating a website story from the local story's name and counts,
 * and cloning a website story back into a local one. The helpers copy the window's steps. Push
 * reads the local story from the static ConfigSystem._STORY_ID, so each test sets that before
 * calling it. Chapter text moves between the two stores through ConfigSystem.SaveHTML and
 * getTextFromPreview, and the expected strings rely on that round trip.
 */
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace StoriesApplication.Tests
{
    /// <summary>The jobs of the website window (fPushToWebsite): push, new website story and clone back.</summary>
    public class WebsiteTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so LocalDatabase.Use runs before every test.
        /// </summary>
        public WebsiteTests() => LocalDatabase.Use();

        /// <summary>A story on the website, made as Ctrl+N in the window makes it; returns its id.</summary>
        private static int NewWebsiteStory(int chapter, int wordcount)
        {
            string name = LocalDatabase.NewName("Web");
            WriteStories.Insert(name, chapter, wordcount);
            // Single throws unless exactly one story carries the new name.
            return WriteStories.GetAll().Single(s => s.Name == name).Id;
        }

        /// <summary>
        /// Each chapter renders as numchap|name|content|wordcount, in the order getIdAllChapter
        /// returns them; the first test expects chapter 2 before chapter 1.
        /// </summary>
        private static string WebsiteChapters(int storyId) => string.Join(" / ", WriteChapter.getIdAllChapter(storyId).Rows.Cast<DataRow>()
            .Select(r => WriteChapter.getChapter(Convert.ToInt32(r["id"])))
            .Select(c => $"{c["numchap"]}|{c["name"]}|{c["content"]}|{c["wordcount"]}"));

        private static void Push(int storyId)
        {
            // The source is the local story in ConfigSystem._STORY_ID, not the storyId argument,
            // which is only the target.
            DataTable dt = Chapters.getPushToWebsite(ConfigSystem._STORY_ID);
            foreach (DataRow dr in dt.Rows)
            {
                string name = dr["name"].ToString();
                int numchap = int.Parse(dr["numchap"].ToString());
                int wordcount = int.Parse(dr["wordcount"].ToString());
                // The preview HTML is turned back into text, so "a b" comes out as "a b\n".
                string content = ConfigSystem.getTextFromPreview(dr["preview"].ToString()).Replace("\r", "\n");
                // CheckChapter gives -1 when the website story has no chapter with this number, so
                // a second push updates the same rows instead of adding copies.
                int id = WriteChapter.CheckChapter(numchap, storyId);
                if (id == -1) WriteChapter.Insert(numchap, name, content, wordcount, storyId);
                else WriteChapter.Update(numchap, name, content, wordcount, id);
            }
            // The website chapter count becomes the number of local rows pushed.
            WriteStories.UpdateNumChap(dt.Rows.Count, storyId);
        }

        [Fact]
        public void Push_InsertsTheChaptersThenUpdatesThemOnTheNextPush()
        {
            ConfigSystem._STORY_ID = LocalDatabase.NewStory();
            Chapters.InsertChapterList(1, "One", "", ConfigSystem.SaveHTML("a b"), 2, ConfigSystem._STORY_ID);
            Chapters.InsertChapterList(2, "Two", "", ConfigSystem.SaveHTML("c"), 1, ConfigSystem._STORY_ID);
            int storyId = NewWebsiteStory(0, 0);

            Push(storyId);
            Assert.Equal("2|Two|c\n|1 / 1|One|a b\n|2", WebsiteChapters(storyId));
            Assert.Equal(2, WriteStories.GetAll().Single(s => s.Id == storyId).Chapter);

            int second = Chapters.getIdByNumChapAndStoryId(2, ConfigSystem._STORY_ID);
            // Only chapter 2 changes, so the second push must update that website row and leave
            // chapter 1 as it was.
            Chapters.UpdateChapterList(2, "Two", "", ConfigSystem.SaveHTML("c d e"), 3, second);
            Push(storyId);
            Assert.Equal("2|Two|c d e\n|3 / 1|One|a b\n|2", WebsiteChapters(storyId));
        }

        [Fact]
        public void NewWebsiteStory_TakesTheLocalNameAndCounts()
        {
            ConfigSystem._STORY_NAME = LocalDatabase.NewName("Web");
            ConfigSystem._STORY_CHAPTER = 12;
            ConfigSystem._STORY_WORD = ConfigSystem.formatNumber(12345);

            // Strips " words" and thousands commas from the formatted count so that it parses; the
            // assertion below shows 12345 survives the round trip.
            int wordcount = int.Parse(ConfigSystem._STORY_WORD.Replace(" words", string.Empty).Replace(",", string.Empty));
            WriteStories.Insert(ConfigSystem._STORY_NAME, ConfigSystem._STORY_CHAPTER, wordcount);

            DTO_WriteStories story = WriteStories.GetAll().Single(s => s.Name == ConfigSystem._STORY_NAME);
            Assert.Equal(12, story.Chapter);
            Assert.Equal(12345, story.WordCount);
        }

        [Fact]
        public void CloneBack_FillsMissingNumbersAndCopiesEveryChapter()
        {
            int storyId = NewWebsiteStory(3, 6);
            WriteChapter.Insert(1, "Chương 1: Alpha", "a", 1, storyId);
            WriteChapter.Insert(2, "Chương 2 - Beta", "b c", 2, storyId);
            WriteChapter.Insert(3, "Gamma", "d e f", 3, storyId);
            ConfigSystem._STORY_ID = LocalDatabase.NewStory();
            LocalDatabase.AddChapters(ConfigSystem._STORY_ID, "Local one");
            ConfigSystem._STORY_CHAPTER = 1;

            DataTable dt = WriteChapter.getIdAllChapter(storyId);
            int max = dt.Rows.Count;
            // The local story has 1 chapter and the website has 3, so placeholders go in for
            // numbers 2 and 3. Without them getIdByNumChapAndStoryId would find no row to update.
            for (int r = ConfigSystem._STORY_CHAPTER + 1; r <= dt.Rows.Count; r++)
            {
                Chapters.Insert_Temp(r, ConfigSystem._STORY_ID);
            }
            // Max keeps the local count from shrinking: max(3, 1) = 3.
            Stories.UpdateNumchap(Math.Max(dt.Rows.Count, ConfigSystem._STORY_CHAPTER), ConfigSystem._STORY_ID);
            foreach (DataRow dr in dt.Rows)
            {
                DataRow drc = WriteChapter.getChapter(int.Parse(dr["id"].ToString()));
                // Drops the "Chương N:" or "Chương N -" prefix, so "Chương 2 - Beta" is stored as
                // "Beta".
                string name = ConfigSystem.FormatChapterTitle(drc["name"].ToString());
                int numchap = int.Parse(drc["numchap"].ToString());
                // The word count is recounted from the content: "d e f" splits into 3.
                int wordcount = drc["content"].ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                int id = Chapters.getIdByNumChapAndStoryId(numchap, ConfigSystem._STORY_ID);
                // This overwrites the existing local chapter 1 ("Local one") with Alpha.
                Chapters.UpdateChapterList(numchap, name, drc["content"].ToString(), ConfigSystem.SaveHTML(drc["content"].ToString()), wordcount, id);
            }
            int totalWordCount = Chapters.getTotalWK();
            // The expected total is 1 + 2 + 3 = 6, shown as "6 words".
            Stories.UpdateWordCount(totalWordCount, ConfigSystem._STORY_ID);

            Assert.Equal(new[] { "1|Alpha|a|1", "2|Beta|b c|2", "3|Gamma|d e f|3" },
                Chapters.getAll(ConfigSystem._STORY_ID).Rows.Cast<DataRow>().Select(r => $"{r["numchap"]}|{r["name"]}|{r["content"]}|{r["wordcount"]}"));
            DTO_Stories story = Stories.getAll().Single(s => s.Id == ConfigSystem._STORY_ID);
            Assert.Equal("3 chapter", story.Chapter);
            Assert.Equal("6 words", story.WordCount);
        }

        [Fact]
        public void WebsiteLookups_ReportWhatIsMissing()
        {
            int storyId = NewWebsiteStory(0, 0);

            Assert.Equal(-1, WriteChapter.CheckChapter(1, storyId));
            // An unknown chapter id gives null rather than throwing.
            Assert.Null(WriteChapter.getChapter(int.MaxValue));
            Assert.Equal(0, WriteChapter.getIdAllChapter(storyId).Rows.Count);
        }

        [Fact]
        public void ChapterTitles_LoseTheirChapterPrefix()
        {
            Assert.Equal("Alpha", ConfigSystem.FormatChapterTitle("  Chương 12: Alpha "));
            Assert.Equal("Beta", ConfigSystem.FormatChapterTitle("chương 3 - Beta"));
            // Without a number after the word, the prefix stays.
            Assert.Equal("Chương mới", ConfigSystem.FormatChapterTitle("Chương mới"));
            // Whitespace-only input trims to empty.
            Assert.Equal(string.Empty, ConfigSystem.FormatChapterTitle(" "));
        }

        [Fact]
        public void Preview_KeepsOneParagraphPerLineAndGivesTheTextBack()
        {
            string preview = ConfigSystem.SaveHTML("a\nb");

            Assert.Equal("<p class='cls_content'>a</p><p class='cls_content'>b</p>", preview);
            // Each paragraph comes back followed by "\n", so the text gains a trailing newline.
            Assert.Equal("a\nb\n", ConfigSystem.getTextFromPreview(preview));
        }
    }
}
