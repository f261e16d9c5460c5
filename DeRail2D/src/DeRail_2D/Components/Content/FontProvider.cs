/*
 * Keeps a static two-way map between font names and SpriteFont objects. Code can fetch a font by
 * name, or get back the name of a font it already holds.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DeRail_2D.Components.Content
{
    public class FontProvider
    {
        private static Dictionary<string, SpriteFont> Fonts = new Dictionary<string, SpriteFont>();
        private static Dictionary<SpriteFont, string> Names = new Dictionary<SpriteFont, string>();

        /// <summary>
        /// A name that was never added gives null, so callers must check before drawing with the
        /// result.
        /// </summary>
        public static SpriteFont Get(string name)
        {
            if (Fonts.ContainsKey(name))
                return Fonts[name];
            else
                return null;
        }
        /// <summary>
        /// A font that was never added gives the empty string rather than null.
        /// </summary>
        public static string GetName(SpriteFont font)
        {
            if (Names.ContainsKey(font))
                return Names[font];
            else
                return "";
        }
        /// <summary>
        /// A name that is already present is ignored and the first font stays. Otherwise both maps
        /// are written together. Adding the same font object under a second name makes Names.Add
        /// throw after Fonts has taken the new entry.
        /// </summary>
        public static void Add(string name, SpriteFont font)
        {
            if (!Fonts.ContainsKey(name))
            {
                Fonts.Add(name, font);
                Names.Add(font, name);
            }
        }
    }
}
