/*
 * Holds an update record read from a data row: id, version, and the messs column as the message.
 * The parameterless constructor leaves Id at 0 and both strings null.
 */
using System;
using System.Data;

namespace StoriesApplication.DTO
{
    public class DTO_CheckForUpdate
    {
        public int Id { get; set; } = 0;
        public string Version { get; set; }
        public string Message { get; set; }

        public DTO_CheckForUpdate() { }

        public DTO_CheckForUpdate(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            Version = row["version"].ToString();
            Message = row["messs"].ToString();
        }
    }
}
