/*
 * Holds the game's tunable values and level lists in one static Instance. LoadSettings replaces
 * that instance with the XML in GlobalSettings.txt when the file exists, and otherwise the field
 * defaults stay. CurrentLevel and IsDirectorsCut are left out of the XML. They come from
 * GetFromSave or NextLevel, and together they choose what CurrentLevelName returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace JumpnBounce.Statics
{
	public class GlobalSettings
	{
		#region Variables
        public int Checkpoint_Points;
		public string LevelName = "Level2";
        [System.Xml.Serialization.XmlIgnore]
		public int CurrentLevel = 0;
        [System.Xml.Serialization.XmlIgnore]
        public bool IsDirectorsCut = false;
		public float JumpAbility = 12.5f;
        public float DoubleJumpAbility = 12.5f;
		public float SmashForce = 14f;
		public float Speed = 4;
		public float DeathDelay = 1.5f;
		/// <summary>
		/// JumpnBounce.LoadContent multiplies this by 60 before assigning it to Physics.gravity.
		/// </summary>
		public float Gravity = 25;
		public float Enemy1Speed = 1;
        public float Enemy2Speed = 1;
        public int ExtraPointsValue_1 = 100;
        public int ExtraPointsValue_2 = 300;
        public int ExtraPointsValue_3 = 500;
        public int ExtraPointsValue_4 = 800;
        public int ExtraPointsValue_5 = 1000;
        public int BreakBlock_Points = 50;
        public int ExtraBall_Points = 50;
        public float FadeOutTime = 1f;
        public float SplatFadeTime = 1f;

		/// <summary>
		/// Ordered level names for the normal run. DirectorsCut is used in its place whenever
		/// IsDirectorsCut is set.
		/// </summary>
		public List<string> Levels = new List<string>();
        public List<string> DirectorsCut = new List<string>();

		public Rectangle PlayerBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
		public Rectangle HorizontalBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
		public Rectangle VerticalBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
		public Rectangle PlatformBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
		public Rectangle InvisibleBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
        public Rectangle GoalBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);

        public Vector2 ButtonSize = new Vector2(202f, 34f);

		[System.Xml.Serialization.XmlIgnore]
		public static GlobalSettings Instance = new GlobalSettings();
		#endregion
		#region Properties
		public string CurrentLevelName
		{
			get
			{
                // Reads from whichever list IsDirectorsCut selects and falls back to LevelName
                // when CurrentLevel lies outside it. Example: with three entries and CurrentLevel
                // 3, it returns LevelName, which is 'Level2' by default.
                if (CurrentLevel >= 0 &&
                    CurrentLevel < (IsDirectorsCut ? DirectorsCut.Count : Levels.Count))
                    if(!IsDirectorsCut)
					    return Levels[CurrentLevel];
                    else
                    return DirectorsCut[CurrentLevel];
                return LevelName;
			}
		}
		
        public string PreviousLevelName
        {
            get
            {
                // Same lookup one index back; at CurrentLevel 0 the index is -1, so LevelName is
                // returned.
                if (CurrentLevel - 1 >= 0 &&
                    CurrentLevel - 1 < (IsDirectorsCut ? DirectorsCut.Count : Levels.Count))
                    if (!IsDirectorsCut)
                        return Levels[CurrentLevel - 1];
                    else
                        return DirectorsCut[CurrentLevel - 1];
                return LevelName;
            }
        }
        #endregion
        #region Methods

        public bool NextLevel()
        {
            // Advances only when the active list has a next entry. With three levels and
            // CurrentLevel 2 it returns false and leaves the level unchanged.
            if (CurrentLevel + 1 < (IsDirectorsCut ? DirectorsCut.Count : Levels.Count))
            {
                CurrentLevel++;
                return true;
            }
            else
                return false;
        }

        public void GetFromSave()
        {
            // Without a recorded last run, the current level and the Director's Cut flag keep
            // their values.
            if (SaveGame.SaveGame.Current.LastRun == null)
                return;
            CurrentLevel = SaveGame.SaveGame.Current.LastRun.CurrentLevel;
            IsDirectorsCut = SaveGame.SaveGame.Current.LastRun.DirectorsCut;
        }

		public static void LoadSettings()
		{
            // Without the file the defaults remain. A malformed file lets the deserializer's
            // exception escape, and Instance is replaced only when deserialization succeeds.
            if (System.IO.File.Exists("GlobalSettings.txt"))
            {
                using System.IO.FileStream fs = System.IO.File.OpenRead("GlobalSettings.txt");
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(GlobalSettings));
                Instance = (GlobalSettings)xs.Deserialize(fs);
                fs.Close();
            }
        }

        public void SaveSettings()
        {
        }
        #endregion
    }

}
