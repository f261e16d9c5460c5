#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.GameStates;
using System.Xml.Serialization;
using JumpnBounce.Statics;
#endregion

namespace JumpnBounce.SaveGame
{
    /// <summary>
    /// One play-through's scores, lives and times. It is stored as XML in SaveGame and in the high
    /// score lists, and sorts highest score first.
    /// </summary>
    public class PuzzleRun : IComparable<PuzzleRun>
    {
        //Static variable that stores the current run
        [XmlIgnore]
        public static PuzzleRun Current = null;

        #region XNA Properties

        //The current date/time
        [XmlAttribute]
        public DateTime Date = DateTime.Now;

        //Total level time for this run
        [XmlIgnore]
        public TimeSpan TotalTime = new TimeSpan(0);

        //Current level time for this run
        [XmlIgnore]
        public TimeSpan CurrentTime = new TimeSpan(0);

        //Total time based score
        [XmlAttribute]
        public int TotalTimeScore = 0;

        //Total extra score for this run
        [XmlAttribute]
        public int TotalExtrasScore = 0;

        //Total Current extras score for this run
        [XmlAttribute]
        public int CurrentExtrasScore = 0;
        //Total extra lives this run;
        [XmlAttribute]
        public int CurrentExtraLife = 0;
        //Level loaded into this run.
        [XmlAttribute]
        public int LevelsPlayed = 0;
        //Lives for this run
        [XmlAttribute]
        public int Lives = 5;

        //Last checkpoint
        public Vector2 Checkpoint = Vector2.Zero;
        //Current time based level score
        [XmlAttribute]
        public int CurrentTimeScore = 0; 

        //Gamertag of the player who made this save
        [XmlAttribute]
        public string Gamertag = "";

        /// <summary>
        /// Taken from the global mode when the run becomes current.
        /// </summary>
        [XmlAttribute]
        public bool DirectorsCut = false;

        [XmlAttribute]
        public bool HasCheckpoint = false;

        /// <summary>
        /// Copied from the global level unless the run was created with resetlevel.
        /// </summary>
        [XmlAttribute]
        public int CurrentLevel = 0;

        #endregion

        #region Derived Properties
        /// <summary>
        /// The TimeSpan fields are XmlIgnore'd; total time is round-tripped through this tick count
        /// instead (1 s = 10,000,000 ticks).
        /// </summary>
        [XmlAttribute("TotalTicks")]
        public long TotalTicks
        {
            get
            {
                return TotalTime.Ticks;
            }
            set
            {
                TotalTime = new TimeSpan(value);
            }
        }

        /// <summary>
        /// Same round trip for the current level's time.
        /// </summary>
        [XmlAttribute("CurrentTicks")]
        public long CurrentTicks
        {
            get
            {
                return CurrentTime.Ticks;
            }
            set
            {
                CurrentTime = new TimeSpan(value);
            }
        }

        //Total Score for the current run
        [XmlIgnore]
        public int TotalScore
        {
            get
            {
                // Only banked totals count. Current* scores enter this after ApplyCurrent.
                return this.TotalExtrasScore + this.TotalTimeScore;
            }
        }

