/*
 * Holds two high score lists and reads and writes them as XML. Every constructed instance becomes
 * Current and is registered with SaveManager, including the one the serializer creates during
 * Load. Load then assigns the deserialized object to Current again. Save and Load report failure
 * as false instead of throwing.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using DeRail_2D.Components.GameStates;

using Microsoft.Xna.Framework;

namespace JumpnBounce.SaveGame
{
    public class HighScoreSave
    {
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public static HighScoreSave Current;

        /// <summary>
        /// Capacity 10 only presets storage; it does not limit the number of entries.
        /// </summary>
        public System.Collections.Generic.List<PuzzleRun> HighScores = new System.Collections.Generic.List<PuzzleRun>(10);
        public System.Collections.Generic.List<PuzzleRun> DirectorsCutHighScores = new System.Collections.Generic.List<PuzzleRun>(10);

        public HighScoreSave()
        {
            Current = this;
            SaveManager.CurrentHighScores = this;
        }

        /// <summary>
        /// Deserializes an xml file into Current.
        /// </summary>
        /// <param name="filename">Filename to load from.</param>
        /// <returns>Wether loading succeeded.</returns>
        public static bool Load(string filename)
        {
            FileStream fs = null;

            try
            {
                // A missing file returns false without changing Current.
                if (File.Exists(filename))
                {
                    fs = File.OpenRead(filename);
                    Type[] types = new Type[1];
                    types[0] = typeof(PuzzleRun);
                    // PuzzleRun is passed as an extra known type for the list entries.
                    XmlSerializer xmls = new XmlSerializer(typeof(HighScoreSave), types);
                    Current = (HighScoreSave)xmls.Deserialize(fs);

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                // Any read or parse error is reported as false. Current may already have been
                // replaced by the instance the serializer was building.
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Serializes this instance to an xml file.
        /// </summary>
        /// <param name="filename">Filname to save to.</param>
        /// <returns>Wether saving succeeded.</returns>
        public bool Save(string filename)
        {
            FileStream fs = null;

            try
            {
                // File.Create truncates an existing file, so a failure while writing can leave it
                // incomplete.
                fs = File.Create(filename);
                XmlSerializer xmls = new XmlSerializer(typeof(HighScoreSave));
                xmls.Serialize(fs, this);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        public static bool SaveCurrent(string filename)
        {
            // Returns false when no instance exists yet.
            if (Current == null) return false;
            return Current.Save(filename);
        }
    }
}
