/*
 * GeometryDrawInfo bundles a geometry with its world matrix and texture, so that draw lists can be
 * sorted by texture asset name. Geometry holds GPU buffers and counts that subclasses fill in.
 * SetSource binds those to the device, and the effect overload of Draw then draws once for each
 * pass of the current technique. Dispose releases the three GPU objects.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameEngine.Helpers
{
    public class GeometryDrawInfo
    {
        public string textureAsset;
        public Texture2D texture;
        public Geometry geometry;
        public Matrix world;

        /// <summary>
        /// Comparison for List.Sort that uses culture-sensitive string ordering. A null
        /// textureAsset on gdi1 throws.
        /// </summary>
        public static int TextureComparison(GeometryDrawInfo gdi1, GeometryDrawInfo gdi2)
        {
            return gdi1.textureAsset.CompareTo(gdi2.textureAsset);
        }
    }

    /// <summary>
    /// Minimal class to wrap all geometry used in the game.
    /// </summary>
    public abstract class Geometry : IDisposable
    {
        public VertexBuffer buffer;
        public IndexBuffer indices;
        public VertexDeclaration decl;
        public PrimitiveType primitiveType;
        
        public int primitiveCount;
        public int vertexCount;

        public void Draw(GraphicsDevice device)
        {
            // Draws from vertex 0 and index 0 of whatever buffers are currently bound, so
            // SetSource or the effect overload must come first.
            device.DrawIndexedPrimitives(primitiveType,
            								0, 0, vertexCount, 0, primitiveCount);
        }

        public void Dispose()
        {
            Util.NullDispose<VertexBuffer>(ref buffer);
            Util.NullDispose<IndexBuffer>(ref indices);
            Util.NullDispose<VertexDeclaration>(ref decl);
            GC.SuppressFinalize(this);
        }

        public void SetSource(GraphicsDevice device)
        {
            device.VertexDeclaration = decl;
            // The stride is fixed to the VertexPositionNormalTexture size, so the buffer must hold
            // that vertex layout whatever decl says.
            device.Vertices[0].SetSource(buffer, 0, VertexPositionNormalTexture.SizeInBytes);
            device.Indices = indices;
        }

        public void Draw(GraphicsDevice device, Effect effect)
        {
            SetSource(device);
            effect.Begin();
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Begin();
                Draw(device);
                effect.CurrentTechnique.Passes[i].End();
            }
            effect.End();
        }
    }
}
