/*
 * Game component that holds a list of sprites, advances every one of them on each game update, and
 * registers itself as the ISpriteManager service when initialized, so other components can fetch
 * it from Game.Services. A single Mutex guards the list: each method takes it around its own
 * access, so updates, additions, removals and lookups from different threads do not interleave.
 * Removing by id first looks the sprite up and then removes it, taking the mutex twice.
 */
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sprites
{
    public class SpriteManager : GameComponent, ISpriteManager
    {
        private List<Sprite> Sprites { get; set; }
        private Mutex SpritesMutex = new Mutex();

        public SpriteManager(Game game)
            : base(game)
        {
            this.Sprites = new List<Sprite>();
        }

        public override void Update(GameTime gameTime)
        {
            SpritesMutex.WaitOne();
            foreach (Sprite sprite in Sprites)
            {
                sprite.Update(gameTime);
            }
            SpritesMutex.ReleaseMutex();
            base.Update(gameTime);
        }

        public override void Initialize()
        {
            Game.Services.AddService(typeof(ISpriteManager), this);
            base.Initialize();
        }

        public void AddSprite(Sprite sprite)
        {
            SpritesMutex.WaitOne();
            Sprites.Add(sprite);
            SpritesMutex.ReleaseMutex();
        }

        public void RemoveSprite(Sprite sprite)
        {
            SpritesMutex.WaitOne();
            Sprites.Remove(sprite);
            SpritesMutex.ReleaseMutex();
        }

        /// <summary>
        /// Only the first sprite found with that id is removed; other sprites sharing the id stay
        /// in the list.
        /// </summary>
        public void RemoveSprite(int sid)
        {
            Sprite sprite = GetSprite(sid);
            if(sprite != null)
                RemoveSprite(sprite);
        }

        /// <summary>
        /// Returns the first sprite with a matching id in insertion order, skipping null entries;
        /// the mutex is released on both return paths.
        /// </summary>
        public Sprite GetSprite(int sid)
        {
            SpritesMutex.WaitOne();
            foreach (Sprite sprite in Sprites)
            {
                if (sprite != null && sprite.SID == sid)
                {
                    SpritesMutex.ReleaseMutex();
                    return sprite;
                }
            }
            SpritesMutex.ReleaseMutex();
            return null;
        }

        public void Clear()
        {
            SpritesMutex.WaitOne();
            Sprites.Clear();
            SpritesMutex.ReleaseMutex();
        }
    }
}