        /// <summary>
        /// Returns true if this puzzle run had a high enough score to be entered into the 
        /// saved highscore list.
        /// </summary>
        [XmlIgnore]
        public bool IsHighScore
        {
            get
            {
                // A run with zero or negative score never qualifies.
                if (this.TotalScore <= 0)
                    return false; //Bad apple

                if (GlobalSettings.Instance.IsDirectorsCut)
                {
                    // With fewer than 10 entries, any positive score qualifies.
                    if (HighScoreSave.Current.DirectorsCutHighScores.Count < 10)
                    {
                        return true;
                    }
                    // Sorting first makes index 9 the lowest of the ten. This sorts the saved list
                    // as a side effect.
                    HighScoreSave.Current.DirectorsCutHighScores.Sort();
                    if (Current.TotalScore > HighScoreSave.Current.DirectorsCutHighScores[9].TotalScore)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (HighScoreSave.Current.HighScores.Count < 10)
                    {
                        return true;
                    }

                    // Same sort-then-check-index-9 rule for the normal list.
                    HighScoreSave.Current.HighScores.Sort();

                    if (PuzzleRun.Current.TotalScore > HighScoreSave.Current.HighScores[9].TotalScore)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. The guard in the main constructor means
        /// it only touches global state when both SaveGame and HighScoreSave are current.
        /// </summary>
        public PuzzleRun()
            : this(true, false, true)
        {
        }

        /// <summary>
        /// current makes this the active run, first banking the old run into the high scores if
        /// countscore is set and its score is positive. resetlevel restarts at level 0 instead of
        /// keeping the current level.
        /// </summary>
        public PuzzleRun(bool current, bool countscore, bool resetlevel)
        {
            //Check to see if the SaveGame and HighScoreSave aren't null.
            //Realize that this class will be deserialized, so we don't really
            //want the object's constructor to do any work yet.
            if (SaveGame.Current == null || HighScoreSave.Current == null)
                return;

            //If we are creating this as a new puzzle no, we should store
            //the current puzzle run if it has score
            if(current)
            {
                // The outgoing run is stored as SaveGame.LastRun whether or not it was scored.
                if (PuzzleRun.Current != null)
                {
                    //If we are storing the current score
                    if (countscore && PuzzleRun.Current.TotalScore > 0)
                    {
                        //Add the current run to the list.
                        if (GlobalSettings.Instance.IsDirectorsCut)
                        {
                            //If we don't have 10 high scores yet, we're in by default.
                            if (HighScoreSave.Current.DirectorsCutHighScores.Count < 10)
                            {
                                //Add into the high scores
                                HighScoreSave.Current.DirectorsCutHighScores.Add(PuzzleRun.Current);
                                //Resort
                                HighScoreSave.Current.DirectorsCutHighScores.Sort();
                            }
                            //If we have 10 in it, then let's compare against the 10th highscore.
                            //If we are in, take his place and resort.
                            else
                            {
                                // Sort before reading index 9. A tie does not displace the stored
                                // entry, since only a strictly greater score replaces it.
                                HighScoreSave.Current.DirectorsCutHighScores.Sort();

                                if (PuzzleRun.Current.TotalScore > HighScoreSave.Current.DirectorsCutHighScores[9].TotalScore)
                                {
                                    // Replacing index 9 keeps the list at exactly ten entries.
                                    HighScoreSave.Current.DirectorsCutHighScores[9] = PuzzleRun.Current;
                                    HighScoreSave.Current.DirectorsCutHighScores.Sort();
                                }
                            }
                        }
                        else
                        {
                            //If we don't have 10 high scores yet, we're in by default.
                            if (HighScoreSave.Current.HighScores.Count < 10)
                            {
                                //Add into the high scores;
                                HighScoreSave.Current.HighScores.Add(PuzzleRun.Current);
                                //Resort
                                HighScoreSave.Current.HighScores.Sort();
                            }
                            //If we have 10 in it, then let's compare against the 10th highscore.
                            //If we are in, take his place and resort.
                            else
                            {
                                HighScoreSave.Current.HighScores.Sort();

                                if (PuzzleRun.Current.TotalScore > HighScoreSave.Current.HighScores[9].TotalScore)
                                {
                                    // Same replace-the-lowest rule for the normal list.
                                    HighScoreSave.Current.HighScores[9] = PuzzleRun.Current;
                                    HighScoreSave.Current.HighScores.Sort();
                                }
                            }
                        }
                    }
                }
                //Store the previous run as the last run
                SaveGame.Current.LastRun = PuzzleRun.Current;

                //Set up the static member
                PuzzleRun.Current = this;
                //Set some stuff
                if (resetlevel)
                {
                    // Writes the global level, so the game restarts at 0; CurrentLevel on this run
                    // stays 0.
                    GlobalSettings.Instance.CurrentLevel = 0;                 
                }
                else
                {
                    CurrentLevel = GlobalSettings.Instance.CurrentLevel;
                }

               

                // Records which mode this run belongs to, so it is banked into the matching list
                // later.
                DirectorsCut = GlobalSettings.Instance.IsDirectorsCut;
            
            }

            //Get the player's gamertag. (not right now, WP7 doesn't support it;

            Gamertag = "Debug";
        }

        /// <summary>
        /// Banks the per-level values into the totals. Extras and extra lives are cleared
        /// afterwards; CurrentTime and CurrentTimeScore are not.
        /// </summary>
        public void ApplyCurrent(bool ApplyTimeScore)
        {
            Current.TotalTime += Current.CurrentTime;
            // With ApplyTimeScore false, the level's time still adds to TotalTime but its time
            // score is dropped.
            if (ApplyTimeScore)
            {
                PuzzleRun.Current.TotalTimeScore += PuzzleRun.Current.CurrentTimeScore;
            }
            PuzzleRun.Current.TotalExtrasScore += PuzzleRun.Current.CurrentExtrasScore;
            PuzzleRun.Current.Lives += PuzzleRun.Current.CurrentExtraLife;
            PuzzleRun.Current.CurrentExtraLife = 0;
            PuzzleRun.Current.CurrentExtrasScore = 0;
        }

        #region IComparable<PuzzleRun> Members

        /// <summary>
        /// Higher score sorts first through the negated compare. Ties put the earlier Date first,
        /// e.g. scores 500, 300, 300 sort with the older 300 ahead.
        /// </summary>
        int IComparable<PuzzleRun>.CompareTo(PuzzleRun other)
        {
            //Compare based on score, then time
            int result = -this.TotalScore.CompareTo(other.TotalScore);
            if (result == 0)
                return this.Date.CompareTo(other.Date);
            return result;
        }

        #endregion
    }
}
