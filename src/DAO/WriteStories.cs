/*
 * Lists, creates and updates stories on the write host after pointing
 * DataProvider.CONECTION_STRING at ConfigSystem._WRITE_HOST. The stories table there uses the
 * columns chapter and updated_at, not the chapters and update_at that Stories uses on the app
 * host. GetAll maps each row through DTO_WriteStories, with the newest update first.
 */
using StoriesApplication.DTO;
using System.Collections.Generic;
using System.Data;

namespace StoriesApplication.DAO
{
    public class WriteStories
    {
        public static List<DTO_WriteStories> GetAll()
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;
            List<DTO_WriteStories> list = new List<DTO_WriteStories>();
            string query = "SELECT * FROM stories ORDER BY updated_at DESC";
            DataTable data = DataProvider.ExecuteQuery(query, null);
            foreach(DataRow row in data.Rows)
            {
                list.Add(new DTO_WriteStories(row));
            }
            return list;
        }

        public static void Insert(string name, int chapter, int wk)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;

            string query = "INSERT INTO stories(name, chapter, wordcount, created_at, updated_at) VALUES ( @name , @chapter , @wordcount , @created_at , @updated_at )";

            DataProvider.ExecuteNonQuery(query, new object[] { name, chapter, wk, ConfigSystem.CurrentDateTime(), ConfigSystem.CurrentDateTime() });
        }

        public static void UpdateNumChap(int chapter, int id)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._WRITE_HOST;

            // Only the chapter count changes; updated_at is not stamped, so the story keeps its
            // place in GetAll.
            string query = "UPDATE stories SET chapter = @chapter WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { chapter, id });
        }

        
    }
}
