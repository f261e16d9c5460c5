/*
 * A DeRailObject that owns a list of particles, moves them each frame and draws the live ones into
 * DeRailGame.Instance.SpriteBatch without calling Begin or End itself. Draw walks the list from
 * the end and has each live particle write its transform into WorldsData and its alpha into
 * AlphasData at the next slot. It draws a batch whenever ParticleFactory.BatchSize slots fill,
 * then once more for the rest. Update and Draw do nothing until ActivatedParticles is called, and
 * Flush switches them off again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DeRail_2D.Components;
using DeRail_2D.Components.Draw;

namespace DeRail_2D.Components.Objects.Particles
{
    public class ParticleSystem : DeRailObject
    {
        protected GraphicsDevice GraphicsDevice;

        protected Texture2D Texture;
        protected Effect Effect;
        protected Matrix ViewProjection;

        protected int bufferinuse = 0;
        protected Vector2[] WorldsData;
        protected float[] AlphasData;
        protected bool HasActiveParticles = false;

        protected List<Particle> Particles = new List<Particle>();
        protected Texture2D[] WorldsTexture = new Texture2D[2];
        protected Texture2D[] AlphasTexture = new Texture2D[2];

        public Vector3 ScaleFactor = Vector3.One;

        public ParticleSystem(GraphicsDevice gd, Effect effect, Texture2D texture, Vector2 position, int num)
        {
            // Only sets capacity; the list starts empty.
            Particles = new List<Particle>(num);
            
            GraphicsDevice = gd;
            Effect = effect;
            Vector2 ws;
            Vector2 wds;
            float wvdx;
            float wvdy;
            int worldsSize;
            WorldsTexture[0] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Vector2, num, 16, 2, out worldsSize, out ws, out wds, out wvdx);
            WorldsTexture[1] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Vector2, num, 16, 2, out worldsSize, out ws, out wds, out wvdx);
            // WorldsData takes its length from the size reported by the second call; AlphasData
            // below does the same with aoft.
            WorldsData = new Vector2[worldsSize];
            int aoft;
            Vector2 aas;
            Vector2 aads;
            AlphasTexture[0] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Single, num, 1, 1, out aoft, out aas, out aads, out wvdy);
            AlphasTexture[1] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Single, num, 1, 1, out aoft, out aas, out aads, out wvdy);
            AlphasData = new float[aoft];
            // SetTexture reads the texture's size, so texture must not be null.
            SetTexture(texture);
            Position = position;
            Matrix view = Matrix.CreateLookAt(new Vector3(640, -360, 1), new Vector3(640, -360, 0), Vector3.Up);
            Matrix proj = Matrix.CreateOrthographic(1280, 720, 0, 10);
            ViewProjection = view * proj;
        }

        ~ParticleSystem()
        {
            WorldsTexture[0].Dispose();
            WorldsTexture[1].Dispose();
            AlphasTexture[0].Dispose();
            AlphasTexture[1].Dispose();
        }

        public void SetTexture(Texture2D texture)
        {
            Texture = texture;
            // A 32x16 texture makes ScaleFactor (32, 16, 1), so a particle with Scale 2 gets axes
            // 64 and 32 long.
            ScaleFactor = new Vector3(Texture.Width, Texture.Height, 1);
        }

        public override void Update(GameTime gameTime)
        {
            if (!HasActiveParticles)
                return;
            float DT = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < Particles.Count; i++)
            {
                Particles[i].Update(DT);
            }
        }

        /// <summary>
        /// Particles are killed, not removed, so the list keeps its length.
        /// </summary>
        public virtual void Flush()
        {
            for (int i = 0; i < Particles.Count; i++)
            {
                Particles[i].Kill();
            }
            HasActiveParticles = false;
        }

        public void ActivatedParticles()
        {
            HasActiveParticles = true;
        }

        protected void ClearDataArrays()
        {
            for (int i = 0; i < WorldsData.Length; i++)
            {
                WorldsData[i] = Vector2.Zero;
                if (i < AlphasData.Length)
                    AlphasData[i] = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!HasActiveParticles)
                return;
            int aliveCount = 0;
            int batchNum = 0;

            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                // batchNum is the next free slot; a dead particle returns false and takes none.
                if (Particles[i].AddToMatrices(ref WorldsData, ref AlphasData, batchNum))
                {
                    batchNum++;
                    aliveCount++;
                    // With a BatchSize of 100 and 250 live particles, batches are drawn at 100 and
                    // 200, and the remaining 50 go out after the loop.
                    if (batchNum == ParticleFactory.BatchSize)
                    {
                        DrawCurrentBatch(batchNum);
                        batchNum = 0;
                    }
                }
            }

            DrawCurrentBatch(batchNum);

            //Stop drawing if no particles are alive
            if (aliveCount == 0)
                HasActiveParticles = false;

            base.Draw(gameTime);
        }

        protected virtual void DrawCurrentBatch(int num)
        {
            // A count of 0, as from an empty remainder, draws nothing.
            if ((num < 1) || (num > ParticleFactory.BatchSize))
                return;

            // Each particle's world matrix (rows of Vector2 pairs, y up) drawn with the SpriteBatch
            SpriteBatch spriteBatch = DeRailGame.Instance.SpriteBatch;
            // A centred origin makes rotation and scale pivot on the particle's position.
            Vector2 origin = new Vector2(Texture.Width, Texture.Height) * 0.5f;
            for (int i = 0; i < num; i++)
            {
                // Reads rows 1 and 2 as the x and y axes and row 4 as the translation, in the
                // order AddToMatrices wrote them.
                Vector2 xAxis = WorldsData[(i * 8) + 0];
                Vector2 yAxis = WorldsData[(i * 8) + 2];
                Vector2 translation = WorldsData[(i * 8) + 6];
                // Y and rotation are negated back to screen orientation, and dividing axis length
                // by texture size undoes ScaleFactor: a 64-long x axis on a 32-wide texture draws
                // at scale 2.
                spriteBatch.Draw(Texture, new Vector2(translation.X, -translation.Y), null, new Color(1f, 1f, 1f, AlphasData[i]),
                    -(float)Math.Atan2(xAxis.Y, xAxis.X), origin,
                    new Vector2(xAxis.Length() / Texture.Width, yAxis.Length() / Texture.Height), SpriteEffects.None, 0);
            }
        }
    }
}
