using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.Particles
{
    /// <summary>
    /// One corner of a particle quad, 20 bytes laid out as VertexElements describes.
    /// </summary>
    public struct ParticleVertex
    {
        /// <summary>
        /// 2 + 2 + 1 floats. This must match the element offsets below.
        /// </summary>
        public const int SizeInBytes = 5 * sizeof(float);

        /// <summary>
        /// The position of one corner of the particle.
        /// Reference is has to be imaagined in the middle of
        /// the particle's could be thought of as its center.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The texture coordinate of this corner of the particle.
        /// </summary>
        public Vector2 Texcoord;

        /// <summary>
        /// Index of the texture inside the texture array to show.
        /// </summary>
        public float InstanceIndex;

        /// <summary>
        /// Ids up to 16383 are exactly representable as float.
        /// </summary>
        public ParticleVertex(Vector2 position, Vector2 texcoord, float instanceIndex)
        {
            Position = position;
            Texcoord = texcoord;
            InstanceIndex = instanceIndex;
        }

        /// <summary>
        /// Offsets are 0, 8 and 16 bytes. InstanceIndex reaches the shader as texture coordinate
        /// channel 1.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(
                0,      // offset to the beginning of the Vector2 in bytes
                VertexElementFormat.Vector2,    // the type of data. Vector2 is 2 floats.
                VertexElementUsage.Position,    // its usage in the shader.
                0                     // there are numerous VertexElements with Position usage
                                      // hence, this is the index to specifiy which one. since
                                      // we only have one, pass in 0.
                ),
            new VertexElement(
                sizeof(float) * 2,
                VertexElementFormat.Vector2,
                VertexElementUsage.TextureCoordinate, 
                0
                ),
           new VertexElement(
                sizeof(float) * 4,
                VertexElementFormat.Single,
                VertexElementUsage.TextureCoordinate,
                1
                )
        };

        private static VertexDeclaration vertex_declaration = null;

        /// <summary>
        /// Returns the VertexDeclaration for this vertex type.
        /// </summary>
        /// <returns>VertexDeclaration</returns>
        public static VertexDeclaration VertexDeclaration(GraphicsDevice GD)
        {
            if (vertex_declaration == null)
                vertex_declaration = new VertexDeclaration(VertexElements);

            return vertex_declaration;
        }

        /// <summary>
        /// Returns the VertexDeclaration for this vertex type.
        /// </summary>
        /// <returns>VertexDeclaration</returns>
        public static VertexDeclaration VertexDeclaration()
        {
            if (vertex_declaration == null)
                throw new Exception("VertexDeclaration has not been defined by a call to 'VertexDeclaration(GraphicsDevice GD)' yet!");

            return vertex_declaration;
        }
    }
}
