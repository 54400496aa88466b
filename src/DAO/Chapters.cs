/*
 * Data access for the app host's chapters table: lookups by story, by chapter number or by id,
 * inserts, field updates, renumbering reads and deletes. Each method sets the shared
 * DataProvider.CONECTION_STRING to ConfigSystem._APP_HOST before its query, since other classes
 * set that static value to the write host. The values passed to DataProvider are listed in the
 * order their placeholders appear in the SQL. The number lookups return 0 when no chapter matches,
 * while the reads that take Rows[0] directly expect the row to exist. getTotalWK and
 * UpdateNumChap_Title work on ConfigSystem._STORY_ID rather than on a passed story.
 */
using StoriesApplication.DTO;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;

namespace StoriesApplication.DAO
{
    public class Chapters
    {
        public static List<DTO_Chapters> getAllByStoryId(int story_id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            List<DTO_Chapters> list = new List<DTO_Chapters>();
            // Highest chapter number comes first here; getAll below returns every column in
            // ascending order instead.
            string query = "SELECT id, numchap, name, wordcount, updated_at FROM chapters where story_id = @story_id ORDER BY numchap DESC";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { story_id });

            foreach (DataRow row in data.Rows)
            {
                DTO_Chapters dto = new DTO_Chapters(row);
                list.Add(dto);
            }
            return list;
        }

