/*
 * Checks how a finished PuzzleRun enters the saved top-ten tables, how runs are ordered, when a
 * run counts as a high score, how a level's results are added to the run, and how GlobalSettings
 * picks level names and advances through the active level list. Runs are built with only an extras
 * score and a date, and these tests drive the shared statics GlobalSettings.Instance and
 * PuzzleRun.Current directly. The helpers replace those statics and make a fresh SaveGame and
 * HighScoreSave, so each test starts from known tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using Xunit;

namespace Tests
{
    /// <summary>PuzzleRun's high-score table and GlobalSettings' level list (jobs 9, 11-15).</summary>
    public class RunRuleTests
    {
        /// <summary>
        /// Only the extras score and the date are set. minutesAgo moves the date back, which is how
        /// the tie-break test makes one run older than another with the same score.
        /// </summary>
        private static PuzzleRun Run(int score, int minutesAgo = 0)
        {
            PuzzleRun run = new PuzzleRun(false, false, false);
            run.TotalExtrasScore = score;
            run.Date = DateTime.Now.AddMinutes(-minutesAgo);
            return run;
        }

        /// <summary>
        /// The SaveGame is constructed only for what its constructor does, and its reference is
        /// thrown away. The table for the chosen edition is filled with scores 100, 200 up to
        /// tableSize * 100, so a full table runs from 100 to 1000.
        /// </summary>
        private static HighScoreSave FreshSaves(bool directorsCut, int tableSize)
        {
            GlobalSettings.Instance = new GlobalSettings();
            GlobalSettings.Instance.IsDirectorsCut = directorsCut;
            new SaveGame();
            HighScoreSave saves = new HighScoreSave();
            List<PuzzleRun> table = directorsCut ? saves.DirectorsCutHighScores : saves.HighScores;
            for (int i = 1; i <= tableSize; i++)
                table.Add(Run(i * 100));
            return saves;
        }

        /// <summary>
        /// With a full table of 100 to 1000, a run of 550 displaces an entry and the count stays at
        /// 10, while 50 is too low. With three entries, even 50 enters and the table grows to 4.
        /// </summary>
        [Theory]
        [InlineData(false, 3, 50, true)]
        [InlineData(false, 10, 550, true)]
        [InlineData(false, 10, 50, false)]
        [InlineData(true, 10, 550, true)]
        public void NewRun_EntersFinishedRunIntoTopTen_InScoreOrder(bool directorsCut, int tableSize, int score, bool enters)
        {
            HighScoreSave saves = FreshSaves(directorsCut, tableSize);
            PuzzleRun finished = Run(score);
            PuzzleRun.Current = finished;

            // The test expects that starting a new run with these flags makes it Current, files
            // the previous run into the table and keeps it as the save's LastRun.
            PuzzleRun next = new PuzzleRun(true, true, true);

            List<PuzzleRun> table = directorsCut ? saves.DirectorsCutHighScores : saves.HighScores;
            Assert.Equal(Math.Min(tableSize + 1, 10), table.Count);
            Assert.Equal(enters, table.Contains(finished));
            Assert.Equal(table.Select(r => r.TotalScore).OrderByDescending(s => s), table.Select(r => r.TotalScore));
            Assert.Same(next, PuzzleRun.Current);
            Assert.Same(finished, SaveGame.Current.LastRun);
        }

        [Fact]
        public void HighScoreOrder_EqualScores_EarlierRunFirst()
        {
            // older is dated ten minutes before newer, so on equal scores of 300 the earlier run
            // sorts first, and the 400 run stays ahead of both.
            PuzzleRun older = Run(300, 10), newer = Run(300), best = Run(400);
            List<PuzzleRun> table = new List<PuzzleRun> { newer, older, best };

            table.Sort();

            Assert.Equal(new[] { best, older, newer }, table);
        }

        /// <summary>
        /// A score of 0 fails even when there is room in the table. On a full table of 100 to 1000,
        /// 1001 qualifies, but 100 ties the lowest entry and does not.
        /// </summary>
        [Theory]
        [InlineData(3, 0, false)]
        [InlineData(3, 10, true)]
        [InlineData(10, 1001, true)]
        [InlineData(10, 100, false)]
        public void IsHighScore_NeedsAScoreAndAPlaceInTheTopTen(int tableSize, int score, bool expected)
        {
            FreshSaves(false, tableSize);
            PuzzleRun.Current = Run(score);

            Assert.Equal(expected, PuzzleRun.Current.IsHighScore);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ApplyCurrent_AddsLevelResultsToTheRun(bool applyTimeScore)
        {
            PuzzleRun run = new PuzzleRun(false, false, false)
            {
                TotalTime = TimeSpan.FromSeconds(60), CurrentTime = TimeSpan.FromSeconds(30),
                TotalTimeScore = 1000, CurrentTimeScore = 200,
                TotalExtrasScore = 500, CurrentExtrasScore = 50,
                Lives = 3, CurrentExtraLife = 2
            };
            PuzzleRun.Current = run;

            // Worked numbers: 60 + 30 s gives 90 s, 500 + 50 gives 550, and 3 + 2 lives give 5.
            // The time score goes from 1000 to 1200 only when applyTimeScore is true, and the
            // per-level extras and extra life go back to 0.
            run.ApplyCurrent(applyTimeScore);

            Assert.Equal(TimeSpan.FromSeconds(90), run.TotalTime);
            Assert.Equal(applyTimeScore ? 1200 : 1000, run.TotalTimeScore);
            Assert.Equal(550, run.TotalExtrasScore);
            Assert.Equal(5, run.Lives);
            Assert.Equal(0, run.CurrentExtrasScore);
            Assert.Equal(0, run.CurrentExtraLife);
        }

        /// <summary>
        /// Three normal levels and two Director's Cut levels. LevelName is the name that is
        /// expected whenever an index falls outside the active list.
        /// </summary>
        private static GlobalSettings Settings(bool directorsCut, int level)
        {
            GlobalSettings settings = new GlobalSettings { LevelName = "Fallback", IsDirectorsCut = directorsCut, CurrentLevel = level };
            settings.Levels.AddRange(new[] { "L1", "L2", "L3" });
            settings.DirectorsCut.AddRange(new[] { "D1", "D2" });
            return settings;
        }

        /// <summary>
        /// Level 3 is past the three normal levels and level 2 is past the two Director's Cut
        /// levels, so the current name falls back. At level 0 the previous name falls back.
        /// </summary>
        [Theory]
        [InlineData(false, 0, "L1", "Fallback")]
        [InlineData(false, 2, "L3", "L2")]
        [InlineData(false, 3, "Fallback", "L3")]
        [InlineData(true, 1, "D2", "D1")]
        [InlineData(true, 2, "Fallback", "D2")]
        public void LevelNames_ComeFromTheActiveList(bool directorsCut, int level, string current, string previous)
        {
            GlobalSettings settings = Settings(directorsCut, level);

            Assert.Equal(current, settings.CurrentLevelName);
            Assert.Equal(previous, settings.PreviousLevelName);
        }

        /// <summary>
        /// NextLevel returns true and steps forward only when a later level exists. Index 2 is the
        /// last of the three normal levels, and index 1 is the last of the two Director's Cut
        /// levels.
        /// </summary>
        [Theory]
        [InlineData(false, 0, true, 1)]
        [InlineData(false, 2, false, 2)]
        [InlineData(true, 0, true, 1)]
        [InlineData(true, 1, false, 1)]
        public void NextLevel_StopsAtTheLastLevelOfTheActiveList(bool directorsCut, int level, bool advanced, int after)
        {
            GlobalSettings settings = Settings(directorsCut, level);

            Assert.Equal(advanced, settings.NextLevel());
            Assert.Equal(after, settings.CurrentLevel);
        }
    }
}
