/*
 * Plays the shipped levels through the real update loop. Play starts a level from a main-menu
 * button name, with an optional level index. The tests then hold or press keys, Step the game by
 * seconds or frames, place the player with Touch, and assert on positions, velocities, scores and
 * GUI captions. Find and Count read the current state's ObjectManager, so they see the level
 * loaded now. Y grows downward, so a negative vertical velocity points up, which the jump and stop
 * tests rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using JumpnBounce;
using JumpnBounce.Objects;
using JumpnBounce.Objects.Enemies;
using JumpnBounce.Objects.Pickups;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Tilesets;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    /// <summary>Playing (jobs 5-10): the shipped levels through PuzzleState as GUIFactory starts them, updated through the game.</summary>
    public class PlayJobTests
    {
        /// <summary>
        /// Looked up afresh on each read instead of cached.
        /// </summary>
        private static PlayerObject Player { get { return Find<PlayerObject>(); } }

        private static int Count<T>() { return GameState.Current.ObjectManager.Objects.OfType<T>().Count(); }

        [Fact]
        public void NewGame_LoadsLevel1WithItsObjects_AndShowsTheHud() => Run(() =>
        {
            Play("btnNewGame");
            Frame();
            // CurrentLevel is zero-based: level 0 is named Level1 and shown as "1" on the HUD. A
            // new run starts with 5 lives.
            Assert.Equal(("Level1", 0, 5), (GameState.Current.Name, GlobalSettings.Instance.CurrentLevel, PuzzleRun.Current.Lives));
            // Exact object counts of the shipped Level1; editing that level's map changes them.
            Assert.Equal((117, 1, 2, 1, 1, 1), (Count<WorldObject>(), Count<HorizontalEnemy>(), Count<ExtraPoints>(), Count<BreakableBlock>(), Count<Checkpoint>(), Count<LevelEnd>()));
            Assert.Equal(LevelSettings.StartPosition.X, Player.Position.X);
            Assert.Equal(("HUD", "1", "5"), (GUI.Current.Name, Caption("lblLevel"), Caption("lblLives")));
            // Time reads mm:ss.hh and must still be under 10 seconds after loading; the score is
            // padded to seven digits.
            Assert.Matches(@"^00:0\d\.\d\d$", Caption("lblTime"));
            Assert.Matches(@"^\d{7}$", Caption("lblScore"));
        });

        [Fact]
        public void ObjectExtractor_ReportsAnObjectLayerThatCannotBeExtractedOrSpawned() => Run(() =>
        {
            // A one-tile map with a WorldObjects layer, paired with an object tileset whose Name
            // is null; ExtractObjects and SpawnObjects must both reject it with Exception.
            Tilemap map = new Tilemap(new Vector2(16, 16), new Rectangle(0, 0, 1280, 720));
            map.AddLayer(new Tileset("WorldObjects", null));
            map.setTile(0, 0, new Vector2(32, 32));
            List<Tileset> tilesets = new List<Tileset>();
            List<WOTileset> objectTilesets = new List<WOTileset> { new WOTileset { Name = null } };
            List<WOTileLayer> layers = new List<WOTileLayer> { new WOTileLayer(TestGame.Game, map.GetLayer(0)) };

            Assert.Throws<Exception>(() => ObjectExtractor.ExtractObjects(ref map, ref tilesets, ref objectTilesets));
            Assert.Throws<Exception>(() => ObjectExtractor.SpawnObjects(ref objectTilesets, ref layers));
        });

        [Fact]
        public void Player_BouncesByItself_MovesRight_DoubleJumpsOncePerBounce_AndSmashes() => Run(() =>
        {
            Play("btnNewGame");
            PlayerObject player = Player;
            float x = player.Position.X, top = float.MaxValue, bottom = float.MinValue;
            // Holding Right for 0.5 s must move the player 110 to 130 px, about 220 to 260 px per
            // second.
            Hold(true, Keys.Right);
            Step(0.5f);
            Hold(false, Keys.Right);
            Assert.InRange(player.Position.X - x, 110, 130);
            // 80 frames at 60 per second cover about 1.33 s with no input. The smallest and
            // largest Y show the ball bouncing by itself between about 100 to 130 and 290 to 298.
            for (int i = 0; i < 80; i++, Step(1 / 60f))
                (top, bottom) = (Math.Min(top, player.Position.Y), Math.Max(bottom, player.Position.Y));
            Assert.InRange(top, 100, 130);
            Assert.InRange(bottom, 290, 298);
            // Enter maps to A; the first press in the air double-jumps with an upward speed above
            // 700.
            Press(Keys.Enter, true);
            Assert.True(player.DoubleJumped && player.Velocity.Y < -700);
            Step(0.1f);
            // A second press 0.1 s later must not jump again: vertical velocity stays above -650,
            // weaker than the first jump's -700.
            Press(Keys.Enter, true);
            Assert.True(player.Velocity.Y > -650);
            // X maps to B and starts a smash, which drives the ball down faster than 800.
            Press(Keys.X, true);
            Assert.True(player.Smashing && player.Velocity.Y > 800);
        });

        /// <summary>
        /// Rows: pushing left from (60, 150) stops at x 24 and right from (580, 150) at x 616;
        /// launching up at -750 from (300, 60) stops at y 24, and falling at 600 from (300, 200)
        /// stops at y 296.
        /// </summary>
        [Theory]
        [InlineData(60, 150, Keys.Left, 0, 24)]
        [InlineData(580, 150, Keys.Right, 0, 616)]
        [InlineData(300, 60, Keys.None, -750, 24)]
        [InlineData(300, 200, Keys.None, 600, 296)]
        public void Player_IsStoppedByWorldBlocksOnEachSide(float x, float y, Keys key, float vy, float stop) => Run(() =>
        {
            Play("btnNewGame");
            PlayerObject player = Touch(() => new Vector2(x, y));
            player.Velocity.Y = vy;
            // lower chooses whether the extreme is a minimum or a maximum. X is tracked when a key
            // is held and Y otherwise, and the extreme must lie within 1 px of the stop.
            bool lower = key == Keys.Left || vy < 0;
            float reached = lower ? float.MaxValue : float.MinValue;
            Hold(true, key);
            for (int i = 0; i < 30; i++, Step(1 / 60f))
            {
                float at = key != Keys.None ? player.Position.X : player.Position.Y;
                reached = lower ? Math.Min(reached, at) : Math.Max(reached, at);
            }
            Hold(false, key);
            Assert.InRange(reached, stop - 1, stop + 1);
        });

        [Fact]
        public void Pickups_AddTheirPoints_AndTheExtraBallALife() => Run(() =>
        {
            Play("btnContinue", 1);
            // ToList takes a snapshot first, so the loop does not walk the live object list while
            // pickups are touched. Each pickup is entered 16 px into its tile until it disables.
            foreach (Pickup pickup in GameState.Current.ObjectManager.Objects.OfType<Pickup>().ToList())
                Touch(() => pickup.Position + new Vector2(16, 16), () => !pickup.Enabled);
            // The pickups at level index 1 give 600 + 800 + 1000 + 50 = 2450 extra points and one
            // extra life.
            Assert.Equal((600 + 800 + 1000 + 50, 1), (PuzzleRun.Current.CurrentExtrasScore, PuzzleRun.Current.CurrentExtraLife));
        });

        [Fact]
        public void Smash_BreaksABreakableBlock_ForItsPoints() => Run(() =>
        {
            Play("btnNewGame");
            BreakableBlock block = Find<BreakableBlock>();
            int score = PuzzleRun.Current.CurrentExtrasScore;
            // The player starts 60 px above the block and 8 px in from its left edge, so the smash
            // lands on it; 0.2 s later the block is gone and 50 points are added.
            Touch(() => block.Position + new Vector2(8, -60));
            Press(Keys.X, true);
            Step(0.2f);
            Assert.False(block.Enabled);
            Assert.Equal(score + 50, PuzzleRun.Current.CurrentExtrasScore);
        });

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TouchingAnEnemy_CostsALife_ThenRespawnsAtTheCheckpointOrTheStart(bool checkpoint) => Run(() =>
        {
            Play("btnNewGame");
            Checkpoint flag = Find<Checkpoint>();
            // The respawn X is the flag's position plus 8 when the checkpoint was taken, and the
            // level start otherwise.
            Vector2 respawn = checkpoint ? flag.Position + new Vector2(8, 0) : LevelSettings.StartPosition;
            if (checkpoint)
            {
                Touch(() => flag.Position + new Vector2(8, -16), () => !flag.Enabled);
                Assert.Equal(("Checked", true), (flag.Animation, PuzzleRun.Current.HasCheckpoint));
            }
            // Touching stops as soon as a life is lost, and exactly one is lost: 5 becomes 4.
            Touch(() => Find<Enemy>().Position, () => PuzzleRun.Current.Lives < 5);
            Assert.Equal(4, PuzzleRun.Current.Lives);
            // After the death delay plus 0.05 s, the player must be back at the respawn X within
            // 0.5 px.
            Step(GlobalSettings.Instance.DeathDelay + 0.05f);
            Assert.Equal(respawn.X, Player.Position.X, 0.5f);
        });

        [Theory]
        [InlineData(0, 24, 136)]
        [InlineData(1, 760, 888)]
        public void HorizontalEnemy_PatrolsAndTurnsAtBlocksAndMarkers(int level, float left, float right) => Run(() =>
        {
            // Runs 360 frames, six seconds at 60 per second. A patrol extreme may fall short of
            // its turn point by up to 10 px but overshoot by only 2. Level index 0 turns at 24 and
            // 136, index 1 at 760 and 888.
            Play("btnContinue", level);
            Enemy enemy = Find<HorizontalEnemy>();
            float min = float.MaxValue, max = float.MinValue;
            for (int i = 0; i < 360; i++, Step(1 / 60f))
                (min, max) = (Math.Min(min, enemy.Position.X), Math.Max(max, enemy.Position.X));
            Assert.InRange(min, left - 2, left + 10);
            Assert.InRange(max, right - 10, right + 2);
        });

        [Fact]
        public void LevelEnd_OpensLevelComplete_WithTheLevelsFigures_AndNextLoadsLevel2() => Run(() =>
        {
            Play("btnNewGame");
            Touch(() => Find<LevelEnd>().Position, () => Player.HasHitEnd);
            // The fade must finish and one frame draw before LevelComplete shows.
            Step(GlobalSettings.Instance.FadeOutTime + 0.05f);
            Frame();
            Assert.Equal(("LevelComplete", "Level1", "5"), (GUI.Current.Name, Caption("lblLevel"), Caption("lblLives")));
            int timeScore = int.Parse(Caption("lblTimeScore"));
            // The time score must be in the 400s. After Next, the run's TotalTimeScore equals the
            // shown figure and LevelsPlayed is 1.
            Assert.InRange(timeScore, 400, 499);
            Click("btnNext");
            Settle();
            Assert.Equal(("Level2", timeScore, 1), (GameState.Current.Name, PuzzleRun.Current.TotalTimeScore, PuzzleRun.Current.LevelsPlayed));
        });

        [Fact]
        public void Start_Pauses_HelpAndExitReturnWithB_StartContinues_ExitYesGoesToTheMainMenu() => Run(() =>
        {
            Play("btnNewGame");
            // Escape maps to Start; it pauses the game and opens PauseMenu with Continue focused.
            Press(Keys.Escape);
            Assert.Equal((true, "PauseMenu", "btnContinue"), (TestGame.Game.Paused, GUI.Current.Name, GUI.Current.InFocus.Name));
            Click("btnHelp");
            Assert.Equal("Help", GUI.Current.Name);
            Press(Keys.Back);
            Click("btnExit");
            Assert.Equal(("Pause_ConfirmExit", "btnNo"), (GUI.Current.Name, GUI.Current.InFocus.Name));
            // Back cancels the pause menu's exit question as it does the main menu's.
            Press(Keys.Back);
            Assert.Equal("PauseMenu", GUI.Current.Name);
            Press(Keys.Escape);
            Assert.Equal((false, "HUD"), (TestGame.Game.Paused, GUI.Current.Name));
            // Pausing again and choosing Exit then Yes leaves the level for the main menu.
            Press(Keys.Escape);
            Click("btnExit");
            Click("btnYes");
            Assert.Equal("MainMenu", GameState.Current.Name);
        });
    }
}
