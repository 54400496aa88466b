/*
 * Holds the settings that ConfigSystem.SaveConfig writes to app.cnf as indented JSON and that
 * LoadConfig reads back, with one property for each persisted static field of ConfigSystem. A
 * property missing from the file keeps its initializer value here, or null or zero if it has none.
 */
namespace StoriesApplication
{
    public class ConfigApplication
    {
        public string USER { get; set; }
        /// <summary>
        /// Holds the base64 output of ConfigSystem.ProtectText rather than the password as typed.
        /// </summary>
        public string PASS { get; set; }
        public int IS_SCROLL { get; set; }
        public double FONT_SIZE { get; set; } = 20;

        public double EDITOR_WIDTH { get; set; }
        public double EDITOR_HEIGHT { get; set; }
        public int RESIZE_FORM { get; set; }

        public string TEXT_ALIGNMENT { get; set; }
        /// <summary>
        /// LoadConfig copies this value into both ConfigSystem._APP_HOST and
        /// DataProvider.CONECTION_STRING.
        /// </summary>
        public string STR_CONNECTION { get; set; } = "Server=203.0.113.10;Database=apptruyen_wpf;UId=apptruyen_wpf;Pwd=YOUR_DB_PASSWORD;port=3306;Pooling=false;Character Set=utf8";
        public string EDITOR_MARGIN { get; set; }

        public string EDITOR_PADDING { get; set; }
        public int EDITOR_TIMESAVE { get; set; }

        /// <summary>
        /// Maps to ConfigSystem._CHECK_FOR_UPDATE.
        /// </summary>
        public int UPDATE { get; set; }

        public string LAST_USED_DIRECTORY { get; set; }

        public string VERSION { get; set; }

        /// <summary>
        /// Maps to ConfigSystem.THREAD_SLEEP, which has a single underscore.
        /// </summary>
        public int THREAD__SLEEP { get; set; } = 0;

        /// <summary>
        /// LoadConfig treats a stored 0 as absent and uses 22 instead.
        /// </summary>
        public int PARAGRAPH_BOTTOM { get; set; } = 22;

        public string WRITE_HOST { get; set; } = "Server=203.0.113.10;Database=apptruyen;UId=apptruyen;Pwd=YOUR_DB_PASSWORD;port=3306;Pooling=false;Character Set=utf8";

        public string MODEL_NAME { get; set; } = "gemini-2.5-flash-preview-04-17";

        public string API_KEY { get; set; } = "YOUR_GEMINI_API_KEY";

        public string CHATGPT_API_KEY { get; set; } = "YOUR_OPENAI_API_KEY";
        public string CHATGPT_MODEL_NAME { get; set; } = "gpt-3.5-turbo-16k-0613";
    }
}
