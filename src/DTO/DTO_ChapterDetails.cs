/*
 * Builds a chapter list entry from a data row: the id column parsed as an int, and the numchap
 * value prefixed with "Chapter ".
 */
using StoriesApplication.DAO;
using System.Data;

namespace StoriesApplication.DTO
{
    public class DTO_ChapterDetails
    {
        public int Id { get; set; }
        public string Numchap { get; set; }

        public DTO_ChapterDetails(DataRow row)
        {
            Id = int.Parse(row["id"].ToString());
            Numchap = "Chapter " + row["numchap"]?.ToString();
        }
    }
}