        public static int getIdByNumChapAndStoryId(int numchap, int story_id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT id FROM chapters WHERE numchap = @numchap AND story_id = @story_id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { numchap, story_id });
            // No chapter with that number in that story gives 0; getPrevNextId and
            // CheckChapterExist run the same query and give the same 0 result.
            if(data.Rows.Count > 0)
            {
                return int.Parse(data.Rows[0]["id"].ToString());
            }
            return 0;
        }


        public static DataTable getAll(int story_id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT * FROM chapters where story_id = @story_id ORDER BY numchap ASC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }

        public static DataTable getDownloadExport(int story_id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // The export, push and clone reads differ only in the columns they select; each
            // returns chapters in ascending numchap order, so their rows come out in reading
            // order.
            string query = "SELECT numchap, name, content FROM chapters where story_id = @story_id ORDER BY numchap ASC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }

        public static DataTable getPushToWebsite(int story_id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT numchap, name, preview, wordcount FROM chapters where story_id = @story_id ORDER BY numchap ASC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }

        public static DataTable getCloneToApp(int story_id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT id FROM chapters where story_id = @story_id ORDER BY numchap ASC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }

        public static DataRow getContentById(int id)
        {
            //kiem tra driver
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "SELECT numchap, name, content, height FROM chapters WHERE id = @id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { id });

            // The id must exist, or Rows[0] throws. The row carries numchap, name, content and
            // height together.
            return data.Rows[0];
        }

        public static int getPrevNextId(int numchap, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "SELECT id FROM chapters WHERE numchap = @numchap AND story_id = @story_id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { numchap, story_id });

            if (data.Rows.Count > 0)
            {
                return int.Parse(data.Rows[0]["id"].ToString());
            }
            return 0;
        }

        public static DataTable getChapter_Raw_Complete(int begin, int end, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Both bounds are inclusive: begin 3 and end 5 return chapters 3, 4 and 5 in that
            // order, and a begin greater than end returns no rows.
            string query = "SELECT id, name FROM chapters WHERE numchap >= @begin AND numchap <= @end AND story_id = @story_id ORDER BY numchap ASC";

            return DataProvider.ExecuteQuery(query, new object[] { begin, end, story_id });
        }

        public static DataTable getChapterRenumber(int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Ids come in current numchap order, so a row's index gives that chapter's place in
            // the sequence; index 0 holds the lowest numchap.
            string query = "SELECT id FROM chapters WHERE story_id = @story_id ORDER BY numchap ASC";

            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }

        public static void UpdateNumchap(int numchap, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Changes only the number, leaving name, content and updated_at as they are.
            string query = "UPDATE chapters SET numchap = @numchap WHERE id = @id";
            DataProvider.ExecuteQuery(query, new object[] { numchap, id });
        }

        public static void UpdateNumChap_Title(int numchap, string name, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "UPDATE chapters SET numchap = @numchap , name = @name WHERE id = @id";
            // After the chapter row changes, the timestamp refreshed is that of the story in
            // ConfigSystem._STORY_ID, not one looked up from this chapter's id.
            DataProvider.ExecuteQuery(query, new object[] { numchap, name, id });
            //cap nhat thoi gian
            Stories.UpdateDate(ConfigSystem._STORY_ID);
        }

        public static void UpdateTitle_RAW_COMPLETE(string name, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Renames only; numchap and updated_at stay unchanged.
            string query = "UPDATE chapters SET name = @name WHERE id = @id";

            DataProvider.ExecuteQuery(query, new object[] { name, id });
        }

        public static void Insert(int numchap, string name, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // A new chapter gets only its name, number, story and time here; content, preview and
            // wordcount are not set by this insert.
            string query = "INSERT INTO chapters(name, numchap, story_id, updated_at) VALUES ( @name , @numchap , @story_id , @updated_at )";
            DataProvider.ExecuteNonQuery(query, new object[] { name, numchap, story_id, ConfigSystem.CurrentDateTime() });
        }

        public static void Insert_Temp(int numchap, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // The name is a fixed literal in the SQL, so only numchap, story_id and updated_at are
            // passed.
            string query = "INSERT INTO chapters(name, numchap, story_id, updated_at) VALUES ( 'Chương mới' , @numchap , @story_id , @updated_at )";
            DataProvider.ExecuteNonQuery(query, new object[] { numchap, story_id, ConfigSystem.CurrentDateTime() });
        }

        public static void Clone(string name, int numchap, string content, string preview, int wk, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Writes a full chapter in one insert; InsertChapterList below runs the identical
            // statement.
            string query = "INSERT INTO chapters(name, numchap, content, preview, wordcount, story_id, updated_at) VALUES ( @name , @numchap , @content , @preview , @wordcount , @story_id , @updated_at )";
            DataProvider.ExecuteNonQuery(query, new object[] { name, numchap, content, preview, wk, story_id, ConfigSystem.CurrentDateTime() });
        }

        public static void InsertChapterList(int numchap, string name, string content, string preview, int wk, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "INSERT INTO chapters(name, numchap, content, preview, wordcount, story_id, updated_at) VALUES ( @name , @numchap , @content , @preview , @wordcount , @story_id , @updated_at )";
            DataProvider.ExecuteNonQuery(query, new object[] { name, numchap, content, preview, wk, story_id, ConfigSystem.CurrentDateTime() });
        }

        public static void UpdateChapterList(int numchap, string name, string content, string preview, int wk, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Rewrites every editable field of one chapter and stamps updated_at; the id comes
            // last in the value array because it fills the WHERE clause.
            string query = "UPDATE chapters SET name = @name , numchap = @numchap , content = @content , preview = @preview , wordcount = @wordcount , updated_at = @updated_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { name, numchap, content, preview, wk, ConfigSystem.CurrentDateTime(), id});
        }

        public static void UpdateReplace(string name, string content, string preview, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Updates name, content and preview without touching updated_at, unlike
            // UpdateChapterList and SaveContent.
            string query = "UPDATE chapters SET name = @name , content = @content , preview = @preview WHERE id = @id";
            DataProvider.ExecuteQuery(query, new object[] { name, content, preview, id });
        }

        public static void UpdateMargin(string content, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Replaces only the stored content and also leaves updated_at unchanged.
            string query = "UPDATE chapters SET content = @content WHERE id = @id";
            DataProvider.ExecuteQuery(query, new object[] { content, id });
        }

        public static void SaveContent(string content, string preview, int wk, double height, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            
            // height is stored as a double next to the content, and getContentById reads it back
            // with the chapter.
            string query = "UPDATE chapters SET content = @content , preview = @preview , wordcount = @wordcount , height = @height , updated_at = @updated_at WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { content, preview, wk, height, ConfigSystem.CurrentDateTime(), id });
        }

        public static DataTable getListUpdateForInsert(int numchap, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Returns, in ascending order, the ids of the chapters at and after an insertion
            // point: for chapters 1 to 8 and numchap 5, the ids of chapters 5, 6, 7 and 8.
            // story_id is passed first to match its place in the SQL.
            string query = "SELECT id FROM chapters WHERE story_id = @story_id AND numchap >= @numchap ORDER BY numchap ASC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id, numchap });
        }

        public static DataTable getListReplace(int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Returns every chapter id of the story in reading order, the same set that
            // getChapterRenumber returns.
            string query = "SELECT id FROM chapters WHERE story_id = @story_id ORDER BY numchap ASC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }




        public static DataRow getDetailForReplace(int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "SELECT name, content FROM chapters WHERE id = @id";
            // Only name and content are read; the id must exist, or Rows[0] throws.
            return DataProvider.ExecuteQuery(query, new object[] { id }).Rows[0];
        }

        public static void Delete(int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // Deletes one chapter row only; chapter_detail rows and the story's chapter count are
            // not changed here.
            string query = "DELETE FROM chapters WHERE id = @id";
            DataProvider.ExecuteNonQuery(query, new object[] { id });
        }

        public static void deleteStory(int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // deleteAllChapter below runs the same delete for a story.
            string query = "DELETE FROM chapters WHERE story_id = @story_id";
            DataProvider.ExecuteNonQuery(query, new object[] { story_id });
        }

        public static int CheckChapterExist(int numchap, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "SELECT id FROM chapters WHERE numchap = @numchap AND story_id = @story_id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { numchap, story_id });
            if(data.Rows.Count > 0)
            {
                return int.Parse(data.Rows[0]["id"].ToString());
            }
            return 0;
        }

        public static int getNewId()
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            // MAX(id) is the highest existing id, not the next free one: with ids 1, 2 and 7 it
            // gives 7.
            string query = "SELECT MAX(id) FROM chapters";
            DataTable data = DataProvider.ExecuteQuery(query, null);
            if(data.Rows.Count > 0)
            {
                // MAX gives NULL on an empty table, read as 0.
                return ConfigSystem.ConvertStringToInt(data.Rows[0][0].ToString());
            }
            return 0;
        }

        public static void deleteAllChapter(int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "DELETE FROM chapters WHERE story_id = @story_id";
            DataProvider.ExecuteNonQuery(query, new object[] { story_id });
        }

        public static int getTotalWK()
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // COALESCE turns the NULL sum of a story with no chapters into 0. The story is
            // ConfigSystem._STORY_ID, not a parameter.
            string query = "SELECT COALESCE(SUM(wordcount), 0) AS total_words FROM chapters WHERE story_id = @story_id";
            return ConfigSystem.ConvertStringToInt(DataProvider.ExecuteQuery(query, new object[] { ConfigSystem._STORY_ID }).Rows[0]["total_words"].ToString(), 0);
        }

        
    }
}
