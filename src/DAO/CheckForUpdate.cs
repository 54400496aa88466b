/*
 * Reads and writes the c_update table on the app host, which holds a version string and a message
 * in the column named messs. CheckForUpdateAvailable returns the first row as a
 * DTO_CheckForUpdate, and Insert and Update write a row's version and message.
 */
using StoriesApplication.DTO;
using System;
using System.Data;

namespace StoriesApplication.DAO
{
    public class CheckForUpdate
    {
        public static DTO_CheckForUpdate CheckForUpdateAvailable()
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            DTO_CheckForUpdate dto = new DTO_CheckForUpdate();
            // LIMIT 0, 1 keeps at most one row, so the loop runs once or not at all; with an empty
            // table, the returned DTO keeps its default values.
            string query = "SELECT * FROM c_update LIMIT 0, 1";
            DataTable data = DataProvider.ExecuteQuery(query, null);
            foreach( DataRow row in data.Rows)
            {
                dto.Id = Convert.ToInt32(row["id"]);
                dto.Version = row["version"].ToString();
                dto.Message = row["messs"].ToString();
            }

            return dto;
        }

        public static void Insert(string version, string mess)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "INSERT INTO c_update(version, messs) VALUES ( @version , @messs )";

            DataProvider.ExecuteNonQuery(query, new object[] { version, mess });
        }

        public static void Update(int id, string version, string mess)
        {
            DataProvider.CONECTION_STRING = ConfigSystem._APP_HOST;

            string query = "UPDATE c_update SET version = @version , messs = @messs WHERE id = @id";

            DataProvider.ExecuteNonQuery(query, new object[] { version, mess, id });
        }

        



    }
}
