/*
 * A single particle that moves by its velocity, slows by friction, can count its age, and writes
 * its world transform and alpha into arrays its ParticleSystem draws from. Kill marks it dead and
 * moves it to (-10000, -10000) rather than removing it. A dead particle's age still advances, but
 * it no longer moves or writes a transform.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.Particles
{
    public class Particle : IComparable<Particle>
    {
        protected ParticleSystem System;
        public float Time;
        public Vector2 Position = Vector2.Zero;
        public float Rotation;
        public Vector2 Velocity = Vector2.Zero;
        public Vector2 Friction = Vector2.Zero;

        public float Alpha = 1;
        public float Scale = 1;

        public bool Alive;
        public bool Age;

        protected static Random Random = new Random();

        /// <summary>
        /// With age false, Time starts at -1 and never changes; otherwise it starts at 0.
        /// </summary>
        public Particle(ParticleSystem system, Vector2 position, bool age)
        {
            Age = age;
            if (!Age)
                Time = -1;
            Position = position;
            this.System = system;

            Alive = true;
        }

        public Matrix CreateMatrix()
        {
            // Subtracts the viewport's X and adds its Y: Position (100, 50) with viewport (20, 30)
            // gives (80, 80).
            Vector2 pos = Position - new Vector2(DeRailGame.Instance.ViewPort.Position.X, -DeRailGame.Instance.ViewPort.Position.Y);
            // Scale, then rotate about Z, then translate; ScaleFactor holds the texture size, so
            // Scale 1 gives axes as long as the texture.
            return (Matrix.CreateScale(System.ScaleFactor * new Vector3(Scale, Scale, 1)) *
                Matrix.CreateRotationZ(Rotation) *
                Matrix.CreateTranslation(new Vector3(pos, 0)));
        }

        public void Kill()
        {
            Alive = false;
            Position = new Vector2(-10000, -10000);
        }

        public virtual void Update(float deltaT)
        {
            if (Age)
            {
                Time += deltaT;
            }

            if (!Alive)
                return;
            Position += Velocity * deltaT;
            // Each component shrinks by Velocity*Friction*deltaT: Velocity (10, 0), Friction (2,
            // 0) and deltaT 0.5 give 10 - 10*2*0.5 = 0.
            Velocity -= Velocity * Friction * deltaT;
        }

        public virtual bool AddToMatrices(ref Matrix[] ParticleMatrices, ref float[] ParticleAlphas, int index)
        {
            if (!Alive)
                return false;
            ParticleMatrices[index] = this.CreateMatrix();
            ParticleAlphas[index] = Alpha;
            return true;
        }

        /// <summary>
        /// Writes the 4x4 matrix as eight Vector2 pairs, row by row; slot n fills entries 8n to
        /// 8n+7, so slot 2 uses 16 to 23.
        /// </summary>
        public virtual bool AddToMatrices(ref Vector2[] ParticleMatrices, ref float[] ParticleAlphas, int index)
        {
            if (!Alive)
                return false;

            Matrix mat = CreateMatrix();
            ParticleMatrices[(index * 8) + 0] = new Vector2(mat.M11, mat.M12);
            ParticleMatrices[(index * 8) + 1] = new Vector2(mat.M13, mat.M14);
            ParticleMatrices[(index * 8) + 2] = new Vector2(mat.M21, mat.M22);
            ParticleMatrices[(index * 8) + 3] = new Vector2(mat.M23, mat.M24);
            ParticleMatrices[(index * 8) + 4] = new Vector2(mat.M31, mat.M32);
            ParticleMatrices[(index * 8) + 5] = new Vector2(mat.M33, mat.M34);
            ParticleMatrices[(index * 8) + 6] = new Vector2(mat.M41, mat.M42);
            ParticleMatrices[(index * 8) + 7] = new Vector2(mat.M43, mat.M44);
            ParticleAlphas[index] = Alpha;
            return true;
        }

        /// <summary>
        /// Dead sorts before alive; two particles in the same state compare equal.
        /// </summary>
        public int CompareTo(Particle other)
        {
            if (Alive && !other.Alive)
                return 1;
            else if (!Alive && other.Alive)
                return -1;
            else
                return 0;
        }
    }
}
