/*
 * Describes a sprite sheet (cell size, gap between cells, anchor offset) with its named
 * animations, reads and writes it as XML through XmlSerializer, and draws one animation frame at a
 * time with SpriteBatch. The texture, the private name dictionary and members marked XmlIgnore are
 * not stored, so LoadFromFile rebuilds the dictionary with RefreshAnimations before loading the
 * texture. Update recomputes how many cells fit across and down the texture and advances each
 * animation's timer. Draw then reads the current frame, finds its cell, trims it to the view and
 * submits it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion

namespace Sprites
{
    /// <summary>
    /// This class represents a sprite object, which draws a spritesheet for 2d actor objects.
    /// </summary>
    public class Sprite
    {
        // Texture
        /// <summary>
        /// The spritesheet texture.
        /// </summary>
        [XmlIgnore]
        public Texture2D Texture;

        // Sprites specifics
        public string Name = "Unnamed Sprite";
        /// <summary>
        /// Asset name of the sheet; a trailing ".png" is stripped before it is passed to
        /// ContentManager.
        /// </summary>
        public string TextureName = "";
        /// <summary>
        /// Width and height in pixels of one frame cell.
        /// </summary>
        public Vector2 SpriteSize = new Vector2(32, 64);
        /// <summary>
        /// Gap in pixels between cells; SpriteSize plus Separation is the step from one cell to the
        /// next, e.g. 32 + 2 = 34 pixels across.
        /// </summary>
        public Vector2 Separation = new Vector2(0, 0);
        /// <summary>
        /// Anchor inside a frame that lands on the draw position; the default (16, 64) is the
        /// bottom centre of the default 32x64 cell, so position marks an actor's feet.
        /// </summary>
        public Vector2 Offset = new Vector2(16, 64);
        /// <summary>
        /// Cells per row (X) and rows (Y) of the texture, filled in by Update; while it is zero,
        /// Draw never wraps frames onto following rows.
        /// </summary>
        [XmlIgnore]
        public Vector2 FrameCounts = Vector2.Zero;
        /// <summary>
        /// Id that SpriteManager.GetSprite matches on; the parameterless constructor leaves it at
        /// -1.
        /// </summary>
        public int SID = -1;
        /// <summary>
        /// Serialized list of animations; its order defines the indices used by GetAnimation(int).
        /// </summary>
        public List<SpriteAnimation> animations = new List<SpriteAnimation>();
        /// <summary>
        /// Name index over animations; being private it is not serialized and is rebuilt by
        /// RefreshAnimations.
        /// </summary>
        private Dictionary<string, SpriteAnimation> animationsByName = new Dictionary<string, SpriteAnimation>();

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to create instances while reading.
        /// </summary>
        public Sprite()
        {
            SID = -1;
        }
        public Sprite(int sid)
        {
            SID = sid;
        }

        /// <summary>
        /// Adds to both the list and the name index; an animation whose name is already present is
        /// ignored, so the first one with a name wins.
        /// </summary>
        public void AddAnimation(SpriteAnimation anim)
        {
            if (!animationsByName.ContainsKey(anim.Name)) 
            {
                animations.Add(anim);
                animationsByName.Add(anim.Name, anim);
            }
        }

        /// <summary>
        /// Looks up only the name index without refreshing it, so animations put straight into the
        /// list are found here only after RefreshAnimations (which Update calls); unknown names
        /// give null.
        /// </summary>
        public SpriteAnimation GetAnimation(string animationname)
        {
            if (animationsByName.ContainsKey(animationname))
            {
                return animationsByName[animationname];
            }
            return null;
        }

        /// <summary>
        /// Refreshes the index first, then returns the animation at that list position, or null for
        /// a negative or too large index.
        /// </summary>
        public SpriteAnimation GetAnimation(int AnimationIndex)
        {
            if (animationsByName.Count < animations.Count)
            {
                RefreshAnimations();
            }
            if (AnimationIndex >= 0 && AnimationIndex < animations.Count)
            {
                return animations[AnimationIndex];
            }
            return null;
        }

        /// <summary>
        /// Adds list entries missing from the name index; the count comparison skips the loop once
        /// both hold the same number. With two animations of one name, the counts never match and
        /// the loop runs on every call, adding nothing; only the first of them is reachable by
        /// name.
        /// </summary>
        public void RefreshAnimations()
        {
            if (animationsByName.Count < animations.Count)
            {
                foreach (SpriteAnimation anim in animations)
                {
                    if (!animationsByName.ContainsKey(anim.Name))
                    {
                        animationsByName.Add(anim.Name, anim);
                    }
                }
            }
        }

        public bool LoadTexture(GraphicsDevice gd)
        {
            if (!String.IsNullOrEmpty(TextureName) && File.Exists("Content/" + TextureName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the texture through the content pipeline, whose asset names carry no extension,
        /// e.g. "hero.png" becomes "hero". Returns false and leaves Texture unchanged when no name
        /// is set; a missing asset makes Load throw.
        /// </summary>
        public bool LoadTexture(ContentManager content)
        {
            if (!String.IsNullOrEmpty(TextureName))
            {
                string loadstring = TextureName;
                if (loadstring.EndsWith(".png"))
                {
                    loadstring = loadstring.Substring(0, loadstring.Length - 4);
                }
                Texture = content.Load<Texture2D>(loadstring);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the file does not exist. Deserializes, rebuilds the name index, then
        /// loads the texture; a failure in any of these steps is rethrown with the file name and
        /// the original exception as inner exception. The stream is closed in every case.
        /// </summary>
        public static Sprite LoadFromFile(string filename, ContentManager content)
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            XmlSerializer ser = new XmlSerializer(typeof(Sprite));
            FileStream FS = null;
            Sprite sprite = null;
            try
            {
                FS = File.OpenRead(filename);
                sprite = (Sprite)ser.Deserialize(XmlReader.Create(FS));
                // Must run before any Draw, which looks animations up only through the name index.
                sprite.RefreshAnimations();
                sprite.LoadTexture(content);
            }
            catch (Exception e)
            {
                throw new Exception("Could not load the sprite " + filename + ": " + e.Message, e);
            }
            finally
            {
                if (FS != null)
                {
                    FS.Close();
                }
            }
            return sprite;
        }

        /// <summary>
        /// Same steps as the ContentManager overload, using the GraphicsDevice form of LoadTexture.
        /// </summary>
        public static Sprite LoadFromFile(string filename, GraphicsDevice graphicsdevice)
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            XmlSerializer ser = new XmlSerializer(typeof(Sprite));
            FileStream FS = null;
            Sprite sprite = null;
            try
            {
                FS = File.OpenRead(filename);
                sprite = (Sprite)ser.Deserialize(XmlReader.Create(FS));
                sprite.RefreshAnimations();
                sprite.LoadTexture(graphicsdevice);
            }
            catch (Exception e)
            {
                throw new Exception("Could not load the sprite " + filename + ": " + e.Message, e);
            }
            finally
            {
                if (FS != null)
                {
                    FS.Close();
                }
            }
            return sprite;
        }

        /// <summary>
        /// Loads every "*.sprite" file directly inside the folder (no subfolders) into the manager;
        /// a missing folder does nothing. A file that fails to load throws out of the loop, and
        /// sprites loaded before it stay in the manager.
        /// </summary>
        public static void LoadAllInFolder(string folder, SpriteManager manager, ContentManager content)
        {
            if (!Directory.Exists(folder))
                return;

            List<string> files = new List<string>();
            files.AddRange(Directory.GetFiles(folder, "*.sprite"));

            foreach (string file in files)
            {
                manager.AddSprite(LoadFromFile(file, content));
            }
        }

        /// <summary>
        /// Writes public members not marked XmlIgnore, overwriting an existing file; any error
        /// gives false instead of an exception, and the stream is closed either way.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            XmlSerializer ser = new XmlSerializer(typeof(Sprite));
            FileStream FS = null;
            bool success = true;
            try
            {
                FS = File.Create(filename);
                ser.Serialize(FS, this);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (FS != null)
                {
                    FS.Close();
                }
            }
            return success;
        }

        /// <summary>
        /// Cell counts use float division and are not rounded: a 256-pixel-wide texture with
        /// 32-pixel cells gives 8, with a 2-pixel gap 256 / 34 ≈ 7.53, which Draw truncates to 7.
        /// </summary>
        public void Update(GameTime gametime)
        {
            if (Texture != null)
            {
                FrameCounts.X = Texture.Width / (SpriteSize.X + Separation.X);
                FrameCounts.Y = Texture.Height / (SpriteSize.Y + Separation.Y);
            }
            // Refreshed before the loop so animations added straight to the list also get
            // advanced.
            RefreshAnimations();
            foreach (SpriteAnimation anim in animations)
            {
                anim.Update(gametime);
            }
        }

        /// <summary>
        /// Draws the named animation's frame so that its Offset anchor sits at position, measured
        /// from the top-left of view, whose width and height bound the visible area. Nothing is
        /// drawn without a texture, for an unknown animation name, or when the frame lies wholly
        /// outside the view. Kept step for step in line with the tinted overload below.
        /// </summary>
        public void Draw(Vector2 position, string animation, bool idle, byte seed, Rectangle view, SpriteBatch spritebatch)
        {
            // bail if this sprite doesn't have a texture
            if (Texture == null)
                return;
            SpriteAnimation anim = null;
            if (animationsByName.ContainsKey(animation))
            {
                anim = animationsByName[animation];
            }
            // bail if the sprite doesn't have an animation associated
            if (anim == null)
            {
                return;
            }
            // The frame reaches SpriteSize - Offset past the anchor to the right and below; with
            // size 32 and Offset.X 16, any position.X below -16 leaves it wholly left of the view.
            if (position.X < -(SpriteSize.X - Offset.X) || position.Y < -(SpriteSize.Y - Offset.Y))
            {
                return;
            }
            // The frame's left edge is at position - Offset, so position.X above view.Width +
            // Offset.X puts it wholly past the right side.
            if (position.X > view.Width  + Offset.X || position.Y > view.Height + Offset.Y)
            {
                return;
            }
            // Shifts the shared timer by the seed so actors using one animation show different
            // phases, wrapped once into range: with 4 frames, CurrentFrame 3 and seed 6, 6 % 4 = 2
            // and 3 + 2 = 5 becomes 1.
            int FrameForUse = anim.CurrentFrame;
            FrameForUse += (int)seed % anim.NumFrames;
            if (FrameForUse >= anim.NumFrames)
            {
                FrameForUse -= anim.NumFrames;
            }
            if (FrameForUse < 0)
            {
                FrameForUse = 0;
            }
            // Idle replaces both the timer and the seed.
            if (idle)
            {
                FrameForUse = anim.IdleFrame;
            }
            Vector2 CroppedSize = Vector2.Zero;
            Vector2 Displacement = Vector2.Zero;
            Vector2 OffsetChange = Vector2.Zero;
            // When the frame index runs past the cells in one row, it continues on the following
            // rows below Origin. With 8 cells per row, frame 10, Origin 2 and 32x64 cells with no
            // gap, LinesJumped is 1, the frame becomes 2, and the cell sits at (64, 192).
            if (FrameCounts.LengthSquared() > 0 && FrameForUse >= FrameCounts.X)
            {
                int LinesJumped = FrameForUse / (int)FrameCounts.X;
                FrameForUse -= LinesJumped * (int)FrameCounts.X;
                Displacement.Y = (anim.Origin + LinesJumped) * (SpriteSize.Y + Separation.Y);
                Displacement.X = FrameForUse * (SpriteSize.X + Separation.X);
            }
            else
            {
                Displacement.Y = anim.Origin * (SpriteSize.Y + Separation.Y);
                Displacement.X = FrameForUse * (SpriteSize.X + Separation.X);
            }
            // Left or top overhang: the hidden part is cut from the size, and both the source
            // start and the destination move inward by that much. With Offset.X 16 and position.X
            // 10, 6 pixels are cut and the frame is drawn from view.X.
            if (position.X < Offset.X)
            {
                CroppedSize.X -= (Offset.X - position.X);
                OffsetChange.X += (Offset.X - position.X);
            }
            if (position.Y < Offset.Y)
            {
                CroppedSize.Y -= (Offset.Y - position.Y);
                OffsetChange.Y += (Offset.Y - position.Y);
            }
            // Right or bottom overhang: the right edge is at position.X + (SpriteSize.X -
            // Offset.X). With view width 800, size 32, Offset.X 16 and position.X 790, it reaches
            // 806, so 6 pixels are cut.
            if (position.X > view.Width - (SpriteSize.X - Offset.X))
            {
                CroppedSize.X -= (position.X - (view.Width - (SpriteSize.X - Offset.X)));
            }
            if (position.Y > view.Height - (SpriteSize.Y - Offset.Y))
            {
                CroppedSize.Y -= (position.Y - (view.Height - (SpriteSize.Y - Offset.Y)));
            }
            // Source cell in the sheet, with float values truncated to whole pixels.
            Rectangle TextureToDraw = new Rectangle((int)(Displacement.X + OffsetChange.X), (int)(Displacement.Y + OffsetChange.Y), (int)(SpriteSize.X + CroppedSize.X), (int)(SpriteSize.Y + CroppedSize.Y));
            // Clamps the source to the texture bounds so a cell partly past the sheet edge is
            // drawn shorter.
            if (TextureToDraw.X + TextureToDraw.Width > Texture.Width)
            {
                TextureToDraw.Width -= (TextureToDraw.X + TextureToDraw.Width - Texture.Width);
            }
            if (TextureToDraw.Y + TextureToDraw.Height > Texture.Height)
            {
                TextureToDraw.Height -= (TextureToDraw.Y + TextureToDraw.Height - Texture.Height);
            }
            // Uses the clamped source size, so pixels are copied one to one without stretching;
            // view.X and view.Y move the result into screen space.
            Rectangle DestinationRectangle = new Rectangle((int)(position.X - Offset.X + view.X + OffsetChange.X), (int)(position.Y - Offset.Y + view.Y + OffsetChange.Y), TextureToDraw.Width, TextureToDraw.Height);
            // Color.White draws the texture untinted.
            spritebatch.Draw(Texture, DestinationRectangle, TextureToDraw, Color.White);
        }

        /// <summary>
        /// Identical to the overload above except that the frame is tinted with the given color.
        /// </summary>
        public void Draw(Vector2 position, string animation, bool idle, byte seed, Rectangle view, SpriteBatch spritebatch, Color color)
        {
            // bail if this sprite doesn't have a texture
            if (Texture == null)
                return;
            SpriteAnimation anim = null;
            if (animationsByName.ContainsKey(animation))
            {
                anim = animationsByName[animation];
            }
            // bail if the sprite doesn't have an animation associated
            if (anim == null)
            {
                return;
            }
            if (position.X < -(SpriteSize.X - Offset.X) || position.Y < -(SpriteSize.Y - Offset.Y))
            {
                return;
            }
            if (position.X > view.Width + Offset.X || position.Y > view.Height + Offset.Y)
            {
                return;
            }
            int FrameForUse = anim.CurrentFrame;
            FrameForUse += (int)seed % anim.NumFrames;
            if (FrameForUse >= anim.NumFrames)
            {
                FrameForUse -= anim.NumFrames;
            }
            if (FrameForUse < 0)
            {
                FrameForUse = 0;
            }
            if (idle)
            {
                FrameForUse = anim.IdleFrame;
            }
            Vector2 CroppedSize = Vector2.Zero;
            Vector2 Displacement = Vector2.Zero;
            Vector2 OffsetChange = Vector2.Zero;
            // Same row wrapping as in the untinted overload.
            if (FrameCounts.LengthSquared() > 0 && FrameForUse >= FrameCounts.X)
            {
                int LinesJumped = FrameForUse / (int)FrameCounts.X;
                FrameForUse -= LinesJumped * (int)FrameCounts.X;
                Displacement.Y = (anim.Origin + LinesJumped) * (SpriteSize.Y + Separation.Y);
                Displacement.X = FrameForUse * (SpriteSize.X + Separation.X);
            }
            else
            {
                Displacement.Y = anim.Origin * (SpriteSize.Y + Separation.Y);
                Displacement.X = FrameForUse * (SpriteSize.X + Separation.X);
            }
            // Same cropping as in the untinted overload.
            if (position.X < Offset.X)
            {
                CroppedSize.X -= (Offset.X - position.X);
                OffsetChange.X += (Offset.X - position.X);
            }
            if (position.Y < Offset.Y)
            {
                CroppedSize.Y -= (Offset.Y - position.Y);
                OffsetChange.Y += (Offset.Y - position.Y);
            }
            if (position.X > view.Width - (SpriteSize.X - Offset.X))
            {
                CroppedSize.X -= (position.X - (view.Width - (SpriteSize.X - Offset.X)));
            }
            if (position.Y > view.Height - (SpriteSize.Y - Offset.Y))
            {
                CroppedSize.Y -= (position.Y - (view.Height - (SpriteSize.Y - Offset.Y)));
            }
            Rectangle TextureToDraw = new Rectangle((int)(Displacement.X + OffsetChange.X), (int)(Displacement.Y + OffsetChange.Y), (int)(SpriteSize.X + CroppedSize.X), (int)(SpriteSize.Y + CroppedSize.Y));
            if (TextureToDraw.X + TextureToDraw.Width > Texture.Width)
            {
                TextureToDraw.Width -= (TextureToDraw.X + TextureToDraw.Width - Texture.Width);
            }
            if (TextureToDraw.Y + TextureToDraw.Height > Texture.Height)
            {
                TextureToDraw.Height -= (TextureToDraw.Y + TextureToDraw.Height - Texture.Height);
            }
            Rectangle DestinationRectangle = new Rectangle((int)(position.X - Offset.X + view.X + OffsetChange.X), (int)(position.Y - Offset.Y + view.Y + OffsetChange.Y), TextureToDraw.Width, TextureToDraw.Height);
            spritebatch.Draw(Texture, DestinationRectangle, TextureToDraw, color);
        }
    }

    /// <summary>
    /// This class represents an animation cycle within a sprite.
    /// </summary>
    public class SpriteAnimation
    {
        /// <summary>
        /// Parameterless constructor for XmlSerializer.
        /// </summary>
        public SpriteAnimation() { }

        /// <summary>
        /// The name of this animation.
        /// </summary>
        public string Name = "Unnamed Animation";

        /// <summary>
        /// The origin of this animation. This is essentially the line of spritesheet of which the 0th frame (and thus every other frame) of this animation appears.
        /// </summary>
        public int Origin = 0;

        /// <summary>
        /// The number of frames this animation has.
        /// </summary>
        private int numFrames = 1;

        /// <summary>
        /// Setting it recomputes FrameInterval so the whole cycle still lasts Duration: Duration 1
        /// with 4 frames gives 0.25 s per frame.
        /// </summary>
        public int NumFrames
        {
            get
            {
                return numFrames;
            }
            set
            {
                numFrames = value;
                RecalculateFrameInterval();
            }
        }

        /// <summary>
        /// The idle frame of this animation.
        /// </summary>
        public int IdleFrame
        {
            get
            {
                return idleFrame;
            }
            // Out-of-range values fall back to 0; the check uses the current numFrames, so
            // NumFrames has to be set first for a nonzero idle frame to be kept.
            set
            {
                if (value < numFrames && value >= 0)
                {
                    idleFrame = value;
                }
                else
                {
                    idleFrame = 0;
                }
            }
        }
        private int idleFrame = 0;

        /// <summary>
        /// The current frame of this animation.
        /// </summary>
        [XmlIgnore]
        public int CurrentFrame = 0;
        /// <summary>
        /// The number of seconds this animation goes through.
        /// </summary>
        private float duration = 1;
        /// <summary>
        /// How many seconds go by before we should change to the next frame.
        /// </summary>
        [XmlIgnore]
        public float FrameInterval = 1; // seconds
        /// <summary>
        /// How many seconds have passed since we last changed this frame.
        /// </summary>
        [XmlIgnore]
        public float PassedTime = 0; // seconds
        /// <summary>
        /// If this animation is paused.
        /// </summary>
        [XmlIgnore]
        public bool Paused = false;
        /// <summary>
        /// True if the animation has stopped. (So this animation went through all its frames, and doesn't loop.)
        /// </summary>
        [XmlIgnore]
        public bool Ended = false;
        /// <summary>
        /// True if this animation loops through all its frames.
        /// </summary>
        public bool Looped = true;

        /// <summary>
        /// Rewinds to frame 0 with no accumulated time and clears Ended; Paused is left as it is.
        /// </summary>
        public void Start()
        {
            Ended = false;
            CurrentFrame = 0;
            PassedTime = 0;
        }

        public float Duration
        {
            get
            {
                return duration;
            }
            // Zero or negative values are ignored, keeping the previous duration and
            // FrameInterval.
            set
            {
                if (value > 0)
                {
                    duration = value;
                    RecalculateFrameInterval();
                }
            }
        }

        /// <summary>
        /// Pauses the animation.
        /// </summary>
        public void Pause()
        {
            Paused = true;
            PassedTime = 0;
            // Shows the idle frame while paused; after Resume, playback continues from the idle
            // frame with the timer at zero.
            CurrentFrame = idleFrame;
        }

        /// <summary>
        /// Resumes the animation, if it was paused.
        /// </summary>
        public void Resume()
        {
            Paused = false;
        }

        /// <summary>
        /// Depends on both duration and numFrames, which is why both setters call it.
        /// </summary>
        private void RecalculateFrameInterval()
        {
            FrameInterval = duration / numFrames;
        }

        /// <summary>
        /// This function updates the animation state.
        /// </summary>
        public void Update(GameTime gametime)
        {
            if (!Paused)
            {
                // Elapsed time builds up and is spent in whole frame intervals, so a long tick
                // advances several frames: with an interval of 0.25 s and 0.6 s elapsed, the frame
                // moves twice and 0.1 s carries over.
                PassedTime += (float)gametime.ElapsedGameTime.TotalSeconds;
                while (PassedTime >= FrameInterval)
                {
                    if (CurrentFrame < numFrames - 1) // CurrentFrame is 0-based, NumFrames is 1-based, so we need the current frame to be one less than that.
                    {
                        CurrentFrame++;
                    }
                    else if (Looped)
                    {
                        CurrentFrame = 0;
                    }
                    else
                    {
                        // A non-looping animation stays on its last frame; Ended is set again on
                        // every later interval until Start is called.
                        Ended = true;
                    }
                    PassedTime -= FrameInterval;
                }
            }
        }

        /// <summary>
        /// Copies the backing fields directly, skipping the setters' checks and recomputation;
        /// Ended is not copied, so the copy starts with Ended false.
        /// </summary>
        public SpriteAnimation Duplicate()
        {
            SpriteAnimation anim = new SpriteAnimation();
            anim.Name = Name;
            anim.CurrentFrame = CurrentFrame;
            anim.duration = duration;
            anim.FrameInterval = FrameInterval;
            anim.idleFrame = idleFrame;
            anim.numFrames = numFrames;
            anim.Origin = Origin;
            anim.PassedTime = PassedTime;
            anim.Paused = Paused;
            anim.Looped = Looped;
            return anim;
        }
    }

}
