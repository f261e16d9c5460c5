/*
 * Collects debug text lines in a lazily created singleton and echoes each line to the console.
 * When Show is set, it renders the newest twenty lines as one white text block at a fixed screen
 * offset. Lines are kept for the life of the process and are never removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Debug
{
    public class Debugger
    {
        protected static Debugger instance = null;
        protected static string drawString = "";
        protected static Vector2 consolePosition = new Vector2(20, 20);

        private List<string> Log = new List<string>();

        /// <summary>
        /// Reading this creates the singleton if it does not exist yet.
        /// </summary>
        public static bool GotLines { get { return Instance.Log.Count > 0; } }

        /// <summary>
        /// Show starts false, so Draw returns at once until a caller sets it.
        /// </summary>
        public static bool Show { get; set; }

        protected Debugger()
        {

        }

        public static Debugger Instance
        {
            get
            {
                if (instance == null)
                    instance = new Debugger();
                return instance;
            }
        }
        public static void WriteLine(string line)
        {
            Instance.Log.Add(line);
            Console.WriteLine(line);
        }

        public static void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            if (!Show)
                return;

            // Draw opens and closes its own batch, so the caller must not have spriteBatch begun
            // when it calls this.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            drawString = "";
            if (Instance.Log.Count >= 20)
            {
                for (int i = Instance.Log.Count - 20; i < Instance.Log.Count; i++)
                {
                    if (i > Instance.Log.Count - 20)
                        drawString += "\n" + Instance.Log[i];
                    else
                        drawString += Instance.Log[i];
                }
            }
            else
            {
                // With fewer than 20 lines, every line is joined and only the first one has no
                // leading newline.
                for (int i = 0; i < Instance.Log.Count; i++)
                {
                    if (i > 0)
                        drawString += "\n" + Instance.Log[i];
                    else
                        drawString += Instance.Log[i];
                }
            }
            spriteBatch.DrawString(font, drawString, consolePosition, Color.White);
            spriteBatch.End();

        }
    }
}
