/*
 * Holds the saved game record: the last PuzzleRun and an integer Code, written to and read from a
 * file as XML through XmlSerializer. Constructing an instance registers it as SaveGame.Current and
 * SaveManager.CurrentSave. This also happens during deserialisation, which uses the parameterless
 * constructor. Load and Save return false on any exception and close the stream in a finally
 * block.
 */
namespace JumpnBounce.SaveGame
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework.Storage;
    using global::JumpnBounce.Statics;
    using DeRail_2D;

    public class SaveGame
    {
        #region Properties (1) 

        /// <summary>
        /// True only when Code equals this fixed value; any other Code, including the default 0,
        /// leaves it false.
        /// </summary>
        public bool DirectorsCutUnlocked { get { return Code == 1088848108; } }
        #endregion Properties 

        #region Fields (4) 

        public static bool HasLoaded;
        [XmlIgnore]
        public static SaveGame Current;
        public PuzzleRun LastRun;
        /// <summary>
        /// A public field, so it is written to and read from the XML along with LastRun.
        /// </summary>
        public int Code;

        #endregion Fields

        #region Constructors (1) 

        /// <summary>
        /// The parameterless constructor also lets XmlSerializer create instances, and every
        /// instance created here becomes the current save.
        /// </summary>
        public SaveGame()
        {
            Current = this;
            SaveManager.CurrentSave = this;
        }

        #endregion Constructors 

        #region Methods (3) 

        public static bool Load(string filename)
        {
            FileStream stream = null;
            try
            {
                if (File.Exists(filename))
                {
                    stream = File.OpenRead(filename);
                    XmlSerializer serial = new XmlSerializer(typeof(SaveGame));
                    // A failure while reading throws and is caught below, so the method returns
                    // false and HasLoaded stays unchanged.
                    Current = serial.Deserialize(stream) as SaveGame;

                    // The stored run becomes current only if it exists and has Lives of 0 or more;
                    // for example, Lives -1 leaves PuzzleRun.Current untouched.
                    if (Current.LastRun != null && Current.LastRun.Lives >= 0)
                    {
                        PuzzleRun.Current = Current.LastRun;
                    }

                    HasLoaded = true;
                    return true;
                }
                // A missing file returns false without creating a SaveGame; SaveManager.Load then
                // builds a new one.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        public bool Save(string filename)
        {
            FileStream stream = null;
            try
            {
                // File.Create overwrites any existing file at this path before serialising.
                stream = File.Create(filename);
                XmlSerializer serial = new XmlSerializer(typeof(SaveGame));

                // An existing LastRun is kept as it is; the current run is copied in only when
                // none is stored yet.
                if (LastRun == null && PuzzleRun.Current != null)
                {
                    LastRun = PuzzleRun.Current;
                }

                serial.Serialize(stream, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        public static bool SaveCurrent(string filename)
        {
            // Returns false when no save is current, without touching the file.
            return Current != null ? Current.Save(filename) : false;
        }

        #endregion Methods 
    }
}
