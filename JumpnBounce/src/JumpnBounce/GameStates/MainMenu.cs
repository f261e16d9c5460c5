/*
 * Runs the main menu game state. The sprite font is loaded in PreLoad, and LoadingDraw uses it to
 * show load progress as a percentage. When the state is activated, the static SelectedController
 * flag picks which GUI screen is shown.
 */
namespace JumpnBounce.GameStates
{
    using DeRail_2D;
    using DeRail_2D.Components.GameStates;
    using DeRail_2D.Components.GUI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class MainMenu : GameState
    {
        #region Fields (3) 

        private static bool HasLoaded;
        private static SpriteFont font;
        /// <summary>
        /// Static, so its value carries across every MainMenu instance: false activates the "Start"
        /// GUI, true the "MainMenu" GUI.
        /// </summary>
        public static bool SelectedController;

        #endregion Fields 

        #region Constructors (1) 

        public MainMenu(DeRailGame game)
            : base(game, "MainMenu", false)
        {
        }

        #endregion Constructors 

        #region Overridden Methods (3) 

        protected override void PreLoad()
        {
            // LoadingDraw skips its text while font is still null, so nothing is printed until
            // this load has run.
            font = Game.Content.Load<SpriteFont>("Fonts\\Pixels_34");
            base.PreLoad();
        }

        protected override void DoActivate()
        {
            if (!MainMenu.SelectedController)
            {
                GUI.ActivateGUI("Start");
            }
            else
            {
                GUI.ActivateGUI("MainMenu");
            }
            base.DoActivate();
        }

        protected override void LoadingDraw(GameTime gameTime)
        {
            base.LoadingDraw(gameTime);
            if (font != null)
            {
                // Float division keeps the fraction: LoadProgress 3 of TotalLoadAmount 4 gives
                // 0.75 * 100 = 75, where integer division would give 0.
                int total = (int)(((float)this.LoadProgress / (float)this.TotalLoadAmount) * 100);

                this.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                this.SpriteBatch.DrawString(font, "Loading: " + total.ToString() + "%", new Vector2(200, 50), Color.White);
                this.SpriteBatch.End();
            }
        }

        #endregion Overridden Methods 
    }
}
