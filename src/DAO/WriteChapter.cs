/*
 * Reads and writes chapters on the write host, pointing the shared DataProvider.CONECTION_STRING
 * at ConfigSystem._WRITE_HOST before each query. CheckChapter finds a chapter's id by number and
 * story, and Insert or Update write a chapter. getIdAllChapter and getChapter read chapters back
 * by story and by id.
 */
using System;
using System.Data;

namespace StoriesApplication.DAO
{
    public class WriteChapter
    {
        public static int CheckChapter(int numchap, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;
            string query = "SELECT id FROM chapters WHERE numchap = @numchap AND story_id = @story_id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { numchap, story_id });
            // A missing chapter gives -1 here, where the app-host lookups in Chapters give 0.
            if( data.Rows.Count > 0)
            {
                return Convert.ToInt32(data.Rows[0]["id"]);
            }
            return -1;
        }

        public static void Insert(int numchap, string name, string content, int wordcount, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;
            string query = "INSERT INTO chapters(numchap, name, content, wordcount, story_id, created_at, updated_at) VALUES ( @numchap , @name , @content , @wordcount , @story_id , @created_at , @updated_at )";
            // created_at and updated_at each take their own CurrentDateTime call on insert; Update
            // below changes only updated_at and keeps created_at.
            DataProvider.ExecuteNonQuery(query, new object[] { numchap, name, content, wordcount, story_id, ConfigSystem.CurrentDateTime(), ConfigSystem.CurrentDateTime() });
        }

        public static void Update(int numchap, string name, string content, int wordcount, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;
            string query = "UPDATE chapters SET numchap = @numchap , name = @name , content = @content , wordcount = @wordcount , updated_at = @updated_at WHERE id = @id";
            DataProvider.ExecuteNonQuery(query, new object[] { numchap, name, content, wordcount, ConfigSystem.CurrentDateTime(), id });
        }

        public static DataTable getIdAllChapter(int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;
            // Ids come with the highest chapter number first.
            string query = "SELECT id FROM chapters WHERE story_id = @story_id ORDER BY numchap DESC";
            return DataProvider.ExecuteQuery(query, new object[] { story_id });
        }

        public static DataRow getChapter(int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;
            string query = "SELECT numchap, name, content, wordcount FROM chapters WHERE id = @id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { id });
            // Returns null rather than throwing when the id has no row, so callers must check for
            // null before reading columns.
            if( data.Rows.Count > 0)
            {
                return data.Rows[0];
            }
            return null;
        }
    }
}
