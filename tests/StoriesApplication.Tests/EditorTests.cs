/*
 * Runs the editor's load, save, previous/next and history steps on a new story opened on one
 * chapter, the way the chapter list hands it over through ConfigSystem. Each test reads the stored
 * rows back to check what the window would show.
 */
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Xunit;

namespace StoriesApplication.Tests
{
    /// <summary>The jobs of the chapter editor (fEditorWindow) and its history window.</summary>
    public class EditorTests
    {
        public EditorTests() => LocalDatabase.Use();

        /// <summary>A story with chapters 1..N, opened on one chapter as the chapter list does.</summary>
        private static void OpenChapter(int numchap, params string[] names)
        {
            // The editor reads the story, the chapter id and the chapter number from these
            // statics. The number is kept separately because previous/next work from it, not from
            // the id.
            ConfigSystem._STORY_ID = LocalDatabase.NewStory();
            LocalDatabase.AddChapters(ConfigSystem._STORY_ID, names);
            ConfigSystem._CHAPTER_ID = Chapters.getIdByNumChapAndStoryId(numchap, ConfigSystem._STORY_ID);
            ConfigSystem._CHAPTER_NUMCHAP = numchap;
        }

        [Fact]
        public void Load_ReadsTheChapterAndKeepsTheListPosition()
        {
            OpenChapter(1, "One");
            // _EDITTOR_POSITION is the list position to return to, and storing it through
            // UpdateHeight is what getHeight reads back.
            ConfigSystem._EDITTOR_POSITION = 4;
            // SaveContent takes content, preview, word count, height and chapter id in that order,
            // as this call and the one in Save show.
            Chapters.SaveContent("<Section>text</Section>", "", 1, 123.5, ConfigSystem._CHAPTER_ID);

            Assert.Equal(20, Stories.getFontSize());
            Stories.UpdateHeight(ConfigSystem._EDITTOR_POSITION);
            DataRow chapter = Chapters.getContentById(ConfigSystem._CHAPTER_ID);

            Assert.Equal(4, Stories.getHeight());
            Assert.Equal("<Section>text</Section>", chapter["content"].ToString());
            Assert.Equal(1, int.Parse(chapter["numchap"].ToString()));
            Assert.Equal("One", chapter["name"].ToString());
            // The stored height keeps its fraction, 123.5.
            Assert.Equal(123.5, double.Parse(chapter["height"].ToString()));
        }

        [Fact]
        public void Save_StoresTheChapterItsHistoryAndTheStoryTotals()
        {
            OpenChapter(2, "One", "Two");
            // Chapter One gets 1000 words, so the total of 1000 + 2 shows the sum over chapters
            // and not only the one just saved.
            Chapters.SaveContent("first", "", 1000, 0, Chapters.getIdByNumChapAndStoryId(1, ConfigSystem._STORY_ID));
            ConfigSystem._FONT_SIZE = 24;
            string text = "two words";

            // The chapter content is sent as Section markup, while the preview and the history get
            // the plain text. "two words" counts 2.
            Chapters.SaveContent("<Section>two words</Section>", ConfigSystem.SaveHTML(text), 2, 10, ConfigSystem._CHAPTER_ID);
            // Each save also adds a history row, numbered with _CHAPTER_NUMCHAP.
            ChapterDetails.insert(ConfigSystem._CHAPTER_NUMCHAP, text, ConfigSystem._CHAPTER_ID, ConfigSystem._STORY_ID);
            // getTotalWK takes no story id. Here it comes to 1002, which formatNumber shows as
            // "1,002 words".
            int totalWordCount = Chapters.getTotalWK();
            ConfigSystem._STORY_WORD = ConfigSystem.formatNumber(totalWordCount);
            Stories.UpdateWordCount(totalWordCount, ConfigSystem._STORY_ID);
            Stories.UpdateFontSize((int)ConfigSystem._FONT_SIZE);

            Assert.Equal("1,002 words", ConfigSystem._STORY_WORD);
            Assert.Equal("1,002 words", Stories.getAll().Single(s => s.Id == ConfigSystem._STORY_ID).WordCount);
            // First is chapter 2, because the list runs from the highest number down.
            DTO_Chapters listed = Chapters.getAllByStoryId(ConfigSystem._STORY_ID).First();
            Assert.Equal("Chapter 2: Two", $"{listed.Numchap}: {listed.Title}");
            Assert.Equal("2 words", listed.WordCount);
            Assert.Equal(24, Stories.getFontSize());
            DTO_ChapterDetails saved = ChapterDetails.getAllByChapterId(ConfigSystem._CHAPTER_ID).Single();
            Assert.Equal(text, ChapterDetails.getContentById(saved.Id));
        }

        [Fact]
        public void PrevNext_FindTheNeighboursAndZeroPastEitherEnd()
        {
            OpenChapter(2, "One", "Two", "Three");

            // getPrevNextId takes the wanted number, not an offset: from chapter 2, numbers 1 and
            // 3 give the neighbours' ids.
            Assert.Equal(Chapters.getIdByNumChapAndStoryId(1, ConfigSystem._STORY_ID), Chapters.getPrevNextId(ConfigSystem._CHAPTER_NUMCHAP - 1, ConfigSystem._STORY_ID));
            Assert.Equal(Chapters.getIdByNumChapAndStoryId(3, ConfigSystem._STORY_ID), Chapters.getPrevNextId(ConfigSystem._CHAPTER_NUMCHAP + 1, ConfigSystem._STORY_ID));
            // Numbers 0 and 4 lie past either end of 1..3, and both give 0 instead of throwing.
            Assert.Equal(0, Chapters.getPrevNextId(0, ConfigSystem._STORY_ID));
            Assert.Equal(0, Chapters.getPrevNextId(4, ConfigSystem._STORY_ID));
        }

        [Fact]
        public void History_NewestSaveFirstAndEachSaveReadable()
        {
            OpenChapter(1, "One");
            ChapterDetails.insert(1, "older text", ConfigSystem._CHAPTER_ID, ConfigSystem._STORY_ID);
            // The pause of over a second gives the two saves different stored times, so the
            // newest-first order does not depend on a tie.
            Thread.Sleep(1100);
            ChapterDetails.insert(1, "newer text", ConfigSystem._CHAPTER_ID, ConfigSystem._STORY_ID);

            List<DTO_ChapterDetails> history = ChapterDetails.getAllByChapterId(ConfigSystem._CHAPTER_ID);

            Assert.Equal(new[] { "Chapter 1", "Chapter 1" }, history.Select(d => d.Numchap));
            Assert.Equal(new[] { "newer text", "older text" }, history.Select(d => ChapterDetails.getContentById(d.Id)));
            // Reading a history id that does not exist throws IndexOutOfRangeException rather than
            // returning empty text.
            Assert.Throws<System.IndexOutOfRangeException>(() => ChapterDetails.getContentById(history.Max(d => d.Id) + 1000000));
        }
    }
}
