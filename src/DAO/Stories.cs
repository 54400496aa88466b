/*
 * Manages the app host's stories table: listing, creating, cloning, renaming and deleting stories,
 * and keeping each story's chapter count, word count, update time, height and font size. Each
 * method first sets the shared DataProvider.CONECTION_STRING to ConfigSystem._APP_HOST. getAll
 * sorts by update_at, so the methods that stamp update_at move a story to the top of the list. The
 * relative chapter counters and the height and font-size setters leave its place alone. The height
 * and font-size methods act on ConfigSystem._STORY_ID instead of a passed id.
 */
using StoriesApplication.DTO;
using System.Collections.Generic;
using System.Data;

namespace StoriesApplication.DAO
{
    public class Stories
    {
        public static List<DTO_Stories> getAll()
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            List<DTO_Stories> list = new List<DTO_Stories>();
            // The most recently stamped stories come first, because Insert, Rename and the
            // absolute count updates all write update_at.
            string query = "select * from stories order by update_at desc";
            DataTable data = DataProvider.ExecuteQuery(query, null);
            foreach(DataRow row in data.Rows)
            {
                DTO_Stories dto = new DTO_Stories(row);
                list.Add(dto);
            }
            return list;
        }

        public static void Insert(string name)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "INSERT INTO stories(name, update_at) VALUES ( @name , @update_at )";

            DataProvider.ExecuteNonQuery(query, new object[] { name, ConfigSystem.CurrentDateTime() });
        }

        public static void Clone(string name, int chapter, int wk)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Unlike Insert, the new row starts with the given chapter and word totals instead of
            // leaving them unset.
            string query = "INSERT INTO stories(name, chapters, wordcount, update_at) VALUES ( @name , @chapters , @wordcount , @update_at )";

            DataProvider.ExecuteNonQuery(query, new object[] { name, chapter, wk , ConfigSystem.CurrentDateTime() });
        }

        public static void Delete(int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Removes only the story row; Chapters and ChapterDetails have their own deleteStory
            // methods for the rows tied to it.
            string query = "DELETE FROM stories WHERE id = @id";
            DataProvider.ExecuteNonQuery(query, new object[] { id });
        }

        public static void UpdateNumchapForInsert(int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Counts in SQL, relative to the stored value, so a story with 12 chapters goes to 13;
            // update_at is not touched.
            string query = "UPDATE stories SET chapters = (chapters + 1) WHERE id = @id";
            DataProvider.ExecuteNonQuery(query, new object[] { id });
        }



        public static void UpdateNumchapForDelete(int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // The matching decrement turns 13 into 12, again without stamping update_at.
            string query = "UPDATE stories SET chapters = (chapters - 1) WHERE id = @id";
            DataProvider.ExecuteNonQuery(query, new object[] { id });
        }

        public static void Rename(string name, int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "UPDATE stories SET name = @name , update_at = @update_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { name, ConfigSystem.CurrentDateTime(), id });
        }

        public static void UpdateNumchap(int numchap, int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Sets an absolute chapter count, unlike the two relative updates above, and stamps
            // update_at.
            string query = "UPDATE stories SET chapters = @chapters , update_at = @update_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { numchap, ConfigSystem.CurrentDateTime(), id });
        }

        public static void UpdateWordCount_NumchapForImport(int numchap, int wk, int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "UPDATE stories SET chapters = @chapters , wordcount = @wordcount , update_at = @update_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { numchap, wk, ConfigSystem.CurrentDateTime(), id });
        }

        public static void UpdateNumchap_WK_ForDelete(int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Resets both totals to 0 and stamps update_at.
            string query = "UPDATE stories SET chapters = 0 , wordcount = 0 , update_at = @update_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { ConfigSystem.CurrentDateTime(), id });
        }

        public static void UpdateWordCount(int wk, int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "UPDATE stories SET wordcount = @wordcount , update_at = @update_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { wk, ConfigSystem.CurrentDateTime(), id });
        }

        public static void UpdateDate(int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Moves the story to the top of getAll without changing any count; UpdateNumChap_Title
            // in Chapters calls it.
            string query = "UPDATE stories SET update_at = @update_at WHERE id = @id";
            DataProvider.ExecuteNonQuery(query, new object[] { ConfigSystem.CurrentDateTime(), id });
        }

        public static int getNewId()
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Gives the highest existing id, for example 7 when ids 1, 2 and 7 exist, not the next
            // free one.
            string query = "SELECT MAX(id) FROM stories";
            DataTable data = DataProvider.ExecuteQuery(query, null);
            if (data.Rows.Count > 0)
            {
                // MAX gives NULL on an empty table, read as 0.
                return ConfigSystem.ConvertStringToInt(data.Rows[0][0].ToString());
            }
            return 0;
        }

        public static int countStory(string name)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // LIKE with % on both sides counts substring matches: "Sky" counts both "Blue Sky" and
            // "Skyline". A % or _ inside name also acts as a wildcard.
            string query = "SELECT COUNT(*) FROM stories WHERE name LIKE @name";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { "%" + name + "%" });
            if(data.Rows.Count > 0)
            {
                return int.Parse(data.Rows[0][0].ToString());
            }
            return 0;
        }

        public static void UpdateHeight(int height)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "UPDATE stories SET height = @height WHERE id = @id";
            // Writes to the story in ConfigSystem._STORY_ID; getHeight reads the same row and
            // gives 0 when that row is missing.
            DataProvider.ExecuteNonQuery(query, new object[] { height, ConfigSystem._STORY_ID });
        }

        public static int getHeight()
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT height FROM stories WHERE id = @id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { ConfigSystem._STORY_ID });
            if (data.Rows.Count > 0)
            {
                return int.Parse(data.Rows[0][0].ToString());
            }
            return 0;
        }

        public static double getFontSize()
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT font_size FROM stories WHERE id = @id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { ConfigSystem._STORY_ID});
            if (data.Rows.Count > 0)
            {
                // The stored value is parsed as an integer and widened to double; a missing story
                // row gives 0.
                return int.Parse(data.Rows[0][0].ToString());
            }
            return 0;
        }

        public static void UpdateFontSize(int fontSize)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "UPDATE stories SET font_size = @font_size WHERE id = @id";
            // Stores the font size for ConfigSystem._STORY_ID, the row that getFontSize reads.
            DataProvider.ExecuteNonQuery(query, new object[] { fontSize, ConfigSystem._STORY_ID });
        }
    }
}
