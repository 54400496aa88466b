/*
 * Holds one story row from the write host, converted from a DataRow.
 */
using System.Data;

namespace StoriesApplication.DTO
{
    public class DTO_WriteStories
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Chapter { get; set; }
        public int WordCount { get; set; }

        /// <summary>
        /// Each numeric column must hold a number, since a NULL reads as an empty string and
        /// int.Parse then throws FormatException; Name is trimmed.
        /// </summary>
        public DTO_WriteStories(DataRow row)
        {
            this.Id = int.Parse(row["id"].ToString());
            this.Name = row["name"].ToString().Trim();
            this.Chapter = int.Parse(row["chapter"].ToString());
            this.WordCount = int.Parse(row["wordcount"].ToString());
        }
    }
}
