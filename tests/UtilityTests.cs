/*
 * Tests NoDupeCollection, object ids, the Debugger console, particle drawing, SoundManager cues,
 * PerformanceTracker counts, the PerformanceHUD panel and the Physics formulas. Tests that need
 * the graphics device, content or audio run inside TestGame.Run. Non-public state is reached in
 * two ways: the DebuggerConsole subclass exposes drawString, and reflection reads or swaps private
 * fields such as TempCue and Font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DeRail_2D.Components;
using DeRail_2D.Components.Debug;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;
using DeRail_2D.Utils.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>NoDupeCollection, object ids, Debugger, PerformanceTracker/HUD and the Physics helpers (job 23), particle drawing (job 6), SoundManager (job 17).</summary>
    public class UtilityTests
    {
        /// <summary>
        /// Exposes drawString, the text that Debugger.Draw last built, so the shown lines can be
        /// checked.
        /// </summary>
        private class DebuggerConsole : Debugger
        {
            public static string Shown { get { return drawString; } }
        }

        [Fact]
        public void NoDupeCollection_RefusesASecondItemWithTheSameKey()
        {
            TestGame unused = TestGame.Game;
            NoDupeCollection<DeRailObject> items = new NoDupeCollection<DeRailObject>();
            DeRailObject first = new DeRailObject(), twin = new DeRailObject();
            // The twin is given first's id, so the collection matches items by OID: adding twin
            // fails, yet Contains(twin) is true.
            twin.AssignOID(first.OID);

            Assert.True(items.Add(first));
            Assert.False(items.Add(twin));
            Assert.True(items.Contains(twin));

            // Removing by either object removes the entry with that id: first removes itself, and
            // later it removes twin.
            items.Remove(first);
            Assert.Empty(items.Items);
            Assert.True(items.Add(twin));
            items.Remove(first);
            Assert.Empty(items.Items);
        }

        [Fact]
        public void NewObjects_GetIdsNotGivenYet()
        {
            TestGame unused = TestGame.Game;
            DeRailObject restored = new DeRailObject();
            // If ids are handed out in order, an id five past NextOID falls among the next ten, so
            // the assertion checks that assigned ids are skipped.
            restored.AssignOID(DeRailObject.NextOID + 5);

            List<DeRailObject> made = Enumerable.Range(0, 10).Select(i => new DeRailObject()).ToList();

            Assert.DoesNotContain(made, o => o.OID == restored.OID);
        }

        private class TechniqueObject : DeRailObject
        {
            public string Technique;

            /// <summary>
            /// Records the technique it was drawn with and reports success.
            /// </summary>
            public override bool Draw(GameTime gameTime, bool onlyOnce, string technique)
            {
                Technique = technique;
                return true;
            }
        }

        [Fact]
        public void ParticleDrawManager_DrawsItsObjectsWithTheTechniqueAsked()
        {
            TestGame.Run(() =>
            {
                ParticleDrawManager manager = new ParticleDrawManager(TestGame.Game, "Techniques", 0);
                TechniqueObject particles = new TechniqueObject();
                manager.Subscribe(particles);

                // DrawLogic must pass the requested technique straight through to each
                // subscriber's Draw.
                manager.DrawLogic(new GameTime(), "Glow");

                Assert.Equal("Glow", particles.Technique);
            });
        }

        [Fact]
        public void SoundManager_KnowsWhichCuesExist_AndDisposesACueThatStopped()
        {
            TestGame.Run(() =>
            {
                SoundManager sounds = TestGame.Game.Components.OfType<SoundManager>().Single();
                Assert.Equal((true, false), (SoundManager.Exists("Goal_1"), SoundManager.Exists("NoSuchCue")));
                object owner = new object();
                SoundManager.PlayCue("Goal_1", owner);
                // The private TempCue field is read by reflection to keep a handle on the cue just
                // played, so its disposal can be checked later.
                Cue cue = (Cue)typeof(SoundManager).GetField("TempCue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sounds);

                // The cue is stopped at once, and the following Update must then dispose of it and
                // no longer report it as playing.
                SoundManager.StopCue("Goal_1", owner, AudioStopOptions.Immediate, true);
                sounds.Update(new GameTime());

                Assert.Equal((false, true), (SoundManager.IsPlaying("Goal_1", owner, true), cue.IsDisposed));
            });
        }

        [Fact]
        public void NoDupeCollection_RefusesAnEqualPlainItem()
        {
            NoDupeCollection<string> items = new NoDupeCollection<string>();

            Assert.True(items.Add("a"));
            Assert.False(items.Add("a"));
            // AddList skips the "a" already held and the second "b", so the items stay in order as
            // a, b.
            items.AddList(new List<string> { "a", "b", "b" });
            Assert.Equal(new[] { "a", "b" }, items.Items);

            items.Remove("a");
            Assert.False(items.Contains("a"));
        }

        [Fact]
        public void Debugger_ShowsTheLastTwentyLinesOfItsLog()
        {
            TestGame.Run(() =>
            {
                for (int i = 1; i <= 25; i++)
                    Debugger.WriteLine("Line " + i);
                Debugger.Show = true;

                Debugger.Draw(TestGame.Game.SpriteBatch, TestGame.Game.Content.Load<SpriteFont>("Fonts/Arial"));
                // Show is reset so later tests do not draw the console.
                Debugger.Show = false;

                Assert.True(Debugger.GotLines);
                Assert.Equal(Enumerable.Range(6, 20).Select(i => "Line " + i), DebuggerConsole.Shown.Split('\n'));
            });
        }

        [Fact]
        public void PerformanceTracker_CountsUpdatesAndDrawsPerSecond()
        {
            PerformanceTracker tracker = new PerformanceTracker();

            for (int frame = 0; frame < 5; frame++)
            {
                // Each frame reports 0.25 s elapsed; the test expects four updates and four draws
                // per second, while CurrentFrame counts all five frames.
                tracker.UpdateStart();
                tracker.UpdateEnd(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25)));
                tracker.DrawStart();
                tracker.DrawEnd();
            }

            Assert.Equal((4, 4, 5u), (tracker.UPS, tracker.FPS, tracker.CurrentFrame));
        }

        [Fact]
        public void PerformanceHUD_DrawsItsPanel()
        {
            TestGame.Run(() =>
            {
                GraphicsDevice device = TestGame.Game.GraphicsDevice;
                // A 200 by 200 target cleared to transparent captures what the HUD draws.
                RenderTarget2D target = new RenderTarget2D(device, 200, 200);
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);

                TestGame.Game.PerformanceHUD.Draw();
                FieldInfo font = typeof(PerformanceHUD).GetField("Font", BindingFlags.NonPublic | BindingFlags.Instance);
                object loaded = font.GetValue(TestGame.Game.PerformanceHUD);
                // Font is set to null to run the no-font draw path, then restored so later draws
                // get the loaded font.
                font.SetValue(TestGame.Game.PerformanceHUD, null);
                TestGame.Game.PerformanceHUD.Draw();
                font.SetValue(TestGame.Game.PerformanceHUD, loaded);

                device.SetRenderTarget(null);
                Color[] pixels = new Color[200 * 200];
                target.GetData(pixels);
                // Pixels are indexed as row times 200 plus column: (10,10) must stay clear while
                // (30,30) lies on the panel.
                Assert.Equal(Color.Transparent, pixels[10 * 200 + 10]);
                Assert.NotEqual(Color.Transparent, pixels[30 * 200 + 30]);
            });
        }

        [Fact]
        public void Physics_GravityAcceleratesAMassByG()
        {
            // With mass 2 the 2D force is (0, 2g), y pointing down, so the acceleration is (0, g)
            // and the velocity becomes (1, g). The 3D force points up the negative y axis, and the
            // overload with 2f and 0.5f is expected to add only half of that acceleration, giving
            // a y of -g/2.
            float g = Physics.gravity;

            Vector2 force = Physics.GravityForce2D(2f);
            Vector2 velocity = Physics.CalcVelocity(new Vector2(1, 0), Physics.CalcAcceleration(force, 2f));

            Assert.Equal(new Vector2(0, 2 * g), force);
            Assert.Equal(new Vector2(1, g), velocity);
            Assert.Equal(new Vector3(0, -2 * g, 0), Physics.GravityForce(2f));
            Assert.Equal(new Vector3(1, -g / 2, 0), Physics.CalcVelocity(Vector3.UnitX, Physics.CalcAcceleration(Physics.GravityForce(2f), 2f), 2f, 0.5f));
        }

        [Fact]
        public void Physics_AtmosphereAtSeaLevelAndAltitude()
        {
            // The third argument is the number of decimal places compared; 281.65 is the
            // standard-atmosphere 288.15 K less 6.5 K for 1000 m.
            Assert.Equal(281.65f, Physics.AirTemp(new Vector3(0, 1000, 0)), 3);
            Assert.Equal(101325f, Physics.AirPressure(Vector3.Zero), 1);
            Assert.Equal(1.2250f / 515.3788f, Physics.AirDensity(Vector3.Zero), 6);
            Assert.True(Physics.AirPressure(new Vector3(0, 1000, 0)) < 101325f);
        }
    }
}
