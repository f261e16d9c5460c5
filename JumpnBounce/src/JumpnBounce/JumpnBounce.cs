using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Objects.Particles;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GameStates;

using DeRailInput;

using JumpnBounce.GUI_Stuff;
using JumpnBounce.SaveGame;
using JumpnBounce.GameStates;
using JumpnBounce.DrawManagers;
using JumpnBounce.Statics;

namespace JumpnBounce
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class JumpnBounce : DeRailGame
    {
        /// <summary>
        /// When set, PuzzleState draws its 1280x720 frame into SafeArea1280p instead of the full
        /// view.
        /// </summary>
        public static bool DownScale = true;
        public SaveManager SaveManager;
        /// <summary>
        /// Seconds left in a short pause. While above 0, state updates are skipped and PuzzleState
        /// shows the grey overlay.
        /// </summary>
        public float PauseTime = 0;

        public JumpnBounce()
            : base(true, false)
        {
            SaveManager = new SaveManager();
            Components.Add(new InputHelper(this));
            new SoundManager(this, @"XBox\JBSound", @"XBox\Sound Bank", @"XBox\Wave Bank");
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            ParticleFactory.Initialize(GraphicsDevice);

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            GlobalSettings.LoadSettings();
            ViewPort.Position = new Vector2(0, 0);
            // Scaled by 60 like the player abilities in PuzzleState (a setting of 0.5 gives 30).
            Physics.gravity = GlobalSettings.Instance.Gravity * 60;
            new MainMenu(this);
            new Intro(this);
            GameState.Activate("Intro");
        }


        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Settings can be null if content loading never reached LoadSettings.
            if (GlobalSettings.Instance != null)
                GlobalSettings.Instance.SaveSettings();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void UpdateLogic(GameTime gameTime)
        {
            // The current GUI keeps updating while the game is paused or the Guide is open, so
            // menus still respond.
            if (!Guide.IsVisible && !Paused && PauseTime <= 0)
            {
                SpriteManager.Update(gameTime);
                if (GameState.Current != null)
                    GameState.Current.Update(gameTime);
            }
            if (GUI.Current != null)
                GUI.Current.Update(gameTime);
        }

        protected override void Update(GameTime gameTime)
        {
            // The SaveManager is updated every frame, even when paused.
            SaveManager.Update(gameTime);
            if (PauseTime > 0)
            {
                PauseTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            base.Update(gameTime);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
        }

    }
}
