/*
 * Checks SpriteAnimation's frame stepping, looping, ending, pausing and resuming by feeding it
 * fixed 0.125 s updates. It also checks that a Sprite written with SaveToFile reads back through
 * LoadFromFile with its fields and animations, and that a malformed sprite file throws. The round
 * trip runs through TestGame.Run because loading a texture needs the game's graphics device.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Sprites;
using Xunit;

namespace Tests
{
    /// <summary>Sprite animation timing (jobs 1, 6-8) and the sprite file round trip (job 19).</summary>
    public class SpriteTests
    {
        /// <summary>
        /// Four frames over one second give 0.25 s per frame. Start is called here so that every
        /// test begins from a running animation.
        /// </summary>
        private static SpriteAnimation Animation(bool looped)
        {
            SpriteAnimation animation = new SpriteAnimation { Name = "Walk", Looped = looped, NumFrames = 4, Duration = 1f };
            animation.Start();
            return animation;
        }

        /// <summary>
        /// Each update reports 0.125 s elapsed, so two calls advance one frame.
        /// </summary>
        private static void Play(SpriteAnimation animation, int steps)
        {
            for (int i = 0; i < steps; i++)
                animation.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.125)));
        }

        /// <summary>
        /// Ten steps make 1.25 s, which is five frame intervals. A looped animation wraps to frame
        /// 5 mod 4 = 1, while an unlooped one stops on its last frame, 3, and reports that it has
        /// ended.
        /// </summary>
        [Theory]
        [InlineData(true, 10, 1, false)]
        [InlineData(false, 10, 3, true)]
        public void Update_StepsFramesByDurationAndLoopsOrEnds(bool looped, int steps, int frame, bool ended)
        {
            SpriteAnimation animation = Animation(looped);

            Play(animation, steps);

            Assert.Equal(frame, animation.CurrentFrame);
            Assert.Equal(ended, animation.Ended);
        }

        [Fact]
        public void Pause_HoldsTheIdleFrameUntilResume()
        {
            SpriteAnimation animation = Animation(true);
            Play(animation, 2);

            // Two steps have already moved the animation one frame. While paused it is expected to
            // show IdleFrame, however much time passes.
            animation.Pause();
            Play(animation, 4);
            Assert.Equal(animation.IdleFrame, animation.CurrentFrame);

            // After Resume, four steps (0.5 s) move two frames on from IdleFrame, so counting
            // restarts from the idle frame.
            animation.Resume();
            Play(animation, 4);
            Assert.Equal(animation.IdleFrame + 2, animation.CurrentFrame);
        }

        [Fact]
        public void LoadFromFile_OfAMalformedSprite_Throws()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sprite");
            // The root element is never closed, so the file is not well-formed XML. Both
            // LoadFromFile overloads, one taking the content manager and one taking the graphics
            // device, must reject it.
            File.WriteAllText(file, "<Sprite>");

            Assert.ThrowsAny<Exception>(() => Sprite.LoadFromFile(file, TestGame.Game.Content));
            Assert.ThrowsAny<Exception>(() => Sprite.LoadFromFile(file, TestGame.Game.GraphicsDevice));
            File.Delete(file);
        }

        [Fact]
        public void SaveToFile_ThenLoadFromFile_GivesBackTheSpriteAndItsAnimations()
        {
            TestGame.Run(() =>
            {
                // The SID passed to the constructor and each size vector are compared after
                // loading. TextureName must name a file the loader can find, since the loaded
                // sprite must have a texture.
                Sprite sprite = new Sprite(77) { Name = "Ball", TextureName = "GUI/grey.png", SpriteSize = new Vector2(24, 24), Offset = new Vector2(12, 24), Separation = new Vector2(1, 2) };
                SpriteAnimation walk = Animation(false);
                walk.Origin = 2;
                walk.IdleFrame = 3;
                sprite.AddAnimation(walk);
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sprite");

                Assert.True(sprite.SaveToFile(file));
                Sprite loaded = Sprite.LoadFromFile(file, TestGame.Game.Content);
                File.Delete(file);

                Assert.Equal((77, "Ball", sprite.SpriteSize, sprite.Offset, sprite.Separation), (loaded.SID, loaded.Name, loaded.SpriteSize, loaded.Offset, loaded.Separation));
                Assert.NotNull(loaded.Texture);
                SpriteAnimation back = loaded.GetAnimation("Walk");
                Assert.Equal((2, 4, 1f, 3, false), (back.Origin, back.NumFrames, back.Duration, back.IdleFrame, back.Looped));
                // FrameInterval is derived from Duration and NumFrames, so an equal value shows
                // that the loaded animation computes its timing the same way.
                Assert.Equal(walk.FrameInterval, back.FrameInterval);
            });
        }
    }
}
