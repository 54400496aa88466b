/*
 * Turns one story data row into display strings: id as an int, name, the chapter count with "
 * chapter" appended, word count through ConfigSystem.formatNumber, and the update_at column as a
 * relative age computed against the local clock when the object is built.
 */
using StoriesApplication.DAO;
using System;
using System.Data;

namespace StoriesApplication.DTO
{
    public class DTO_Stories
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Chapter { get; set; }
        public string WordCount { get; set; }
        public string Update { get; set; }

        public DTO_Stories(DataRow row)
        {
            Id = int.Parse(row["id"].ToString());
            Name = row["name"].ToString();
            Chapter = row["chapters"]?.ToString() + " chapter";
            WordCount = ConfigSystem.formatNumber(int.Parse(row["wordcount"].ToString()));

            DateTime dt_value = (DateTime)row["update_at"];
            DateTime dt_now = DateTime.Now;
            TimeSpan difference = dt_now.Subtract(dt_value);

            // This is the same cascade as the chapter rows. For example, 30 hours gives 30 rounded
            // hours, which is above 24, so it becomes Math.Round(1.25) = "1 day ago"; 20 hours
            // stays "20 hour ago".
            double i = Math.Round(difference.TotalSeconds);
            if (i < 60)
            {
                Update = i.ToString() + " second ago";
            }
            else
            {
                i = Math.Round(difference.TotalMinutes);
                Update = i.ToString() + " minute ago";
                if (i > 59)
                {
                    i = Math.Round(difference.TotalHours);
                    Update = i.ToString() + " hour ago";
                    if (i > 24)
                    {
                        i = Math.Round(difference.TotalDays);
                        Update = i.ToString() + " day ago";
                    }
                }
            }
        }
    }
}
