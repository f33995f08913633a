/*
 * Builds four-corner flat surfaces in graphics memory and draws them as a two-triangle strip. Each
 * static factory fills a four-vertex buffer and a four-entry index buffer and records the
 * per-vertex stride. GenerateWall also works out a facing direction and a midpoint. To draw,
 * SetSource binds the buffers to the device, and the drawing overloads then issue the strip, once
 * per effect pass when an effect is given.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers
{
    public class Quad : IDisposable
    {
        /// <summary>
        /// Holds the four corner vertices, in whichever vertex format the factory chose.
        /// </summary>
        private VertexBuffer buffer;
        private IndexBuffer indices;
        /// <summary>
        /// Vertex layout matching the format used to fill the buffer.
        /// </summary>
        private VertexDeclaration decl;
        /// <summary>
        /// Bytes per vertex; SetSource passes it as the stride, so it must match the buffer's
        /// vertex type.
        /// </summary>
        private int size;

        /// <summary>
        /// Only GenerateWall sets Normal and Center; the other factories leave them at zero.
        /// </summary>
        public Vector3 Normal { get; private set; }
        public Vector3 Center { get; private set; }

        /// <summary>
        /// Private, so instances come only from the static factories, which fill every buffer.
        /// </summary>
        private Quad()
        {

        }

        ~Quad()
        {
            this.Dispose();
        }

        /// <summary>
        /// Maps the whole texture across the wall, from (0,0) at the top of start to (1,1) at the
        /// bottom of end.
        /// </summary>
        public static Quad GenerateWall(GraphicsDevice device, Vector3 start,
            Vector3 end, Vector3 height)
        {
            return GenerateWall(device, start, end, height, Vector2.Zero, Vector2.One);
        }

        public static Quad GenerateWall(GraphicsDevice device, Vector3 start,
            Vector3 end, Vector3 height, Vector2 texCoordTopLeft, Vector2 texCoordBottomRight)
        {
            Quad q = new Quad();
            q.buffer = new VertexBuffer(device, typeof(VertexPositionColorTexture),
                4, BufferUsage.WriteOnly);
            // Corners run around the edge: top-start, top-end, bottom-end, bottom-start, with
            // texture U growing from start to end and V growing downward.
            VertexPositionColorTexture[] verts = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(start + height,   Color.Red, texCoordTopLeft),
                new VertexPositionColorTexture(end + height,     Color.Red, new Vector2(texCoordBottomRight.X, texCoordTopLeft.Y)),
                new VertexPositionColorTexture(end,             Color.Red, texCoordBottomRight),
                new VertexPositionColorTexture(start,            Color.Red, new Vector2(texCoordTopLeft.X, texCoordBottomRight.Y))
            };

            q.buffer.SetData(verts);
            q.indices = new IndexBuffer(device, typeof(short), 4, BufferUsage.WriteOnly);
            // As a strip, 0,1,3,2 yields triangles (0,1,3) and (1,3,2), which together cover the
            // quad.
            q.indices.SetData(new short[] { 0, 1, 3, 2 });
            q.decl = new VertexDeclaration(VertexPositionColorTexture.VertexElements);

            // Example: height (0,1,0) and end-start (1,0,0) give (0,0,-1). If height is zero or
            // parallel to the base, the cross product is zero and has no direction to normalize.
            q.Normal = Vector3.Cross(height, end - start);
            q.Normal = Vector3.Normalize(q.Normal);
            // Base midpoint lifted by half the height; start (0,0,0), end (2,0,0) and height
            // (0,3,0) give (1,1.5,0).
            q.Center = (end + start) / 2 + height / 2;

            q.size = VertexPositionColorTexture.SizeInBytes;

            return q;
        }

        /// <summary>
        /// Makes a unit square centred on the origin in the XY plane, with every normal along +Z
        /// and texture coordinates running from 0 to 1.
        /// </summary>
        public static Quad Generate(GraphicsDevice device, Vector3 origin)
        {
            Quad q = new Quad();
            q.buffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture),
                4, BufferUsage.WriteOnly);
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[]
            {
                new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0.0f), Vector3.UnitZ, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(+0.5f, -0.5f, 0.0f), Vector3.UnitZ, Vector2.UnitX),
                new VertexPositionNormalTexture(new Vector3(+0.5f, +0.5f, 0.0f), Vector3.UnitZ, Vector2.One),
                new VertexPositionNormalTexture(new Vector3(-0.5f, +0.5f, 0.0f), Vector3.UnitZ, Vector2.UnitY)
            };

            q.buffer.SetData(verts);
            q.indices = new IndexBuffer(device, typeof(short), 4, BufferUsage.WriteOnly);
            q.indices.SetData(new short[] { 0, 1, 3, 2 }); ;
            q.decl = new VertexDeclaration(VertexPositionNormalTexture.VertexElements);

            q.size = VertexPositionNormalTexture.SizeInBytes;

            return q;
        }

        public static Quad GenerateXZ(GraphicsDevice device, float scale, float height,
            Vector2 textureOffset, Vector2 textureSize, Vector4 color)
        {
            Quad q = new Quad();
            q.buffer = new VertexBuffer(device, typeof(VertexPositionColorTexture),
                4, BufferUsage.WriteOnly);
            // A zero textureSize maps the whole texture once. Otherwise U spans offset.X/size.X to
            // (offset.X+scale)/size.X, and V does the same. Offset (2,0), size (4,4) and scale 1
            // give U 0.5–0.75 and V 0–0.25.
            VertexPositionColorTexture[] verts = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(new Vector3(-0.5f * scale, height, -0.5f * scale), 
                    new Color(color), textureSize == Vector2.Zero ? Vector2.Zero :
                        new Vector2(textureOffset.X / textureSize.X, textureOffset.Y / textureSize.Y)),

                new VertexPositionColorTexture(new Vector3(+0.5f * scale, height, -0.5f * scale), 
                    new Color(color), textureSize == Vector2.Zero ? Vector2.UnitX :
                        new Vector2(textureOffset.X / textureSize.X + scale / textureSize.X, textureOffset.Y / textureSize.Y)),

                new VertexPositionColorTexture(new Vector3(+0.5f * scale, height, +0.5f * scale), 
                    new Color(color), textureSize == Vector2.Zero ? Vector2.One :
                        new Vector2(textureOffset.X / textureSize.X + scale / textureSize.X, textureOffset.Y / textureSize.Y + scale / textureSize.Y)),

                new VertexPositionColorTexture(new Vector3(-0.5f * scale, height, +0.5f * scale), 
                    new Color(color), textureSize == Vector2.Zero ? Vector2.UnitY :
                        new Vector2(textureOffset.X / textureSize.X, textureOffset.Y / textureSize.Y + scale / textureSize.Y))
            };

            q.buffer.SetData(verts);
            q.indices = new IndexBuffer(device, typeof(short), 4, BufferUsage.WriteOnly);
            q.indices.SetData(new short[] { 0, 1, 3, 2 }); ;
            q.decl = new VertexDeclaration(VertexPositionColorTexture.VertexElements);

            q.size = VertexPositionColorTexture.SizeInBytes;

            return q;
        }

        /// <summary>
        /// A Y scale of zero flattens all heights onto the plane. X and Z are stretched by width
        /// and height, then the result is moved to topLeft.
        /// </summary>
        public Matrix GetXZWorld(Vector3 topLeft, float width, float height)
        {
            return Matrix.CreateScale(new Vector3(width, 0, height)) * Matrix.CreateTranslation(topLeft);
        }

        /// <summary>
        /// Must run before Draw(device), because the draw call reads whatever buffers are bound.
        /// </summary>
        public void SetSource(GraphicsDevice device)
        {
            device.VertexDeclaration = this.decl;
            device.Vertices[0].SetSource(this.buffer, 0, this.size);
            device.Indices = this.indices;
        }

        /// <summary>
        /// Binds the buffers, then draws the strip once inside each pass of the current technique,
        /// between the effect's Begin and End.
        /// </summary>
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

        /// <summary>
        /// Draws 2 triangles from 4 vertices, starting at index 0. It assumes the buffers are
        /// already bound and a pass is active.
        /// </summary>
        public void Draw(GraphicsDevice device)
        {
            device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip,
                0, 0, 4, 0, 2);
        }

        /// <summary>
        /// Releases the buffers and declaration; the finalizer calls this too.
        /// </summary>
        public void Dispose()
        {
            Util.NullDispose(ref this.buffer);
            Util.NullDispose(ref this.indices);
            Util.NullDispose(ref this.decl);
            GC.SuppressFinalize(this);
        }
    }
}
