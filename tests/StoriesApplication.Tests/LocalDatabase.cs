using StoriesApplication.DAO;
using System;
using System.IO;
using System.Text.Json;
using Xunit;

// Every DAO call sets the one static DataProvider.CONECTION_STRING, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StoriesApplication.Tests
{
    /// <summary>
    /// Points the program at the local MariaDB that tests/run.sh prepares, the way the program
    /// does itself: an app.cnf read by ConfigSystem.LoadConfig.
    /// </summary>
    public static class LocalDatabase
    {
        public const string AppHost = "Server=127.0.0.1;Database=apptruyen_wpf;UId=storiesapp;Pwd=storiesapp;port=3306;Pooling=false;Character Set=utf8";
        public const string WriteHost = "Server=127.0.0.1;Database=apptruyen;UId=storiesapp;Pwd=storiesapp;port=3306;Pooling=false;Character Set=utf8";

        public static void Use()
        {
            File.WriteAllText("app.cnf", JsonSerializer.Serialize(new ConfigApplication
            {
                STR_CONNECTION = AppHost,
                WRITE_HOST = WriteHost,
                EDITOR_MARGIN = "0 0 0 0",
                EDITOR_PADDING = "10 4 10 4"
            }));
            ConfigSystem.LoadConfig();
        }

        /// <summary>A name no other test run has used.</summary>
        public static string NewName(string prefix) => prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>Adds a story as the add-story dialog does and returns its id.</summary>
        public static int NewStory(string prefix = "Story")
        {
            Stories.Insert(NewName(prefix));
            return Stories.getNewId();
        }

        /// <summary>Adds chapters 1..N with these names, as the add-chapter dialog does at the end.</summary>
        public static void AddChapters(int story_id, params string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                Chapters.Insert(i + 1, names[i], story_id);
            }
        }
    }
}
