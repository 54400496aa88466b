/*
 * Drives the chapter list's jobs against the local database by calling the DAO and ConfigSystem
 * steps the window runs, in the same order, and then reading the rows back. Each test builds its
 * own story with a unique name through LocalDatabase, so tests share the database but not rows.
 * The open story's id and chapter count pass between steps through ConfigSystem's static fields.
 * Titles turns a story's chapters into "Chapter N: name" strings, so a whole ordering can be
 * checked in one assert.
 */
using StoriesApplication.DAO;
using StoriesApplication.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace StoriesApplication.Tests
{
    /// <summary>The jobs of the chapter list (fChapterWindow) and its dialogs.</summary>
    public class ChapterListTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test rewrites app.cnf and reloads
        /// the connection first, and a connection string changed by an earlier test does not carry
        /// over.
        /// </summary>
        public ChapterListTests() => LocalDatabase.Use();

        /// <summary>
        /// Numchap already reads as "Chapter N", so each entry looks like "Chapter 3: Three". The
        /// order is the one getAllByStoryId returns, which the asserts show is the highest number
        /// first.
        /// </summary>
        private static IEnumerable<string> Titles(int story_id) =>
            Chapters.getAllByStoryId(story_id).Select(c => $"{c.Numchap}: {c.Title}");

        /// <summary>
        /// Single throws unless exactly one story has this id; Chapter is the count as the list
        /// shows it, e.g. "3 chapter".
        /// </summary>
        private static string StoryChapters(int story_id) => Stories.getAll().Single(s => s.Id == story_id).Chapter;

        /// <summary>The story as the chapter list opens it: ids and chapter count in ConfigSystem.</summary>
        private static int OpenStory(params string[] names)
        {
            int id = LocalDatabase.NewStory();
            LocalDatabase.AddChapters(id, names);
            // The stored chapter count is set to the number of names, so later asserts on "N
            // chapter" start from a known value.
            Stories.UpdateNumchap(names.Length, id);
            // Later steps read the open story from these statics, as the window does, instead of
            // from the returned id.
            ConfigSystem._STORY_ID = id;
            ConfigSystem._STORY_CHAPTER = names.Length;
            return id;
        }

        [Fact]
        public void List_NewestNumberFirstAndTheRowToSelect()
        {
            int id = OpenStory("One", "Two", "Three");
            // The stored height is a row index in the list, not a chapter number. With three rows,
            // newest first, index 2 is chapter 1 "One", which the last assert reads back through
            // getHeight.
            Stories.UpdateHeight(2);

            List<DTO_Chapters> chapters = Chapters.getAllByStoryId(ConfigSystem._STORY_ID);

            Assert.Equal(new[] { "Chapter 3: Three", "Chapter 2: Two", "Chapter 1: One" }, Titles(id));
            // Chapters inserted without content count zero words, shown as "0 words".
            Assert.All(chapters, c => Assert.Equal("0 words", c.WordCount));
            Assert.Equal("One", chapters[Stories.getHeight()].Title);
        }

        [Fact]
        public void AddChapterAtTheEnd_BecomesTheNewChapterAndRaisesTheCount()
        {
            int id = OpenStory("One", "Two");
            // With two chapters, the new one becomes number 3.
            int numchap = ConfigSystem._STORY_CHAPTER + 1;

            Chapters.Insert(numchap, "Three", ConfigSystem._STORY_ID);
            // UpdateNumchapForInsert raises the stored count by one, here from 2 to 3.
            Stories.UpdateNumchapForInsert(ConfigSystem._STORY_ID);
            // Right after the insert, getNewId gives the id of the chapter just added, and that id
            // is the one the asserts read.
            ConfigSystem._CHAPTER_ID = Chapters.getNewId();

            DataRow chapter = Chapters.getContentById(ConfigSystem._CHAPTER_ID);
            Assert.Equal("3", chapter["numchap"].ToString());
            Assert.Equal("Three", chapter["name"].ToString());
            Assert.Equal("3 chapter", StoryChapters(id));
        }

        [Fact]
        public void AddChapterInTheMiddle_ShiftsTheLaterNumbersUp()
        {
            int id = OpenStory("One", "Two", "Three");
            // The insert dialog hands over its number and name through these two statics.
            ConfigSystem._CHAPER_INSERT_NUMCHAP = 2;
            ConfigSystem._CHAPER_INSERT_NAME = "Inserted";

            // getListUpdateForInsert returns the chapters that must move up, Two and then Three.
            // The loop numbers them from 3 on in that order, so Two becomes 3 and Three becomes 4.
            DataTable dataUpdate = Chapters.getListUpdateForInsert(ConfigSystem._CHAPER_INSERT_NUMCHAP, ConfigSystem._STORY_ID);
            int update_current_numchap = ConfigSystem._CHAPER_INSERT_NUMCHAP + 1;
            foreach (DataRow row in dataUpdate.Rows)
            {
                Chapters.UpdateNumchap(update_current_numchap++, int.Parse(row["id"].ToString()));
            }
            // The insert runs after the shift, so number 2 is free when the new chapter takes it.
            Chapters.Insert(ConfigSystem._CHAPER_INSERT_NUMCHAP, ConfigSystem._CHAPER_INSERT_NAME, ConfigSystem._STORY_ID);
            Stories.UpdateNumchapForInsert(ConfigSystem._STORY_ID);

            Assert.Equal(new[] { "Chapter 4: Three", "Chapter 3: Two", "Chapter 2: Inserted", "Chapter 1: One" }, Titles(id));
            Assert.Equal("4 chapter", StoryChapters(id));
        }

        [Fact]
        public void MarkRawCompleteAndClear_ChangeOnlyTheChaptersInTheRange()
        {
            int id = OpenStory("One", "Two", "Three");
            // Copies the window's mark command: every chapter numbered begin..end loses any "
            // [raw]" or " ✓" suffix and then gets the new one, and "clear" adds none.
            void Mark(string type, int begin, int end)
            {
                foreach (DataRow row in Chapters.getChapter_Raw_Complete(begin, end, ConfigSystem._STORY_ID).Rows)
                {
                    // Both suffixes are stripped first, so marks never stack: Two is marked raw
                    // and then complete, and it ends as "Two ✓".
                    string name = row["name"].ToString().Replace(" [raw]", "").Replace(" ✓", "").Trim();
                    if (type == "raw") name += " [raw]";
                    else if (type == "complete") name += " ✓";
                    // ConvertStringToInt falls back to the given 0 on an id that does not parse.
                    Chapters.UpdateTitle_RAW_COMPLETE(name, ConfigSystem.ConvertStringToInt(row["id"].ToString(), 0));
                }
            }

            Mark("raw", 1, 2);
            // The two ranges overlap at chapter 2, so this checks that the second mark replaces
            // the first rather than adding to it.
            Mark("complete", 2, 3);
            Assert.Equal(new[] { "Chapter 3: Three ✓", "Chapter 2: Two ✓", "Chapter 1: One [raw]" }, Titles(id));

            // Clearing the whole range returns every name to its plain form.
            Mark("clear", 1, 3);
            Assert.Equal(new[] { "Chapter 3: Three", "Chapter 2: Two", "Chapter 1: One" }, Titles(id));
        }

        [Fact]
        public void RenameChapter_ChangesNumberAndTitle()
        {
            int id = OpenStory("One", "Two");
            // getIdByNumChapAndStoryId maps a shown number to the row id, and gives 0 when no
            // chapter has that number.
            ConfigSystem._CHAPTER_ID = Chapters.getIdByNumChapAndStoryId(2, id);

            // The new number can go past the count: the list then shows 5 and 1 with no chapters
            // between.
            Chapters.UpdateNumChap_Title(5, "Renamed", ConfigSystem._CHAPTER_ID);

            Assert.Equal(new[] { "Chapter 5: Renamed", "Chapter 1: One" }, Titles(id));
        }

        [Fact]
        public void Renumber_NumbersTheChaptersOneToNInOrder()
        {
            // The chapters are inserted directly, without OpenStory, so the numbers 9, 2 and 5
            // have gaps and are out of insert order.
            int id = LocalDatabase.NewStory();
            Chapters.Insert(9, "Last", id);
            Chapters.Insert(2, "First", id);
            Chapters.Insert(5, "Middle", id);

            // getChapterRenumber returns the rows ordered by their current number (2, 5, 9), and
            // the loop gives them 1, 2, 3 in that order: First goes 2→1, Middle 5→2 and Last 9→3.
            DataTable chapters = Chapters.getChapterRenumber(id);
            for (int count = 1; count <= chapters.Rows.Count; count++)
            {
                Chapters.UpdateNumchap(count, int.Parse(chapters.Rows[count - 1]["id"].ToString()));
            }

            Assert.Equal(new[] { "Chapter 3: Last", "Chapter 2: Middle", "Chapter 1: First" }, Titles(id));
        }

        [Fact]
        public void ReplaceInAllChapters_ChangesNamesContentAndPreview()
        {
            int id = OpenStory("The hero");
            // The only chapter is the newest id. Its content also holds the search word, so the
            // replace must reach both the name and the content.
            Chapters.SaveContent("the hero wins", "", 3, 0, Chapters.getNewId());
            ConfigSystem._SEARCH = "hero";
            ConfigSystem._REPLACE = "heroine";

            // For each chapter id from getListReplace, the loop reads the name and content,
            // replaces in both, and rebuilds the preview from the new content with SaveHTML, so
            // the three agree.
            foreach (DataRow chapterUpdate in Chapters.getListReplace(ConfigSystem._STORY_ID).Rows)
            {
                int chapterId = Convert.ToInt32(chapterUpdate["id"]);
                DataRow dataChapter = Chapters.getDetailForReplace(chapterId);
                string name = ConfigSystem.ReplaceText(dataChapter["name"].ToString(), ConfigSystem._SEARCH, ConfigSystem._REPLACE);
                string content = ConfigSystem.ReplaceText(dataChapter["content"].ToString(), ConfigSystem._SEARCH, ConfigSystem._REPLACE);
                Chapters.UpdateReplace(name, content, ConfigSystem.SaveHTML(content), chapterId);
            }

            DataRow row = Chapters.getAll(id).Rows[0];
            Assert.Equal("The heroine", row["name"].ToString());
            Assert.Equal("the heroine wins", row["content"].ToString());
            // SaveHTML wraps plain text in a paragraph with class cls_content.
            Assert.Equal("<p class='cls_content'>the heroine wins</p>", row["preview"].ToString());
            // An empty search string leaves the text unchanged instead of failing.
            Assert.Equal("text", ConfigSystem.ReplaceText("text", "", "x"));
        }

        [Fact]
        public void DeleteOneChapter_LowersTheOpenStorysCount()
        {
            int id = OpenStory("One", "Two");
            int kept = Chapters.getIdByNumChapAndStoryId(1, id);
            int deleted = Chapters.getIdByNumChapAndStoryId(2, id);
            // Each chapter gets one history entry, so the asserts can show that one chapter's
            // history is removed and the other's is kept.
            ChapterDetails.insert(1, "kept text", kept, id);
            ChapterDetails.insert(2, "deleted text", deleted, id);

            // The history rows are removed first, then the chapter, then the count is updated.
            // UpdateNumchapForDelete lowers the count by one, here from 2 to 1.
            ChapterDetails.deleteChapter(deleted);
            Chapters.Delete(deleted);
            Stories.UpdateNumchapForDelete(ConfigSystem._STORY_ID);

            Assert.Equal(new[] { "Chapter 1: One" }, Titles(id));
            Assert.Equal("1 chapter", StoryChapters(id));
            Assert.Empty(ChapterDetails.getAllByChapterId(deleted));
            Assert.Single(ChapterDetails.getAllByChapterId(kept));
        }

        [Fact]
        public void DeleteAllChapters_EmptiesTheStoryAndItsCounts()
        {
            int id = OpenStory("One", "Two");
            // The word count is set to 50 so that the reset to "0 words" shows.
            Stories.UpdateWordCount(50, id);
            int chapter_id = Chapters.getNewId();
            // The history entry belongs to the newest chapter, Two.
            ChapterDetails.insert(2, "text", chapter_id, id);

            ChapterDetails.deleteStory(ConfigSystem._STORY_ID);
            Chapters.deleteAllChapter(ConfigSystem._STORY_ID);
            // UpdateNumchap_WK_ForDelete sets both the chapter count and the word count to zero.
            Stories.UpdateNumchap_WK_ForDelete(ConfigSystem._STORY_ID);

            Assert.Empty(Titles(id));
            DTO_Stories story = Stories.getAll().Single(s => s.Id == id);
            Assert.Equal("0 chapter", story.Chapter);
            Assert.Equal("0 words", story.WordCount);
            Assert.Empty(ChapterDetails.getAllByChapterId(chapter_id));
        }

        [Fact]
        public void ChapterLookups_GiveZeroForANumberNotStored()
        {
            int id = OpenStory("One");

            // CheckChapterExist returns the id of the chapter with that number, here the only and
            // newest one, and 0 when no chapter has it. The import uses that 0 to choose insert
            // over update.
            Assert.Equal(Chapters.getNewId(), Chapters.CheckChapterExist(1, id));
            Assert.Equal(0, Chapters.CheckChapterExist(2, id));
            Assert.Equal(0, Chapters.getIdByNumChapAndStoryId(2, id));
        }

        [Fact]
        public void TypedNumbers_FallBackToTheDefault()
        {
            // ConvertStringToInt returns the whole string parsed or else the default: "4x" starts
            // with a digit yet gives 0, and an empty string gives the 7 passed in.
            Assert.Equal(42, ConfigSystem.ConvertStringToInt("42"));
            Assert.Equal(0, ConfigSystem.ConvertStringToInt("4x"));
            Assert.Equal(7, ConfigSystem.ConvertStringToInt("", 7));
        }

        [Fact]
        public void ChapterAge_WordingAtItsEdges()
        {
            // The row is built in memory, so its age can be set exactly: the update time is
            // DateTime.Now minus the span.
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("numchap", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("wordcount", typeof(int));
            table.Columns.Add("updated_at", typeof(DateTime));

            // Chapter rows word their age the same way story rows do. The chapter column is
            // updated_at, while the story column is update_at.
            StoryListTests.AssertAgeWording(ago => new DTO_Chapters(table.Rows.Add(1, 3, "c", 0, DateTime.Now - ago)).Update);
        }
    }
}
