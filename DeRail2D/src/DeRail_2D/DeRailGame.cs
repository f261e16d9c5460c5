/*
 * Root game object: it publishes itself through the static Instance, sets up a 1280x720 back
 * buffer, viewport and sprite manager, and each frame drives the current GameState and the current
 * GUI. Update runs game logic only while the Guide is hidden and the game is not paused. It pauses
 * sounds on the frame the Guide appears, resumes them on the frame it goes, and then runs at most
 * one queued guide action. Draw draws the current state, then the current GUI, and exiting stops
 * all work through WorkManager before the base handling.
 */
using System;
using System.Collections.Generic;

using Sprites;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using DeRail_2D.Components;
using DeRail_2D.Components.Debug;
using DeRail_2D.Components.Threading;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.Sound;

namespace DeRail_2D
{
    public delegate void GuideDelegate();

    public class DeRailGame : Game
    {
        private static DeRailGame instance;
        public static DeRailGame Instance
        {
            get { return instance; }
            // Assigned by the constructor, so it refers to the most recently constructed game.
            private set { instance = value; }
        }

        public Random Random
        {
            get;
            private set;
        }

        public GraphicsDeviceManager Graphics
        {
            get;
            protected set;
        }

        public SpriteBatch SpriteBatch
        {
            get;
            protected set;
        }

        public SpriteManager SpriteManager
        {
            get;
            set;
        }

        public DeRailViewPort ViewPort
        {
            get;
            set;
        }

        /// <summary>
        /// Covers X 130 to 1151 and Y 74 to 647 of a 1280x720 screen.
        /// </summary>
        public Rectangle SafeArea1280p = new Rectangle(130, 74, 1021, 573);
        public Texture2D SafeAreaTexture;

        public PerformanceTracker PerformanceTracker = new PerformanceTracker();
        public PerformanceHUD PerformanceHUD;

        /// <summary>
        /// Run one per Update while the Guide is hidden; an action is dequeued only after it
        /// returns, so one that throws stays at the head and runs again next frame.
        /// </summary>
        public Queue<GuideDelegate> GuideActions = new Queue<GuideDelegate>();

        public bool Paused = false;
        private bool isVerticalSync = false;
        public bool VerticalSync
        {
            get
            {
                return isVerticalSync;
            }
            set
            {
                // Fixed time steps are switched on or off together with vertical sync.
                IsFixedTimeStep = value;
                Graphics.SynchronizeWithVerticalRetrace = value;
                isVerticalSync = value;
            }
        }

        private bool isFullScreen = false;
        public bool Fullscreen
        {
            get
            {
                return isFullScreen;
            }
            set
            {
                Graphics.IsFullScreen = value;
                isFullScreen = value;
            }
        }

        public DeRailGame(bool verticalSync, bool fullscreen)
        {
            Instance = this;

            // Content
            Content.RootDirectory = "Content";

            // Init Services
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferHeight = 720;
            Graphics.PreferredBackBufferWidth = 1280;

            ViewPort = new DeRailViewPort();
            ViewPort.View = new Rectangle(0, 0, 1280, 720);

            // These setters write into Graphics, so they must follow its creation.
            VerticalSync = verticalSync;
            Fullscreen = fullscreen;

            SpriteManager = new SpriteManager(this);
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }

        /// <summary>
        /// Picks the first adapter whose description contains PerfHUD; with no match the event's
        /// adapter stays as it was.
        /// </summary>
        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            foreach (GraphicsAdapter adap in GraphicsAdapter.Adapters)
            {
                if (adap.Description.Contains("PerfHUD"))
                {
                    e.GraphicsDeviceInformation.Adapter = adap;
                    break;
                }
            }
        }

        protected override void LoadContent()
        {
            // SpriteBatch needs the graphics device, so it is null until LoadContent runs.
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            PerformanceHUD = new PerformanceHUD(this);
        }

        protected virtual void UpdateLogic(GameTime gameTime)
        {
            if (!Guide.IsVisible && !Paused)
            {
                    SpriteManager.Update(gameTime);
                if (GameState.Current != null)
                {
                    GameState.Current.Update(gameTime);
                }
            }
            // The GUI updates even while paused or while the Guide is shown.
            if (GUI.Current != null)
            {
                GUI.Current.Update(gameTime);
            }
        }

        protected bool GuideCame
        {
            // True only on the frame the Guide turns visible, judged against PrevGuideVisible
            // saved at the end of the last Update.
            get { return Guide.IsVisible && !PrevGuideVisible; }
        }
        protected bool GuideWent
        {
            get { return !Guide.IsVisible && PrevGuideVisible; }
        }
        protected bool PrevGuideVisible = false;
        protected override void Update(GameTime gameTime)
        {
            PerformanceTracker.UpdateStart();

            UpdateLogic(gameTime);

            if (GuideCame)
            {
                SoundManager.PauseAllPlaying(this);
            }
            else if (GuideWent)
            {
                SoundManager.ResumeAllPaused(this);
            }
            // Saved after the edge checks so the next frame compares with this one.
            PrevGuideVisible = Guide.IsVisible;

            if (!Guide.IsVisible && GuideActions.Count > 0)
            {
                try
                {
                    GuideActions.Peek()();
                    GuideActions.Dequeue();
                }
                catch (Exception)
                {

                }
            }

            // Base Update updates the registered game components, including the
            // GamerServicesComponent added in the constructor.
            base.Update(gameTime);

            PerformanceTracker.UpdateEnd(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            PerformanceTracker.DrawStart();

            if (GameState.Current != null)
            {
                GameState.Current.Draw(gameTime);
            }
            if (GUI.Current != null)
            {
                GUI.Current.Draw(gameTime);
            }

            base.Draw(gameTime);

            PerformanceTracker.DrawEnd();
        }

        protected override void OnExiting(Object sender, ExitingEventArgs args)
        {
            WorkManager.StopAll();

            base.OnExiting(sender, args);
        }
    }
}
