/*
 * Turns one chapter data row into display strings: id parsed as an int, numchap prefixed with
 * "Chapter ", name as the title, word count through ConfigSystem.formatNumber, and updated_at as a
 * relative age. The age is measured against the local clock when the object is built and is not
 * refreshed afterwards.
 */
using StoriesApplication.DAO;
using System;
using System.Data;

namespace StoriesApplication.DTO
{
    public class DTO_Chapters
    {
        public int Id { get; set; }
        public string Numchap { get; set; }
        public string Title { get; set; }
        public string WordCount { get; set; }
        public string Update { get; set; }

        public DTO_Chapters(DataRow row)
        {
            Id = int.Parse(row["id"].ToString());
            Numchap = "Chapter " + row["numchap"]?.ToString();
            Title = row["name"].ToString();
            WordCount = ConfigSystem.formatNumber(int.Parse(row["wordcount"].ToString()));

            DateTime dt_value = (DateTime)row["updated_at"];
            DateTime dt_now = DateTime.Now;
            TimeSpan difference = dt_now.Subtract(dt_value);

            // Each unit is rounded on its own. For example, 90 minutes is 5400 seconds, so the
            // first test fails; 90 minutes is above 59, and Math.Round(1.5 hours) gives "2 hour
            // ago". Days start only above 24 rounded hours.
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
