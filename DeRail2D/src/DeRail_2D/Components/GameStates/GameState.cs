/*
 * Represents one screen or mode of the game, owning an ObjectManager plus sorted lists of update
 * and draw managers that it drives each frame. Every instance registers itself by unique name in a
 * static table, and the static Current holds the one active state; activating a state deactivates
 * the previous one, then runs PreLoad, which starts DoLoad as a WorkManager task unless loading
 * already finished. Until DoneLoading is true and the loading screen has faded out, Update and
 * Draw run only the loading fade and loading-screen drawing; afterwards they update all managers
 * in priority order and draw through the draw managers between overridable pre and post hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using DeRail_2D;
using DeRailInput;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.GameStates
{
    public class GameState : DeRailDrawableComponent
    {
        #region Properties
        public string Name { get; set; }
        public ObjectManager ObjectManager { get; protected set; }
        public bool Updating { get; protected set; }
        public bool Drawing { get; protected set; }
        public bool DoneLoading { get; protected set; }
        /// <summary>
        /// Static, so the loading screen texture is loaded at most once and shared by all states.
        /// </summary>
        protected static Texture2D StandardLoadingScreen { get; set; }
        protected static Sprite StandardAnimatedLoadingScreen { get; set; }
        /// <summary>
        /// Starts just above zero so Update and Draw take the loading path even if loading is
        /// already done; it then rises to 1 and falls back to 0.
        /// </summary>
        protected float LoadingScreenAlpha = 0.01f;
        /// <summary>
        /// True while the loading screen fades in; fading out only starts after this turns false.
        /// </summary>
        protected bool LoadingFadeIn = true;
        public int DrawManagerCount
        {get{ if (DrawManagers != null) return DrawManagers.Count; return 0;}}
        public int UpdateManagerCount
        { get { if (UpdateManagers != null) return UpdateManagers.Count; return 0; } }
        private List<UpdateManager> UpdateManagers { get; set; }
        private List<DrawManager> DrawManagers { get; set; }
        /// <summary>
        /// Name lookups for the manager lists; the lists give the priority order, these give access
        /// by name, and the two must be kept in step.
        /// </summary>
        private Dictionary<string, UpdateManager> QuickUpdateManagers { get; set; }
        private Dictionary<string, DrawManager> QuickDrawManagers { get; set; }
        protected SpriteBatch SpriteBatch {
            get ;
            set;
        }
        #endregion
        #region Statics
        /// <summary>
        /// Registry of every constructed state by name, used by the static Activate,
        /// GameStateExists and DeleteState.
        /// </summary>
        private static Dictionary<string, GameState> GameStates = new Dictionary<string, GameState>();
        public static GameState Current { get; protected set; }
        public static bool AnyoneActive { get { return Current != null; } }
        #endregion

        #region Constructor
        public GameState(DeRailGame game, string name, ObjectManager objectmanager,
            List<UpdateManager> updatemanagers, List<DrawManager> drawmanagers,
            bool activate)
            : base(game)
        {
            SpriteBatch = game.SpriteBatch;
            Name = name;
            // A duplicate name throws before this state is added to the registry.
            if(GameStates.ContainsKey(name))
                throw new Exception("GameState with this name (\""+name+"\") already exists.");
            DoneLoading = false;
            // The given lists are kept, not copied, so the Sort calls below reorder the caller's
            // lists too.
            UpdateManagers = updatemanagers;
            DrawManagers = drawmanagers;
            ObjectManager = objectmanager;
            QuickDrawManagers = new Dictionary<string, DrawManager>();
            QuickUpdateManagers = new Dictionary<string, UpdateManager>();
            foreach (DrawManager dm in DrawManagers)
            {
                // Dictionary.Add throws on two managers with the same Name, which aborts
                // construction before the state is registered.
                QuickDrawManagers.Add(dm.Name, dm);
            }
            foreach (UpdateManager um in UpdateManagers)
            {
                QuickUpdateManagers.Add(um.Name, um);
            }
            GameStates.Add(Name, this);
            // Sorting uses each manager's CompareTo, giving ascending Priority, so lower values
            // update and draw first.
            UpdateManagers.Sort();
            DrawManagers.Sort();
            // Activating last means PreLoad and DoLoad see a fully built state.
            if (activate)
                Activate();
        }
        public GameState(DeRailGame game, string name,bool activate)
            : this(game, name,new ObjectManager(game),
            new List<UpdateManager>(),new List<DrawManager>(), activate)
        {
        }
        public GameState(DeRailGame game, string name, ObjectManager objectmanager,
            bool activate)
            : this(game, name, objectmanager,
            new List<UpdateManager>(), new List<DrawManager>(), activate)
        {
        }
        #endregion

        #region Management (Activation/Deactivation/GameState-management)
        ///<summary>
        ///Wether or not this GameState is active
        ///</summary>
        public bool Active
        {
            get
            {
                return Current == this;
            }
            // Changes state only when the value differs, going through Activate or Deactivate.
            set
            {
                if (value)
                {
                    if (!Active)
                        Activate();
                }
                else
                {
                    if (Active)
                        Deactivate();
                }
            }
        }
        ///<summary>
        ///Activates this GameState
        ///</summary>
        public void Activate()
        {
            if (!Active)
            {
                if (AnyoneActive)
                {
                    // The previous state only gets its DoDeactivate hook; Current is overwritten
                    // right after instead of being cleared.
                    Current.DoDeactivate();
                }
                // Current is set before PreLoad so code run during loading already sees this state
                // as active.
                Current = (this);
                PreLoad();
                DoActivate();
            }
        }
        ///<summary>
        ///Deactivates this GameState
        ///</summary>
        public void Deactivate()
        {
            if (Active)
            {
                DoDeactivate();
                // With Current null, AnyoneActive becomes false, which the managers check when
                // removing null subscribers.
                Current = null;
            }
        }
        ///<summary>
        ///Activate a GameState with the given name
        ///</summary>
        public static void Activate(string statename)
        {
            if (!GameStates.ContainsKey(statename))
                throw new Exception(string.Format("Cannot activate state \"{0}\". State does not exist", statename));
            // Unknown names throw instead of being ignored.
            GameStates[statename].Activate();
        }
        public static bool GameStateExists(string gamestate)
        {
            return GameStates.ContainsKey(gamestate);
        }
        public static void DeleteState(string statename)
        {
            if (!GameStateExists(statename))
                return;
            // Deleting the active state deactivates it first, leaving no state active; the
            // registry entry goes away but the object itself is left as it is.
            if (Current != null)
                if (Current.Name == statename)
                {
                    Current.Deactivate();
                }
            GameStates.Remove(statename);
        }

        protected virtual void DoActivate()
        {
            // Each activation clears the game's pause flag and refreshes InputHelper.
            Game.Paused = false;
            InputHelper.Instance.Refresh();
        }

        protected virtual void DoDeactivate()
        {
        }

        protected virtual void PreLoad()
        {
            // Failures to load the texture are swallowed, leaving it null so the next activation
            // tries again.
            if (StandardLoadingScreen == null)
                try
                {
                    StandardLoadingScreen = Game.Content.Load<Texture2D>("GUI\\LoadingScreens\\Standard");
                }
                catch(Exception)
                {
                }
            if (StandardAnimatedLoadingScreen == null)
            {
            }
            // Progress counters are reset on every activation, even when loading is skipped below.
            LoadProgress = 0;
            TotalLoadAmount = 0;
            // A state that finished loading once does not load again on later activations.
            if (DoneLoading)
            {
                return;
            }
            WorkManager.NewTask(new WorkItem(DoLoad), true);
        }
        protected virtual void DoLoad()
        {
            // Overrides that load content must end by setting DoneLoading, since Update and Draw
            // stay on the loading path until it is true.
            DoneLoading = true;
        }
        #endregion
        #region Load
        /// <summary>
        /// Volatile so writes from the DoLoad task are read fresh elsewhere; PreLoad resets both to
        /// zero.
        /// </summary>
        public volatile int LoadProgress;
        public volatile int TotalLoadAmount;
        #endregion
        #region Management (Add/Remove Managers)
        /// <summary>
        /// Refuses a manager whose name or instance is already present; otherwise the given
        /// priority overwrites the manager's own before it is inserted and the list re-sorted.
        /// </summary>
        public bool AddUpdateManager(UpdateManager manager, int priority)
        {
            if(UpdateManagers == null)
                throw new Exception("UpdateManager-list has not been properly initialized.");
            if(QuickUpdateManagers.ContainsKey(manager.Name))
            {
                return false;
            }
            else if(UpdateManagers.Contains(manager))
            {
                return false;
            }
            else
            {
                manager.Priority = priority;
                UpdateManagers.Add(manager);
                UpdateManagers.Sort();
                QuickUpdateManagers.Add(manager.Name,manager);
                return true;
            }
        }
        /// <summary>
        /// Keeps the manager's current Priority.
        /// </summary>
        public bool AddUpdateManager(UpdateManager manager)
        {
            return AddUpdateManager(manager, manager.Priority);
        }
        /// <summary>
        /// Same rules as AddUpdateManager, for draw managers.
        /// </summary>
        public bool AddDrawManager(DrawManager manager, int priority)
        {
            if(DrawManagers == null)
                throw new Exception("DrawManager-list has not been properly initialized.");
            if(QuickDrawManagers.ContainsKey(manager.Name))
            {
                return false;
            }
            else if(DrawManagers.Contains(manager))
            {
                return false;
            }
            else
            {
                manager.Priority = priority;
                DrawManagers.Add(manager);
                DrawManagers.Sort();
                QuickDrawManagers.Add(manager.Name,manager);
                return true;
            }
        }
        public bool AddDrawManager(DrawManager manager)
        {
            return AddDrawManager(manager, manager.Priority);
        }
        /// <summary>
        /// Presence is decided by the manager's Name; returns false when no manager of that name is
        /// registered.
        /// </summary>
        public bool RemoveDrawManager(DrawManager manager)
        {
            if(DrawManagers == null)
                throw new Exception("DrawManager-list has not been properly initialized.");
            if(QuickDrawManagers.ContainsKey(manager.Name))
            {
                DrawManagers.Remove(manager);
                DrawManagers.Sort();
                QuickDrawManagers.Remove(manager.Name);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Same name-based check as RemoveDrawManager.
        /// </summary>
        public bool RemoveUpdateManager(UpdateManager manager)
        {
            if(UpdateManagers == null)
                throw new Exception("UpdateManager-list has not been properly initialized.");
            if(QuickUpdateManagers.ContainsKey(manager.Name))
            {
                UpdateManagers.Remove(manager);
                UpdateManagers.Sort();
                QuickUpdateManagers.Remove(manager.Name);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Missing names throw, naming both the manager and this state.
        /// </summary>
        public DrawManager GetDrawManager(string name)
        {
            if(!QuickDrawManagers.ContainsKey(name))
                throw new Exception(string.Format("DrawManager \"{0}\" does not exist in GameState \"{1}\"",name,Name));
            return QuickDrawManagers[name];
        }
        public UpdateManager GetUpdateManager(string name)
        {
            if(!QuickUpdateManagers.ContainsKey(name))
                throw new Exception(string.Format("UpdateManager \"{0}\" does not exist in GameState \"{1}\"",name,Name));
            return QuickUpdateManagers[name];
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime)
        {
            Updating = true;
            // While loading, or while the loading screen is still visible, only the fade runs and
            // no manager is updated.
            if(!DoneLoading || LoadingScreenAlpha > 0)
            {
                LoadingLogic(gameTime); 
            }
            else
            {
                PreUpdateLogic(gameTime);
                // Update managers run in ascending Priority order, then draw managers are updated
                // so each one turns its last Draw time into FrameMS.
                foreach(UpdateManager um in UpdateManagers)
                {
                    um.Update(gameTime);
                }
                foreach(DrawManager dm in DrawManagers)
                {
                    dm.Update(gameTime);
                }
                PostUpdateLogic(gameTime);
            }
            base.Update(gameTime);
            Updating = false;
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            Drawing = true;
            // Mirrors Update: the loading screen is drawn until loading is done and the fade-out
            // reaches zero.
            if (!DoneLoading || LoadingScreenAlpha > 0)
            {
                LoadingDraw(gameTime);
            }
            else
            {
                PreDrawLogic(gameTime);
                DrawLogic(gameTime);
                PostDrawLogic(gameTime);
            }
            base.Draw(gameTime);
            Drawing = false;
        }
        #endregion

        #region Logic
        protected virtual void PreUpdateLogic(GameTime gameTime)
        {
        }
        protected virtual void PostUpdateLogic(GameTime gameTime)
        {
        }

        protected virtual void LoadingLogic(GameTime gameTime)
        {
            if (LoadingFadeIn)
            {
                // Alpha changes by 2 per second, so a full fade takes half a second; at 60 frames
                // per second each step is about 0.033, about 30 frames from 0.01 to 1.
                LoadingScreenAlpha += (float)
                    gameTime.ElapsedGameTime.TotalSeconds * 2;
                if(LoadingScreenAlpha > 1f)
                {
                    LoadingScreenAlpha = 1f;
                    LoadingFadeIn = false;
                }
            }
            else if(DoneLoading)
            {
                // Fading out waits both for fade-in to finish and for DoneLoading, so even a quick
                // load shows the screen for about half a second first.
                LoadingScreenAlpha -= (float)
                    gameTime.ElapsedGameTime.TotalSeconds * 2;
            }
        }

        protected virtual void PreDrawLogic(GameTime gameTime)
        {
            // Default background before the draw managers run; overrides may replace it.
            GraphicsDevice.Clear(Color.CornflowerBlue);
        }
        protected virtual void DrawLogic(GameTime gameTime)
        {
            // Draw managers run in ascending Priority order, so managers with higher Priority draw
            // later.
            foreach(DrawManager dm in DrawManagers)
            {
                dm.Draw(gameTime);
            }
        }
        protected virtual void PostDrawLogic(GameTime gameTime)
        {
        }

        protected virtual void LoadingDraw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.NonPremultiplied
                );
            // Centers the texture with integer division, e.g. an 800x600 viewport and a 200x100
            // texture give (300, 250); LoadingScreenAlpha sets its opacity under non-premultiplied
            // blending.
            SpriteBatch.Draw(
                StandardLoadingScreen, new Vector2(
                Game.GraphicsDevice.Viewport.Width / 2 - StandardLoadingScreen.Width / 2,
                Game.GraphicsDevice.Viewport.Height / 2 - StandardLoadingScreen.Height / 2),
                new Color(1f,1f,1f,LoadingScreenAlpha));
            SpriteBatch.End();
        }
        #endregion
    }
}
