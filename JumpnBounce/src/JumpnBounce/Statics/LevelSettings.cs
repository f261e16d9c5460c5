/*
 * Holds the current level's settings in static fields and fills them from an XML file named after
 * the level. Load deserializes into the nested serializable class and copies its fields across.
 * StartPosition and GoalPosition are not part of that class, so Load never changes them.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace JumpnBounce.Statics
{
    public class LevelSettings
    {
        public static Vector2   StartPosition   = new Vector2(0f, 0f);
        public static Vector2   GoalPosition    = Vector2.Zero;
        public static Vector2   ViewportStart   = new Vector2(0f, 0f);
        public static Vector2   ViewportMinimum = new Vector2(0f, 0f);
        public static Vector2   ViewportMaximum = new Vector2(0f, 40f);
        public static Vector2   ViewportPadding = new Vector2(100f, 100f);
        public static string    BackgroundImage = "";
        public static Vector3   BackgroundColor = Vector3.Zero;
        public static float     StartDelay      = 1f;
        public static int       TargetScore     = 200;
        public static float     ScorePerSecond  = 1f;
        public static string    MusicCue        = "";

        /// <summary>
        /// XmlSerializer fills this plain class from the file. Any field left out of the XML keeps
        /// the default written here, so a partial file resets the missing statics to these defaults
        /// rather than keeping the previous level's values.
        /// </summary>
        public class SerializableLevelSettings
        {
            public Vector2 ViewportStart = new Vector2(0f, 0f);
            public Vector2 ViewportMinimum = new Vector2(0f, 0f);
            public Vector2 ViewportMaximum = new Vector2(0f, 40f);
            public Vector2 ViewportPadding = new Vector2(100f, 100f);
            public string BackgroundImage = "";
            public Vector3 BackgroundColor = Vector3.Zero;
            public float StartDelay = 1f;
            public int TargetScore = 200;
            public float ScorePerSecond = 1f;
            public string MusicCue = "";
        }

        public static bool Load(string levelname)
        {
            // When the file is missing, nothing is changed and the caller gets false.
            if (File.Exists("Content/Maps/" + levelname + ".txt"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SerializableLevelSettings));
                using Stream reader = File.OpenRead("Content/Maps/" + levelname + ".txt");
                XmlReaderSettings settings = new XmlReaderSettings();
                // With no resolver, the reader does not fetch external resources such as DTDs
                // referenced by the file.
                settings.XmlResolver = null;
                using XmlReader xmlReader = XmlReader.Create(reader, settings);
                // Malformed XML makes Deserialize throw before any static field is changed.
                SerializableLevelSettings data = (SerializableLevelSettings)serializer.Deserialize(xmlReader);
                reader.Close();

                // Every serialized field is copied, so after a successful load all ten of them
                // match the file or its defaults.
                ViewportStart = data.ViewportStart;
                ViewportPadding = data.ViewportPadding;
                ViewportMinimum = data.ViewportMinimum;
                ViewportMaximum = data.ViewportMaximum;
                BackgroundImage = data.BackgroundImage;
                BackgroundColor = data.BackgroundColor;
                StartDelay      = data.StartDelay;
                TargetScore     = data.TargetScore;
                ScorePerSecond  = data.ScorePerSecond;
                MusicCue        = data.MusicCue;

                return true;
            }

            return false;
        }

        public static bool Save(string levelname)
        {

            return false;
        }
    }
}
