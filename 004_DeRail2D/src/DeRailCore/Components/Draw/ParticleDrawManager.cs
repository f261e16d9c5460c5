using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects.Particles;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.GameStates;

namespace DeRail_2D.Components.Draw
{
    public class ParticleDrawManager : DrawManager
    {
        #region Constructor
        public ParticleDrawManager(DeRailGame game, string name, int priority)
            : base(game, name, priority)
        {
        }

        public ParticleDrawManager(DeRailGame game)
            : base(game, "ParticleDrawManager", 1)
        {
        }
        #endregion

        public override void DrawLogic(GameTime gameTime)
         {
             {
                 // set special states we need for rendering.
                 GraphicsDevice.RenderState.AlphaBlendEnable = true;
                 GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
                 GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                 GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                 GraphicsDevice.RenderState.AlphaTestEnable = true;
                 GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
                 GraphicsDevice.RenderState.ReferenceAlpha = 0;
                 GraphicsDevice.RenderState.CullMode = CullMode.None;
                 GraphicsDevice.RenderState.DepthBufferEnable = false;
                 GraphicsDevice.VertexDeclaration = ParticleVertex.VertexDeclaration();
                 GraphicsDevice.Indices = ParticleFactory.IndexBuffer();
                 GraphicsDevice.Vertices[0].SetSource(
                     ParticleFactory.VertexBuffer(), 0, 20);
             }
             foreach (DeRailObject go in Subscribers)
             {
                 if (go != null)
                 {
                     go.Draw(gameTime, true);
                 }
                 else
                 {
                     if (GameState.AnyoneActive)
                     {
                         if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(go))
                         {
                             Unsubscribe(go);
                         }
                     }
                     else
                     {
                         Unsubscribe(go);
                     }
                 }
             }
             GraphicsDevice.RenderState.DepthBufferEnable = true;
            base.DrawLogic(gameTime);
         }
        public override void DrawLogic(GameTime gameTime, string technique)
        {
            {
                // set special states we need for rendering.
                GraphicsDevice.RenderState.AlphaBlendEnable = true;
                GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
                GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                GraphicsDevice.RenderState.AlphaTestEnable = true;
                GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
                GraphicsDevice.RenderState.ReferenceAlpha = 0;
                GraphicsDevice.RenderState.CullMode = CullMode.None;
                GraphicsDevice.VertexDeclaration = ParticleVertex.VertexDeclaration();
                GraphicsDevice.Indices = ParticleFactory.IndexBuffer();
                GraphicsDevice.Vertices[0].SetSource(
                    ParticleFactory.VertexBuffer(), 0, 20);
            }
            foreach (DeRailObject go in Subscribers)
            {
                if (go != null)
                {
                    go.Draw(gameTime, true);
                }
                else
                {
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(go))
                        {
                            Unsubscribe(go);
                        }
                    }
                    else
                    {
                        Unsubscribe(go);
                    }
                }
            }
            base.DrawLogic(gameTime,technique);
        }
    }
}
