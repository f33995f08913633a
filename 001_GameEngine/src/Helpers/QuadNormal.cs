/*
 * Builds lit flat surfaces whose vertices carry a normal and texture coordinates instead of a
 * colour. Each factory fills the inherited vertex and index buffers, the declaration, and the
 * primitive and vertex counts, so the Geometry base can draw the result. Walls also get a facing
 * direction and a midpoint, and floor tiles get tiled texture coordinates. Corner order and the
 * 0,1,3,2 strip indices follow the same layout as Quad.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers
{
    public class QuadNormal : Geometry, IDisposable
    {
        public Vector3 Normal { get; private set; }
        public Vector3 Center { get; private set; }

        private QuadNormal()
        {

        }

        ~QuadNormal()
        {
            this.Dispose();
        }

        /// <summary>
        /// Defaults to mapping the whole texture, from (0,0) at the top of start to (1,1) at the
        /// bottom of end.
        /// </summary>
        public static QuadNormal GenerateWall(GraphicsDevice device, Vector3 start,
            Vector3 end, Vector3 height)
        {
            return GenerateWall(device, start, end, height, Vector2.Zero, Vector2.One);
        }

        public static QuadNormal GenerateWall(GraphicsDevice device, Vector3 start,
            Vector3 end, Vector3 height, Vector2 texCoordTopLeft, Vector2 texCoordBottomRight)
        {
            QuadNormal q = new QuadNormal();
            q.buffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture),
                4, BufferUsage.WriteOnly);
            // Every corner gets the wall's facing direction as its normal (see Normal below).
            Vector3 normal = Vector3.Normalize(Vector3.Cross(height, end - start));
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[]
            {
                new VertexPositionNormalTexture(start + height,   normal, texCoordTopLeft),
                new VertexPositionNormalTexture(end + height,     normal, new Vector2(texCoordBottomRight.X, texCoordTopLeft.Y)),
                new VertexPositionNormalTexture(end,              normal, texCoordBottomRight),
                new VertexPositionNormalTexture(start,            normal, new Vector2(texCoordTopLeft.X, texCoordBottomRight.Y))
            };

            q.buffer.SetData(verts);
            q.indices = new IndexBuffer(device, typeof(short), 4, BufferUsage.WriteOnly);
            // Strip order 0,1,3,2 turns the four edge-ordered corners into two triangles.
            q.indices.SetData(new short[] { 0, 1, 3, 2 });
            q.decl = new VertexDeclaration(VertexPositionNormalTexture.VertexElements);

            // Facing direction, the same as in Quad: height (0,1,0) with base (1,0,0) gives
            // (0,0,-1).
            q.Normal = Vector3.Cross(height, end - start);
            q.Normal = Vector3.Normalize(q.Normal);
            q.Center = (end + start) / 2 + height / 2;

            // Two triangles over four vertices, matching the index data above.
            q.primitiveCount = 2;
            q.vertexCount = 4;

            return q;
        }

        public static QuadNormal GenerateXZ(GraphicsDevice device, float scale, float height,
            Vector2 textureOffset, Vector2 textureSize, Vector4 color)
        {
            QuadNormal q = new QuadNormal();
            q.buffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture),
                4, BufferUsage.WriteOnly);
            // Floor tiles face straight up, so every corner shares +Y as its normal.
            Vector3 normal = Vector3.UnitY;
            // Texture rule as in Quad.GenerateXZ: a zero textureSize covers the whole texture,
            // otherwise the tile covers offset/size to (offset+scale)/size on each axis.
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[]
            {
                new VertexPositionNormalTexture(new Vector3(-0.5f * scale, height, -0.5f * scale),
                    normal, textureSize == Vector2.Zero ? Vector2.Zero :
                        new Vector2(textureOffset.X / textureSize.X, textureOffset.Y / textureSize.Y)),

                new VertexPositionNormalTexture(new Vector3(+0.5f * scale, height, -0.5f * scale),
                    normal, textureSize == Vector2.Zero ? Vector2.UnitX :
                        new Vector2(textureOffset.X / textureSize.X + scale / textureSize.X, textureOffset.Y / textureSize.Y)),

                new VertexPositionNormalTexture(new Vector3(+0.5f * scale, height, +0.5f * scale),
                    normal, textureSize == Vector2.Zero ? Vector2.One :
                        new Vector2(textureOffset.X / textureSize.X + scale / textureSize.X, textureOffset.Y / textureSize.Y + scale / textureSize.Y)),

                new VertexPositionNormalTexture(new Vector3(-0.5f * scale, height, +0.5f * scale),
                    normal, textureSize == Vector2.Zero ? Vector2.UnitY :
                        new Vector2(textureOffset.X / textureSize.X, textureOffset.Y / textureSize.Y + scale / textureSize.Y))
            };

            q.buffer.SetData(verts);
            q.indices = new IndexBuffer(device, typeof(short), 4, BufferUsage.WriteOnly);
            q.indices.SetData(new short[] { 0, 1, 3, 2 }); ;
            q.decl = new VertexDeclaration(VertexPositionNormalTexture.VertexElements);

            q.primitiveCount = 2;
            q.vertexCount = 4;
            // Marks the indices as a strip, so 4 indices make 2 triangles.
            q.primitiveType = PrimitiveType.TriangleStrip;

            return q;
        }

        /// <summary>
        /// Zero Y scale drops height. X and Z are scaled by width and height, then moved to
        /// topLeft.
        /// </summary>
        public Matrix GetXZWorld(Vector3 topLeft, float width, float height)
        {
            return Matrix.CreateScale(new Vector3(width, 0, height)) * Matrix.CreateTranslation(topLeft);
        }
    }
}
