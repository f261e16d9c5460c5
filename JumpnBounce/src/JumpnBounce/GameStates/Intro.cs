/*
 * Runs the startup sequence as a game state. It shows a load screen, then a logo that animates,
 * plays its second animation, fades out and hands over to a warning screen. The warning screen
 * fades in, stays, fades out and finally activates "MainMenu". Sprites, GUIs and the render target
 * live in static fields, so they are loaded once and shared by every Intro instance. Each frame,
 * PostUpdateLogic advances the Time clock and the alphas. PostDrawLogic then renders the current
 * sprite into the render target and draws that target to the screen with the current alpha.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components.GameStates;
using DeRail_2D;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Sprites;
using JumpnBounce.GUI_Stuff;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using DeRail_2D.Components.Sound;
using DeRailInput;
using Microsoft.Xna.Framework.Audio;

namespace JumpnBounce.GameStates
{
    public class Intro : GameState
    {
        #region Fields
        // Logo's hebben wij een image voor, of we moeten het als sprite bouwen.

        // Het liefst zal ik het gewoon als sprite bouwen! Waarbij deze animatie kan spelen: (From Small to Big, Shine, From Big to Small)

        // Logic
        bool LogoStage = true;
        /// <summary>
        /// The logo stage runs first; when both flags are false, the sequence is over and the next
        /// update leaves the state.
        /// </summary>
        bool WarningStage = false;
        /// <summary>
        /// Seconds since updates began, summed from ElapsedGameTime. It is compared against the
        /// absolute trigger times below.
        /// </summary>
        float Time = 0f;

        // Animation - Times
        float LogoChangeAnimTrigger = 3f;

            // Hierna Gaat ie fade outen
        float LogoFadeOutTrigger = 6f;
        float LogoFadeOutTime = 1f;             //(Dus 6 + 1 = 7 -> Nu gaan we over naar warning)
        /// <summary>
        /// At this absolute time the warning alpha starts rising. It matches the point where the
        /// logo stage ends, 6 + 1 = 7.
        /// </summary>
        float WarningFadeInTrigger = 7f;
        float WarningFadeOutTrigger = 17.26f;   // Dus in het hele gebeuren, op 17.26 van Fading out
        float WarningFadeOutTime = 1f;

        // Logo Alpha
        string LogoAnimation = "1";
        /// <summary>
        /// Alpha used while the logo stage is drawn; WarningAlpha is used otherwise.
        /// </summary>
        float LogoAlpha = 1f;
        float WarningAlpha = 0f;

        // Rendertarget and Texture
        static RenderTarget2D RenderTarget;
        static Texture2D Texture;
        /// <summary>
        /// Set once DoLoad has run, so later Intro instances skip the sprite import and GUI setup.
        /// </summary>
        static bool HasLoaded = false;

        /// <summary>
        /// When true, the next update jumps straight to MainMenu and stops this state's sounds.
        /// </summary>
        static bool Skip = false;
        static SpriteFont font;

        Sprite logo_sprite;
        Sprite warning_sprite;
        #endregion

        public Intro(DeRailGame game)
            : base(game, "Intro", false)
        {
            
        }

        protected override void PreLoad()
        {
            // The font is loaded on every PreLoad so the loading text can be drawn while DoLoad is
            // still running.
            font = Game.Content.Load<SpriteFont>("Fonts\\Pixels_34");

            if (RenderTarget == null)
            {
                // Created only once at 1280x720 and kept in a static field, so every Intro
                // instance reuses the same target.
                RenderTarget = new RenderTarget2D(Game.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None);
            }
            base.PreLoad();
        }

        protected override void DoLoad()
        {
            if (HasLoaded)
            {
                base.DoLoad();
                return;
            }

            // We load the sprites, so we only have to do that once!
            TotalLoadAmount = 2;
            // Imports every sprite in the folder into the game's SpriteManager. The logo and
            // warning sprites are then fetched from it by id.
            Sprite.LoadAllInFolder("Content/Sprites/Import", Game.SpriteManager, Game.Content);

            // Logo Sprite
            logo_sprite = Game.SpriteManager.GetSprite(40);

            // Warning Sprite
            warning_sprite = Game.SpriteManager.GetSprite(41);
            // The two increments match TotalLoadAmount = 2: one for the sprites and one for the
            // GUI setup.
            LoadProgress++;

            GUIFactory.SetupGUIs();
            LoadProgress++;

            HasLoaded = true;

            base.DoLoad();
        }

        protected override void DoActivate()
        {
            base.DoActivate();
        }

        protected override void LoadingLogic(GameTime gameTime)
        {
            base.LoadingLogic(gameTime);

            // Waiting param
            if (DoneLoading && LoadingScreenAlpha <= 0f)
            {
                // Sound - Intro!
                SoundManager.PlayCue("Intro_1", this);
                // Logo Sprite
                logo_sprite.animations[0].Start();
            }
        }

        protected override void LoadingDraw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            if (font != null)
            {
                // Percentage of load steps done. For example, LoadProgress 1 of 2 gives 0.5 × 100
                // = 50%.
                int loadpercentage = (int)(((float)LoadProgress / (float)TotalLoadAmount) * 100f);
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                SpriteBatch.DrawString(font,
                                        "Loading: " + loadpercentage + "%",
                                        new Vector2(200, 50),
                                        Color.White);
                SpriteBatch.End();
            }
        }

        protected override void PostUpdateLogic(GameTime gameTime)
        {
            // Both this path and the end of the sequence stop only the sounds this state started,
            // and they stop them immediately.
            if (Skip)
            {
                GameState.Activate("MainMenu");
                SoundManager.StopMine(this, AudioStopOptions.Immediate);
                return;
            }
            
            Time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (LogoStage)
            {
                // Checking LogoAnimation keeps animation 1 from being restarted on later frames.
                // Because of the else, the fade below is reached only after the switch to "2" has
                // happened.
                if (Time > LogoChangeAnimTrigger && LogoAnimation.Equals("1"))
                {
                    logo_sprite.animations[1].Start();
                    LogoAnimation = "2";
                }
                else if (Time > LogoFadeOutTrigger)
                {
                    // Linear fade over LogoFadeOutTime. For example, at Time 6.5 this gives 1 −
                    // 0.5/1 = 0.5.
                    LogoAlpha = 1f - ((Time - LogoFadeOutTrigger) / LogoFadeOutTime);
                }

                // At Time past 7 the logo stage ends and the warning sprite and sound start in the
                // same frame.
                if (Time > LogoFadeOutTime + LogoFadeOutTrigger)
                {
                    LogoStage = false;
                    WarningStage = true;

                    // Warning Sprite
                    warning_sprite.animations[0].Start();
                    SoundManager.PlayCue("Warning_1", this);
                }
            }
            else if (WarningStage)
            {
                // In Some case we want to skip!
                InputHelper input = InputHelper.Instance;
                List<Buttons> buttons = new List<Buttons>() { Buttons.A, Buttons.Start };
                // The skip by A or Start is only checked during the warning stage; the logo cannot
                // be skipped this way.
                if (input.SelectPlayerIndex(buttons))
                {
                    GameState.Activate("MainMenu");
                    SoundManager.StopMine(this, AudioStopOptions.Immediate);
                }

                if (Time > WarningFadeInTrigger && Time <= WarningFadeOutTrigger)
                {
                    // The rise is measured from 7 s and divided by WarningFadeOutTime. For
                    // example, Time 7.5 gives 0.5, and Time 8 gives 1.
                    WarningAlpha = (Time - WarningFadeInTrigger) / WarningFadeOutTime;
                }
                else if (Time > WarningFadeOutTrigger)
                {
                    // Fade-out from 17.26 s. For example, Time 17.76 gives 1 − 0.5/1 = 0.5.
                    WarningAlpha = 1f - ((Time - WarningFadeOutTrigger) / WarningFadeOutTime);
                }

                // After 18.26 s both stage flags are false, so the next update takes the final
                // branch.
                if (Time > WarningFadeOutTime + WarningFadeOutTrigger)
                {
                    WarningStage = false;
                }
            }
            else
            {
                GameState.Activate("MainMenu");
                SoundManager.StopMine(this, AudioStopOptions.Immediate);
            }

            base.PostUpdateLogic(gameTime);
        }

        protected override void PostDrawLogic(GameTime gameTime)
        {
            if (RenderTarget != null)
            {
                // The sprite is first drawn into the off-screen target so the whole frame can be
                // faded with a single tinted draw below.
                GraphicsDevice.SetRenderTarget(RenderTarget);
                GraphicsDevice.Clear(Color.Black);

                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                if (LogoStage)
                {
                    // Position is the centre of the viewport's view rectangle, for example (640,
                    // 360) for a 1280x720 view at the origin. The logo is drawn with whichever
                    // animation is current.
                    logo_sprite.Draw(new Vector2(Game.ViewPort.View.X + Game.ViewPort.View.Width / 2, Game.ViewPort.View.Y + Game.ViewPort.View.Height / 2),
                                        LogoAnimation,
                                        false,
                                        0,
                                        Game.ViewPort.View,
                                        SpriteBatch);
                }
                else
                {
                    warning_sprite.Draw(new Vector2(Game.ViewPort.View.X + Game.ViewPort.View.Width / 2, Game.ViewPort.View.Y + Game.ViewPort.View.Height / 2),
                                        "1",
                                        false,
                                        0,
                                        Game.ViewPort.View,
                                        SpriteBatch);
                }
                SpriteBatch.End();

                // The back buffer must be restored before the target can be used as a texture. The
                // RenderTarget2D itself serves as that texture.
                GraphicsDevice.SetRenderTarget(null);
                Texture = RenderTarget;
            }

            if (Texture != null)
            {
                GraphicsDevice.Clear(Color.Black);

                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // Only the alpha channel of the tint changes, so the whole frame fades toward the
                // black clear colour.
                SpriteBatch.Draw(Texture, Vector2.Zero, new Color(1f, 1f, 1f, (LogoStage ? LogoAlpha : WarningAlpha)));
                SpriteBatch.End();
            }

            base.PostDrawLogic(gameTime);
        }
    }
}
