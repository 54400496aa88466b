/*
 * Reads and writes rows of the chapter_detail table on the app host, each row tied to a chapter_id
 * and a story_id. Every method first points the shared DataProvider.CONECTION_STRING at
 * ConfigSystem._APP_HOST, because the write-host classes repoint that same static setting, and a
 * query would otherwise run against whichever host was set last.
 */
using StoriesApplication.DTO;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;

namespace StoriesApplication.DAO
{
    public class ChapterDetails
    {
        
        public static void insert(int numchap, string content, int chapter_id, int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "INSERT INTO chapter_detail(numchap, content, chapter_id, story_id, created_at) VALUES ( @numchap , @content , @chapter_id , @story_id , @created_at )";
            // created_at is stamped here, and getAllByChapterId sorts on it.
            DataProvider.ExecuteNonQuery(query, new object[] { numchap, content, chapter_id, story_id, ConfigSystem.CurrentDateTime() });
        }

        public static string getContentById(int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "SELECT content FROM chapter_detail WHERE id = @id";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { id });
            // The id must exist: with no matching row, Rows[0] throws.
            return data.Rows[0]["content"].ToString();
        }

        public static List<DTO_ChapterDetails> getAllByChapterId(int chapter_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            List<DTO_ChapterDetails> list = new List<DTO_ChapterDetails>();
            // Only id and numchap are selected, newest created_at first, so DTO_ChapterDetails is
            // built from these two columns.
            string query = "SELECT id, numchap FROM chapter_detail WHERE chapter_id = @chapter_id ORDER BY created_at DESC";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { chapter_id });
            foreach(DataRow row in data.Rows)
            {
                DTO_ChapterDetails dto = new DTO_ChapterDetails(row);
                list.Add(dto);
            }
            return list;
        }

        public static void deleteChapter(int chapter_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            // Removes every detail row of the chapter; deleteStory below does the same across a
            // whole story.
            string query = "DELETE FROM chapter_detail WHERE chapter_id = @chapter_id";
            DataProvider.ExecuteNonQuery(query, new object[] { chapter_id });
        }

        public static void deleteStory(int story_id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;
            string query = "DELETE FROM chapter_detail WHERE story_id = @story_id";
            DataProvider.ExecuteNonQuery(query, new object[] { story_id });
        }
    }
}
