/*
 * Runs one playable level as a game state. PreLoad resets the run's per-level stats and rebuilds
 * the object and draw/update managers on each activation. DoLoad loads the map, the shared
 * particle systems, the world objects and the player, and LoadingDraw then bakes the whole tile
 * map into 640×360 textures and drops the map. Each frame, PreDrawLogic redirects drawing into a
 * shared 1280×720 target and paints the background and baked map. PostDrawLogic adds overlays and
 * presents that target to the back buffer with a fade alpha. The static Current lets other code
 * trigger splats, freezes and fades without holding a reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DeRail_2D;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Objects;
using DeRailInput;
using JumpnBounce.DrawManagers;
using JumpnBounce.GUI_Stuff;
using JumpnBounce.Objects;
using JumpnBounce.ParticleSystems;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using Tilesets;
namespace JumpnBounce.GameStates
{
    public class PuzzleState : GameState
    {
        #region Static
        /// <summary>
        /// Assigned in PreLoad. The static helpers below do nothing while it is null.
        /// </summary>
        public static PuzzleState Current = null;
        /// <summary>
        /// Created once and shared by every instance. PreserveContents keeps its pixels when the
        /// device switches to another target.
        /// </summary>
        public static RenderTarget2D RenderTarget = null;
        /// <summary>
        /// Scratch target reused for every map chunk during baking. Each chunk's pixels are copied
        /// out into their own texture.
        /// </summary>
        static RenderTarget2D PartRenderTarget = null;
        static Texture2D Texture = null;
        /// <summary>
        /// Tilesets, object tilesets and the grey overlay are loaded once and kept across levels.
        /// </summary>
        static List<Tileset> Tilesets = null;
        static List<WOTileset> WOTs = null;
        static XmlSerializer WOTSerializer = new XmlSerializer(typeof(WOTileset));
        static Texture2D FreezeBackground = null;
        static SpriteFont font;
        public static void Splat(Vector2 pos)
        {
            SplatPS.GetSystem().Splat(pos);
        }
        /// <summary>
        /// Update skips the base update while FreezeTime is above zero, so the world halts for the
        /// given seconds. The GUI name is only opened by the fade path in PreDrawLogic, which needs
        /// FadeOut to be set.
        /// </summary>
        public static void DoFreeze(float time, string triggerGUI)
        {
            if (Current != null)
            {
                Current.AfterFadeGUI = triggerGUI;
                Current.FreezeTime = time;
                Current.InitialFreezeTime = time;
                Current.Freeze = true;
            }
        }
        /// <summary>
        /// Starts a countdown that PreDrawLogic turns into a fading alpha. When it reaches zero it
        /// pauses the game, opens triggerGUI and stops the music. Because FreezeTime is set, Update
        /// also halts the world during the fade.
        /// </summary>
        public static void DoFade(float time, string triggerGUI)
        {
            if (Current != null)
            {
                Current.AfterFadeGUI = triggerGUI;
                Current.FadeOut = true;
                Current.FreezeTime = time;
                Current.InitialFreezeTime = time;
            }
        }
        #endregion
        /// <summary>
        /// Baked map chunks. This stays null until LoadingDraw fills it, and PreDrawLogic draws the
        /// map only when it is non-null.
        /// </summary>
        List<MapPart> MapParts;
        /// <summary>
        /// Set to null once baking finishes, so after loading only MapParts hold the map's image.
        /// </summary>
        Tilemap Map;
        List<WOTileLayer> WOTLs;

        Texture2D background;
        Rectangle bgSourceRect = new Rectangle(),
                  bgDestinationRect = new Rectangle();

        /// <summary>
        /// Denominator for the fade alpha, while FreezeTime is the remaining countdown.
        /// </summary>
        float InitialFreezeTime;
        float FreezeTime;
        /// <summary>
        /// Starts each level at minus StartDelay and counts up. Negative values mean the intro
        /// fade-in is still running.
        /// </summary>
        float Time = 1.0f;
        /// <summary>
        /// Alpha applied when the render target is copied to the screen.
        /// </summary>
        float alpha;
        public PuzzleState(DeRailGame game, string name, bool activate)
            : base(game, name, activate)
        {
        }
        /// <summary>
        /// Counts the level, then stops this state's sounds. If GlobalSettings can advance, it
        /// plays the goal cue and fades to the LevelComplete GUI. Otherwise it sets EndGame, which
        /// PostUpdateLogic handles on its next run.
        /// </summary>
        public void NextLevel()
        {
            PuzzleRun.Current.LevelsPlayed++;
            SoundManager.StopMine(this, AudioStopOptions.AsAuthored);
           
            if (GlobalSettings.Instance.NextLevel())
            {
                SoundManager.PlayCue("Goal_1", this, false, false);
                DoFade(GlobalSettings.Instance.FadeOutTime, "LevelComplete");
            }
            else
            {
                EndGame = true;
            }
        }
        string AfterFadeGUI = "";
        public bool FadeOut = false;
        public bool Freeze = false;
        /// <summary>
        /// The splat sprite fields are read only in PostDrawLogic, and only while DrawSplat is
        /// true.
        /// </summary>
        Vector2 SplatPos = Vector2.Zero;
        float SplatAlpha = 1.0f;
        float SplatFadeTime = 1.0f;
        Sprite SplatSprite;
        bool DrawSplat = false;
        bool EndGame = false;
        /// <summary>
        /// Runs on every activation. The PuzzleRun constructor's result is not kept, so the later
        /// lines rely on it registering itself as PuzzleRun.Current.
        /// </summary>
        protected override void PreLoad()
        {
            GUI.DeactivateCurrent();
            Current = this;
            if (RenderTarget == null)
            {
                RenderTarget = new RenderTarget2D(Game.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            }
            if (PuzzleRun.Current == null)
            {
                new PuzzleRun(true, false, false);
            }
            PuzzleRun.Current.CurrentLevel = GlobalSettings.Instance.CurrentLevel;
            PuzzleRun.Current.CurrentTime = new TimeSpan(0);
            PuzzleRun.Current.CurrentExtrasScore = 0;
            PuzzleRun.Current.CurrentExtraLife = 0;
            PuzzleRun.Current.HasCheckpoint = false;
            ObjectManager = new ObjectManager(Game);
            // Managers from an earlier activation are removed by name so they do not pile up when
            // new ones are added below.
            if (DrawManagerCount > 0)
            {
                RemoveDrawManager(GetDrawManager("BasicDrawManager"));
                RemoveDrawManager(GetDrawManager("SpriteDrawManager"));
            }
            if (UpdateManagerCount > 0)
            {
                RemoveUpdateManager(GetUpdateManager("BasicUpdateManager"));
            }
            font = Game.Content.Load<SpriteFont>("Fonts\\LevelCaption");
            AddDrawManager(new BasicDrawManager(Game));
            AddUpdateManager(new BasicUpdateManager(Game));
            // The numbers are layer orders: background particles 0, player 2, front 3, particles
            // 4.
            AddDrawManager(new BasicDrawManager(Game, "PlayerLayer", 2));
            AddDrawManager(new BasicDrawManager(Game, "FrontLayer", 3));
            AddDrawManager(new ParticleDrawManager(Game,"ParticleDrawManager", 4));
            AddDrawManager(new ParticleDrawManager(Game, "BGParticleDrawManager", 0));
            AddDrawManager(new SpriteDrawManager(Game));

            LevelSettings.Load(GlobalSettings.Instance.CurrentLevelName);
            LevelSettings.Save(GlobalSettings.Instance.CurrentLevelName);
            // The time score starts at the target, and PostUpdateLogic counts it down.
            PuzzleRun.Current.CurrentTimeScore = LevelSettings.TargetScore;
            // For example, a StartDelay of 2 sets Time to -2, so the screen fades in over two
            // seconds before input is enabled.
            Time = -LevelSettings.StartDelay;
            // DoneLoading means this state was loaded before and DoLoad will not rebuild the
            // player. The existing player is therefore reset and registered with the new
            // ObjectManager, using the same settings DoLoad applies, so both paths must stay in
            // step.
            if (DoneLoading)
            {
                // The added vector extends the far edges by 16, matching the bounds LoadingDraw
                // bakes.
                ObjectManager.ObjectTree = new OctTree(Map.GetEdges() + new Vector4(0, 16, 16, 0));
                player.JumpAbility = GlobalSettings.Instance.JumpAbility * 60;
                player.DoubleJumpAbility = GlobalSettings.Instance.DoubleJumpAbility * 60;
                player.SmashForce = GlobalSettings.Instance.SmashForce * 60;
                player.Speed = GlobalSettings.Instance.Speed * 60;
                player.Position = LevelSettings.StartPosition;
                player.DisableInput = true;
                player.HasHitEnd = false;
                ObjectManager.RegisterObject(player);
                GetDrawManager("PlayerLayer").Subscribe(player);
                GetUpdateManager("BasicUpdateManager").Subscribe(player);
                Game.ViewPort.Position = LevelSettings.ViewportStart;
                ObjectExtractor.SpawnObjects(ref WOTs, ref WOTLs);
            }
            // The cue is started as looping, and PreDrawLogic stops it after a fade.
            if (!string.IsNullOrEmpty(LevelSettings.MusicCue))
            {
                SoundManager.PlayCue(LevelSettings.MusicCue, this, true);
            }
            base.PreLoad();
        }
        /// <summary>
        /// Disposes each baked texture that is not already disposed, then clears the list and the
        /// registered objects.
        /// </summary>
        protected override void DoDeactivate()
        {
            foreach (MapPart c in MapParts)
            {
                if (!c.Texture.IsDisposed)
                {
                    c.Texture.Dispose();
                }
            }
            MapParts.Clear();
            ObjectManager.Flush();
            base.DoDeactivate();
        }
        
        /// <summary>
        /// Builds level content. Shared assets and particle systems are created only when the
        /// static caches lack them, while the map and player are created per load.
        /// </summary>
        protected override void DoLoad()
        {
            if (Tilesets == null)
            {
                Tilesets = Tileset.LoadTilesets(Game.Content);
            }
            if (FreezeBackground == null)
            {
                FreezeBackground = Game.Content.Load<Texture2D>("GUI\\grey");
            }
            
            Map = Tilemap.LoadMap(GlobalSettings.Instance.CurrentLevelName);
            // With no background name, background stays null and PreDrawLogic skips the tiling.
            if (LevelSettings.BackgroundImage != "")
            {
                background = Game.Content.Load<Texture2D>("Maps\\Backgrounds\\" + LevelSettings.BackgroundImage);
            }
            if (background != null) {
                bgSourceRect.Width = background.Width;
                bgSourceRect.Height = background.Height;
            }
                ObjectManager.ObjectTree = new OctTree(Map.GetEdges() + new Vector4(0, 16, 16, 0));
                // System 20 stands as the check for the whole set. The constructors are discarded,
                // so the GetSystem calls below rely on each system registering itself under the id
                // passed.
                if (BreakablePS.GetSystem(20)==null)
                {
                    Effect effect = null;
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin"), 20);
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin2"), 21);
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin3"), 22);
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin4"), 23);
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin5"), 24);
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin6"), 25);
                    new BreakablePS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\Spin7"), 26); 

                    new PickupPS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\200_particle"), 200);
                    new PickupPS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\400_particle"), 400); 
                    new PickupPS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\600_particle"), 600); 
                    new PickupPS(GraphicsDevice, effect,  Game.Content.Load<Texture2D>("Particles\\800_particle"), 800); 
                    new PickupPS(GraphicsDevice, effect,  Game.Content.Load<Texture2D>("Particles\\1k_particle"), 1000); 
                    // The last argument is the key later passed to PickupPS.GetSystem.
                    new PickupPS(GraphicsDevice, effect,  Game.Content.Load<Texture2D>("Particles\\1up_particle"), 1 );

                }
                if (EnemyPS.GetSystem() == null)
                {
                    Effect effect = null;
                    new EnemyPS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\enemyparticle"));
                }
                ObjectManager.RegisterObject(EnemyPS.GetSystem());
                if (PlayerPS.GetSystem() == null)
                {
                    Effect effect = null;
                    new PlayerPS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Particles\\playerparticle"));
                }
                ObjectManager.RegisterObject(PlayerPS.GetSystem());

                if (SplatPS.GetSystem() == null)
                {
                    Effect effect = null;
                    new SplatPS(GraphicsDevice, effect, Game.Content.Load<Texture2D>("Sprites\\character_death"));
                }
                ObjectManager.RegisterObject(SplatPS.GetSystem());
                ObjectManager.RegisterObject(BreakablePS.GetSystem(20));
                ObjectManager.RegisterObject(BreakablePS.GetSystem(21));
                ObjectManager.RegisterObject(BreakablePS.GetSystem(22));
                ObjectManager.RegisterObject(BreakablePS.GetSystem(23));
                ObjectManager.RegisterObject(BreakablePS.GetSystem(24));
                ObjectManager.RegisterObject(BreakablePS.GetSystem(25));
                ObjectManager.RegisterObject(BreakablePS.GetSystem(26));
                
                ObjectManager.RegisterObject(PickupPS.GetSystem(1));
                ObjectManager.RegisterObject(PickupPS.GetSystem(1000));
                ObjectManager.RegisterObject(PickupPS.GetSystem(800));
                ObjectManager.RegisterObject(PickupPS.GetSystem(600));
                ObjectManager.RegisterObject(PickupPS.GetSystem(400));
                ObjectManager.RegisterObject(PickupPS.GetSystem(200));
                    // The systems are static and outlive a level, so particles left from the
                    // previous one are cleared here.
                    BreakablePS.FlushAll();
                    EnemyPS.GetSystem().Flush();
                    PlayerPS.GetSystem().Flush();
                PickupPS.FlushAll();
                    SplatPS.GetSystem().Flush();
                // Loaded once. If the XML file is absent, the list stays empty.
                if (WOTs == null)
                {
                    WOTs = new List<WOTileset>();
                    if (File.Exists("Content/Tilesets/ObjectTileSet.xml"))
                    {
                        Stream stream = File.OpenRead("Content/Tilesets/ObjectTileSet.xml");
                        WOTs.Add((WOTileset)WOTSerializer.Deserialize(stream));
                        stream.Close();
                    }
                }
                ObjectExtractor.ExtractObjects(ref Map, ref Tilesets, ref WOTs);
                // Sprite 100 is used for a director's-cut run and sprite 1 otherwise, starting
                // with facing "Right".
                player = new PlayerObject(LevelSettings.StartPosition, Game.SpriteManager.GetSprite(PuzzleRun.Current.DirectorsCut ? 100 : 1), "Right");
                player.JumpAbility = GlobalSettings.Instance.JumpAbility * 60;
                player.DoubleJumpAbility = GlobalSettings.Instance.DoubleJumpAbility * 60;
                player.SmashForce = GlobalSettings.Instance.SmashForce * 60;
                player.Speed = GlobalSettings.Instance.Speed * 60;
                // Input stays off until Time reaches zero in PostUpdateLogic.
                player.DisableInput = true;
                player.HasHitEnd = false;
                player.TelePort(LevelSettings.StartPosition);
                ObjectManager.RegisterObject(player);
                GetDrawManager("PlayerLayer").Subscribe(player);
                GetUpdateManager("BasicUpdateManager").Subscribe(player);
                SplatSprite = Game.SpriteManager.GetSprite(101);
                Game.ViewPort.Position = LevelSettings.ViewportStart;
            // Forces a collection after the loading allocations.
            GC.Collect();
            base.DoLoad();
        }
        PlayerObject player;
        
        /// <summary>
        /// Advances the fade, redirects drawing into RenderTarget, then clears to the level colour
        /// and paints the tiled background and baked map parts beneath everything drawn later.
        /// </summary>
        protected override void PreDrawLogic(GameTime gameTime)
        {
            if (FadeOut)
            {
                if (FreezeTime <= 0)
                {
                    Freeze = false;
                    FadeOut = false;
                    Game.Paused = true;
                    GUI.ActivateGUI(AfterFadeGUI);
                    SoundManager.StopCue(LevelSettings.MusicCue, this, AudioStopOptions.AsAuthored, true);
                }
                else
                {
                    // For example, a fade of 2 seconds with 0.5 left gives an alpha of 0.25.
                    alpha = FreezeTime / InitialFreezeTime;
                }
            }
            if (RenderTarget != null)
            {
                GraphicsDevice.SetRenderTarget(RenderTarget);
            }
            
            if (MapParts != null)
            {
                GraphicsDevice.Clear(new Microsoft.Xna.Framework.Color(LevelSettings.BackgroundColor));

                if (background != null)
                {
                    // The offset is taken relative to ViewportStart, so the image sits at the
                    // origin when the level starts. The loops wrap it into the range from minus
                    // the size to zero. For example, with a width of 512, -1300 becomes -276 and
                    // 100 becomes -412.
                    Vector2 bgPosition = -(Game.ViewPort.Position - LevelSettings.ViewportStart);
                    while (bgPosition.Y < -background.Height)
                    {
                        bgPosition.Y += background.Height;
                    }
                    while (bgPosition.Y > 0)
                    {
                        bgPosition.Y -= background.Height;
                    }
                    while (bgPosition.X < -background.Width)
                    {
                        bgPosition.X += background.Width;
                    }
                    while (bgPosition.X > 0)
                    {
                        bgPosition.X -= background.Width;
                    }
                    float startX = bgPosition.X;
                    SpriteBatch.Begin();
                    // Tiles copies of the image row by row until the view's width and height are
                    // covered.
                    while (bgPosition.Y < Game.ViewPort.View.Height)
                    {
                        bgPosition.X = startX;
                        while (bgPosition.X < Game.ViewPort.View.Width)
                        {
                            SpriteBatch.Draw(background, bgPosition, Color.White);
                            bgPosition.X += background.Width;
                        }
                        bgPosition.Y += background.Height;
                    }
                    SpriteBatch.End();
                }
                SpriteBatch.Begin(
                    SpriteSortMode.Immediate,
                    BlendState.NonPremultiplied);
                // The view rectangle is in world coordinates, taken from the camera position and
                // screen size, for MapPart.Draw.
                Rectangle view = new Rectangle((int)(Game.ViewPort.Position.X), (int)(Game.ViewPort.Position.Y), Game.ViewPort.View.Width, Game.ViewPort.View.Height);
                for (int i = 0; i < MapParts.Count; i++)
                {
                    MapParts[i].Draw(SpriteBatch, ref view);
                }
                SpriteBatch.End();


            }
        }
        /// <summary>
        /// Draws the splat and, while paused or during PauseTime, a grey overlay over the whole
        /// scene. It then switches back to the back buffer and copies RenderTarget onto it.
        /// </summary>
        protected override void PostDrawLogic(GameTime gameTime)
        {

            SpriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.NonPremultiplied);
            if (DrawSplat)
            {
                if (SplatSprite != null)
                {
                    SplatSprite.Draw(SplatPos - Game.ViewPort.Position, "Idle", true, 0, Game.ViewPort.View, SpriteBatch, new Microsoft.Xna.Framework.Color(1, 1, 1, SplatAlpha));
                }
            }
            if(Game.Paused || ((JumpnBounce)Game).PauseTime > 0f)
            {
                SpriteBatch.Draw(FreezeBackground, Vector2.Zero, Microsoft.Xna.Framework.Color.White);
            }
            SpriteBatch.End();
            if (RenderTarget != null)
            {
                GraphicsDevice.SetRenderTarget(null);
                // RenderTarget2D is a Texture2D, so the finished frame can be drawn directly.
                Texture = RenderTarget;
                    GraphicsDevice.Clear(new Microsoft.Xna.Framework.Color(LevelSettings.BackgroundColor));
                    SpriteBatch.Begin(
                        SpriteSortMode.Deferred,
                        BlendState.NonPremultiplied);
                    // The whole frame is tinted by alpha, so at 0 only the clear colour shows. The
                    // destination is SafeArea1280p when DownScale is set and the view otherwise.
                    SpriteBatch.Draw(Texture, JumpnBounce.DownScale ? Game.SafeArea1280p : Game.ViewPort.View, new Microsoft.Xna.Framework.Color(1, 1, 1, alpha));
                    SpriteBatch.End();

            }
            base.PostDrawLogic(gameTime);
        }
        protected override void LoadingLogic(GameTime gameTime)
        {

            base.LoadingLogic(gameTime);
            // The HUD opens only after loading has finished and the loading screen has faded to
            // zero.
            if (DoneLoading && LoadingScreenAlpha <= 0)
            {
                GUI.ActivateGUI("HUD");
            }
        }
        /// <summary>
        /// After loading, and only while MapParts is null, this steps the camera across the map in
        /// 640×360 steps. For each step it draws the map into PartRenderTarget and copies the
        /// pixels into a new texture.
        /// </summary>
        protected override void LoadingDraw(GameTime gameTime)
        {
            if (DoneLoading)
            {
                if (MapParts == null)
                {
                    if (PartRenderTarget == null)
                    {
                        PartRenderTarget = new RenderTarget2D(GraphicsDevice, 640, 360, false, SurfaceFormat.Color, DepthFormat.None);
                    }
                    const int width = 640;
                    const int height = 360;
                    MapParts = new List<MapPart>();
                    Vector4 Edges = Map.GetEdges();
                    // Edges hold left in W, top in X, right in Y and bottom in Z. For example,
                    // with W 0 and Y 1264, the end is 1280, so columns start at 0 and 640, giving
                    // two columns.
                    Vector2 mapBegin = new Vector2(Edges.W, Edges.X);
                    Vector2 mapEnd = new Vector2(Edges.Y + 16, Edges.Z + 16);
                    // The camera is moved to drive Map.Draw and is restored afterwards, so play
                    // starts from the real view.
                    Vector2 savedViewPosition = Game.ViewPort.Position;
                    Game.ViewPort.Position = mapBegin;
                    // One buffer is reused for every chunk's pixel copy.
                    Color[] data = new Color[width * height];
                    Map.View = new Rectangle(0, 0, width, height);
                    while (Game.ViewPort.Position.Y < mapEnd.Y)
                    {
                        Game.ViewPort.Position.X = mapBegin.X;
                        while (Game.ViewPort.Position.X < mapEnd.X)
                        {
                            GraphicsDevice.SetRenderTarget(PartRenderTarget);
                            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Transparent);
                            Map.Position = -Game.ViewPort.Position;
                            Map.Draw(Tilesets, Game.SpriteBatch);
                            // The target must be released before its data is read.
                            GraphicsDevice.SetRenderTarget(null);
                            Texture2D texture = new Texture2D(GraphicsDevice, width, height, false, SurfaceFormat.Color);
                            PartRenderTarget.GetData<Color>(data);
                            texture.SetData<Color>(data);
                            MapParts.Add(new MapPart(Game.ViewPort.Position, texture));
                            Game.ViewPort.Position.X += width;
                        }
                         Game.ViewPort.Position.Y += height;
                    }
                    Map = null;
                    Game.ViewPort.Position = savedViewPosition;
                }
            }
            base.LoadingDraw(gameTime);
        }
        /// <summary>
        /// While a freeze or fade countdown runs, the countdown is the only thing that advances,
        /// because the method returns before the base update. Freeze is cleared once the countdown
        /// ends.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (FreezeTime > 0)
            {
                FreezeTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                return;
            }
            Freeze = false;
            base.Update(gameTime);
        }
        /// <summary>
        /// The camera follows the player only when the viewport minimum and maximum differ. It is
        /// pushed so the player stays at least the padding away from each edge, then clamped to the
        /// level's bounds. For example, with a padding of 200, a player at 1000 and a viewport at
        /// 900, the viewport moves to 800.
        /// </summary>
        protected override void PostUpdateLogic(GameTime gameTime)
        {
            if((LevelSettings.ViewportMaximum - LevelSettings.ViewportMinimum).LengthSquared() > 0)
            {
                if (Game.ViewPort.Position.X > player.Position.X - LevelSettings.ViewportPadding.X)
                {
                    Game.ViewPort.Position.X = player.Position.X - LevelSettings.ViewportPadding.X;
                } else if(Game.ViewPort.Position.X + Game.ViewPort.View.Width < player.Position.X + LevelSettings.ViewportPadding.X) {
                    Game.ViewPort.Position.X = player.Position.X + LevelSettings.ViewportPadding.X - Game.ViewPort.View.Width;
                }
                if (Game.ViewPort.Position.Y > player.Position.Y - LevelSettings.ViewportPadding.Y)
                {
                    Game.ViewPort.Position.Y = player.Position.Y - LevelSettings.ViewportPadding.Y;
                } else if(Game.ViewPort.Position.Y + Game.ViewPort.View.Height < player.Position.Y + LevelSettings.ViewportPadding.Y) {
                    Game.ViewPort.Position.Y = player.Position.Y + LevelSettings.ViewportPadding.Y - Game.ViewPort.View.Height;
                }
                if (Game.ViewPort.Position.X > LevelSettings.ViewportMaximum.X)
                {
                    Game.ViewPort.Position.X = LevelSettings.ViewportMaximum.X;
                }
                else if (Game.ViewPort.Position.X < LevelSettings.ViewportMinimum.X)
                {
                    Game.ViewPort.Position.X = LevelSettings.ViewportMinimum.X;
                }
                if (Game.ViewPort.Position.Y > LevelSettings.ViewportMaximum.Y)
                {
                    Game.ViewPort.Position.Y = LevelSettings.ViewportMaximum.Y;
                }
                else if (Game.ViewPort.Position.Y < LevelSettings.ViewportMinimum.Y)
                {
                    Game.ViewPort.Position.Y = LevelSettings.ViewportMinimum.Y;
                }
            }
            Time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if(Time < 0)
            {
                // For example, with a StartDelay of 2 and a Time of -0.5, alpha is 1 - 0.25 =
                // 0.75.
                alpha = 1.0f - (-Time / LevelSettings.StartDelay);
               
            }
            // This runs once, when the delay ends: input is enabled and the view is fully shown.
            if (Time >= 0 && player.DisableInput)
            {
                player.DisableInput = false;
                alpha = 1.0f;
            }

            // The run time includes the start delay.
            PuzzleRun.Current.CurrentTime += gameTime.ElapsedGameTime.Duration();
          
            // The score falls by ScorePerSecond, truncated to whole points. For example, a target
            // of 5000, a rate of 10 and a Time of 30.5 give 4695. Once the score reaches zero or
            // below, it is held at 0 from the next frame.
            if (PuzzleRun.Current.CurrentTimeScore > 0)
            {
                PuzzleRun.Current.CurrentTimeScore = LevelSettings.TargetScore - (int)(Time * LevelSettings.ScorePerSecond);
            }
            else
            {
                PuzzleRun.Current.CurrentTimeScore = 0;
            }

            // Start pauses the game and the music and opens the pause menu.
            if (InputHelper.Instance.IsButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
            {
                GC.Collect();
                Game.Paused = true;
                SoundManager.PauseCue(LevelSettings.MusicCue, this, this, true);
                GUI.ActivateGUI("PauseMenu");
            }

            // The run is applied before choosing between an end cinematic and the highscore table.
            // The cinematic plays for a director's-cut run or when the director's cut is not yet
            // unlocked.
            if (EndGame)
            {
                PuzzleRun.Current.ApplyCurrent(true);
                GUI.DeactivateCurrent();
                if (PuzzleRun.Current.DirectorsCut || !SaveGame.SaveGame.Current.DirectorsCutUnlocked)
                {
                    SaveGame.SaveGame.Current.Code = 1088848108;
                    string name = PuzzleRun.Current.DirectorsCut ? "DirectorsCut_End" : "MainGame_End";
                    // An existing state with the same name is deleted so a new Cinematic can be
                    // created and activated.
                    if(GameState.GameStateExists(name))
                    {
                        GameState.DeleteState(name);
                    }
                    new Cinematic(name);
                    GameState.Activate(name);
                } else
                {
                    GUIFactory.StartHighscoreTable(this);
                }
            }
            base.PostUpdateLogic(gameTime);
        }
    }
}
