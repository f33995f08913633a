/*
 * Draws a wireframe box between two corner points as colored lines. Initialize fills an
 * eight-corner vertex buffer and a thirteen-entry index buffer, Update builds the world matrix
 * from Scale, Rotation and Position, and Draw binds the buffers and issues three line draws
 * through the supplied effect. Initialize must run before Draw, and Update before Draw for changes
 * to show. Unload disposes the GPU resources, and Initialize calls it first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers
{
    public class SelectionBox
    {
        private VertexBuffer buffer;
        private VertexDeclaration decl;
        private Effect primitiveEffect;
        private IndexBuffer indices;

        private Vector3 min;
        private Vector3 max;
        private Matrix world;

        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale = Vector3.One;
        public Color Color = Color.Yellow;

        public SelectionBox(Vector3 min, Vector3 max)
        {
            // Per-component Min and Max let corners come in any order; for example (1,0,5) and
            // (0,2,3) give min (0,0,3) and max (1,2,5).
            this.min = Vector3.Min(min, max);
            this.max = Vector3.Max(max, min);
        }

        public void Draw(DrawInfo di)
        {
            di.GraphicsDevice.VertexDeclaration = this.decl;
            di.GraphicsDevice.Vertices[0].SetSource(this.buffer, 0, VertexPositionColor.SizeInBytes);
            di.GraphicsDevice.Indices = this.indices;

            primitiveEffect.Parameters["WorldViewProj"].SetValue(this.world * di.Camera.View * di.Camera.Projection);
            primitiveEffect.Parameters["Color"].SetValue(this.Color.ToVector4());

            primitiveEffect.Begin();
            foreach (EffectPass pass in primitiveEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Index entries 0 to 7 as a line list give four segments, 0-4, 1-5, 2-6 and 3-7,
                // the vertical edges.
                di.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, 8, 0, 4);
                // A strip from index 8 walks 0,1,2,3,0, closing the bottom square in four
                // segments.
                di.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 0, 0, 4, 8, 4);
                // The same index run with base vertex 4 becomes 4,5,6,7,4, the top square.
                di.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 4, 0, 4, 8, 4);
                pass.End();
            }
            primitiveEffect.End();
        }

        public void Initialize(GraphicsDevice graphicsDevice, Effect primitivesEffect)
        {
            this.Unload();

            this.primitiveEffect = primitivesEffect;
            this.buffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), 8, BufferUsage.WriteOnly);
            this.indices = new IndexBuffer(graphicsDevice, typeof(short), 13, BufferUsage.WriteOnly);

            var data = new VertexPositionColor[8];
            data[0] = new VertexPositionColor(this.min, Color.White);
            data[1] = new VertexPositionColor(new Vector3(this.max.X, this.min.Y, this.min.Z), Color.White);
            data[2] = new VertexPositionColor(new Vector3(this.max.X, this.min.Y, this.max.Z), Color.White);
            data[3] = new VertexPositionColor(new Vector3(this.min.X, this.min.Y, this.max.Z), Color.White);
            data[4] = new VertexPositionColor(new Vector3(this.min.X, this.max.Y, this.min.Z), Color.White);
            data[5] = new VertexPositionColor(new Vector3(this.max.X, this.max.Y, this.min.Z), Color.White);
            data[6] = new VertexPositionColor(this.max, Color.White);
            data[7] = new VertexPositionColor(new Vector3(this.min.X, this.max.Y, this.max.Z), Color.White);
            // The first eight pair each bottom corner with the top corner above it, and the last
            // five trace the bottom loop.
            short[] inds = { 0, 4, 1, 5, 2, 6, 3, 7, 0, 1, 2, 3, 0 };

            this.indices.SetData(inds);
            this.buffer.SetData(data);
            this.decl = new VertexDeclaration(VertexPositionColor.VertexElements);
        }

        public void Update()
        {
            // XNA multiplies row vectors, so the box is scaled, then rotated, then moved.
            this.world = Matrix.CreateScale(this.Scale) * Matrix.CreateFromQuaternion(this.Rotation) * Matrix.CreateTranslation(this.Position);
        }

        public void Unload()
        {
            // The null checks let Unload run before Initialize or more than once.
            if(this.buffer != null)
            {
                this.buffer.Dispose();
                this.buffer = null;
            }

            if (this.decl != null)
            {
                this.decl.Dispose();
                this.decl = null;
            }

            if (this.indices != null)
            {
                this.indices.Dispose();
                this.indices = null;
            }
        }
    }
}
