/*
 * Builds the GPU geometry shared by particle batches. One static vertex buffer holds a unit quad
 * per particle slot, and one static index buffer splits each quad into two triangles; both are
 * sized for BatchSize particles. The GraphicsDevice overloads create each buffer once and return
 * the same one afterwards. The parameterless overloads throw until then, so Initialize must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.Particles
{
	public class ParticleFactory
	{
		/// <summary>
		/// 16384 particles per batch; 4 vertices each gives 65536 vertices, the most a 16-bit index
		/// can address.
		/// </summary>
		public const short BatchSize = (short)(1024 * 16);
		private static VertexBuffer vertex_buffer;
		private static IndexBuffer index_buffer;

		public static VertexBuffer VertexBuffer()
		{
			if (vertex_buffer == null)
			{
				throw new Exception("VertexBuffer has not been defined by a call to 'VertexBuffer(GraphicsDevice GD)' yet!");
			}
			return vertex_buffer;
		}

		public static VertexBuffer VertexBuffer(GraphicsDevice GD)
		{
			if (vertex_buffer == null)
			{
				vertex_buffer = new VertexBuffer(GD, ParticleVertex.VertexDeclaration(GD), 4 * BatchSize, BufferUsage.WriteOnly);
				List<ParticleVertex> VertexData = new List<ParticleVertex>(BatchSize * 4);
				for (int id = 0; id < BatchSize; id++)
				{
					// Corners at ±0.5 centre the quad on the origin. Each corner gets texture
					// coordinates from (0, 0) to (1, 1), and all four vertices carry the
					// particle's id.
					VertexData.Add(new ParticleVertex(new Microsoft.Xna.Framework.Vector2(-0.5f, 0.5f), new Microsoft.Xna.Framework.Vector2(0, 0), id));
					VertexData.Add(new ParticleVertex(new Microsoft.Xna.Framework.Vector2(0.5f, 0.5f), new Microsoft.Xna.Framework.Vector2(1f, 0f), id));
					VertexData.Add(new ParticleVertex(new Microsoft.Xna.Framework.Vector2(-0.5f, -0.5f), new Microsoft.Xna.Framework.Vector2(0, 1f), id));
					VertexData.Add(new ParticleVertex(new Microsoft.Xna.Framework.Vector2(0.5f, -0.5f), new Microsoft.Xna.Framework.Vector2(1f, 1f), id));
				}
				ParticleVertex[] vertices = VertexData.ToArray();
				vertex_buffer.SetData<ParticleVertex>(vertices);
			}
			return vertex_buffer;
		}

		public static IndexBuffer IndexBuffer()
		{
			if (index_buffer == null)
			{
				throw new Exception("IndexBuffer has not been defined by a call to 'IndexBuffer(GraphicsDevice GD)' yet!");
			}
			return index_buffer;
		}

		public static IndexBuffer IndexBuffer(GraphicsDevice GD)
		{
			if (index_buffer == null)
			{
				index_buffer = new IndexBuffer(GD, IndexElementSize.SixteenBits, 6 * BatchSize, BufferUsage.WriteOnly);
				List<short> IndexData = new List<short>(BatchSize * 6);
				for (int indexId = 0; indexId < BatchSize; indexId++)
				{
					// Triangles (2, 0, 1) and (1, 3, 2) cover the quad; for particle 1 these are
					// 6, 4, 5 and 5, 7, 6. Values above 32767 wrap to negative shorts, but their
					// bits equal the unsigned value a 16-bit buffer is read as.
					IndexData.Add((short)(4 * indexId + 2));
					IndexData.Add((short)(4 * indexId + 0));
					IndexData.Add((short)(4 * indexId + 1));

					IndexData.Add((short)(4 * indexId + 1));
					IndexData.Add((short)(4 * indexId + 3));
					IndexData.Add((short)(4 * indexId + 2));
				}
				index_buffer.SetData<short>(IndexData.ToArray());
			}
			return index_buffer;
		}

		public static void Initialize(GraphicsDevice GD)
		{
			ParticleVertex.VertexDeclaration(GD);
			IndexBuffer(GD);
			VertexBuffer(GD);
		}

		public static Texture2D CreateStorageTexture(GraphicsDevice gd, SurfaceFormat format, int instances, int valuesperinstance, int valuesperpixel, out int size, out Microsoft.Xna.Framework.Vector2 Instances, out Microsoft.Xna.Framework.Vector2 InstanceDeltas, out float ValueDelta)
		{
			// Example: 1000 instances, 8 values per instance and 4 per pixel give
			// instancepixelswidth 2 and pixelsneeded 500. The square root 22.36 rounds up to dim
			// 23, giving a 46 x 46 texture, size 2116, Instances (23, 46) and ValueDelta 1/46.
			if (instances > BatchSize)
			{
				instances = BatchSize;
			}
			// Integer truncation: 6 values at 4 per pixel yields 1.
			int instancepixelswidth = (int)((float)valuesperinstance / (float)valuesperpixel);
			float storageneeded = (float)instances / (float)instancepixelswidth;
			int pixelsneeded = (int)storageneeded;
			// Manual ceiling: any fractional part adds one, so 500.2 becomes 501.
			if ((storageneeded - (float)pixelsneeded) > 0)
			{
				pixelsneeded++;
			}
			float dimension = (float)Math.Sqrt(pixelsneeded);
			int dim = (int)dimension;
			if ((dimension - (float)dim) > 0)
			{
				dim++;
			}
			Instances = new Microsoft.Xna.Framework.Vector2(dim, dim * instancepixelswidth);
			InstanceDeltas = new Microsoft.Xna.Framework.Vector2(1f / Instances.X, 1f / Instances.Y);
			ValueDelta = 1f / (float)(dim * instancepixelswidth);
			size = dim * instancepixelswidth * (dim * instancepixelswidth);
			return new Texture2D(gd, dim * instancepixelswidth, dim * instancepixelswidth, false, format);
		}

	}
}
