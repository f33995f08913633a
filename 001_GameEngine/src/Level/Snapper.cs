/*
 * Builds and draws a small line gizmo: three axis lines plus two horizontal squares joined by four
 * vertical edges, all in one vertex and index buffer. It is meant to be set up with the
 * constructor, then Initialize once a device exists, Update whenever Position, Rotation or Scale
 * change, Draw each frame, and Unload to free the GPU buffers. The vertex colors are all white;
 * the visible color comes from the effect's Color parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GameEngine.Level
{
    public class Snapper
    {
        /// <summary>
        /// Vertices 0–5 are the axis ends, 6–9 the lower square and 10–13 the upper square.
        /// </summary>
        private VertexBuffer buffer;
        private VertexDeclaration decl;
        private Effect primitiveEffect;
        private IndexBuffer indices;
        private float size;
        public Vector3 Position;
        public Color Color = Color.Cyan;
        public Vector3 Scale = Vector3.One;
        public Quaternion Rotation;
        /// <summary>
        /// Stays the all-zero default until the first Update, so Draw before Update collapses every
        /// vertex to one point.
        /// </summary>
        private Matrix world;

        public Snapper(float size)
        {
            this.size = size;
        }
        public void Draw(DrawInfo di)
        {
            // This uses the older XNA model where the declaration, stream source and index buffer
            // are bound on the device before drawing.
            di.GraphicsDevice.VertexDeclaration = decl;
            di.GraphicsDevice.Vertices[0].SetSource(buffer, 0, VertexPositionColor.SizeInBytes);
            di.GraphicsDevice.Indices = indices;
            // The effect must expose parameters named WorldViewProj and Color.
            primitiveEffect.Parameters["WorldViewProj"].SetValue(world * di.Camera.View * di.Camera.Projection);
            primitiveEffect.Parameters["Color"].SetValue(Color.ToVector4());
            primitiveEffect.Begin();
            foreach (var pass in primitiveEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // first render axes and the edges between the sheets
                di.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, 14, 0, 7);
                // then the lower xz sheet
                di.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 6, 0, 4, 14, 4);
                // then the upper xz sheet
                di.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 10, 0, 4, 14, 4);
                pass.End();
            }
            primitiveEffect.End();
        }

        public void Initialize(GraphicsDevice GraphicsDevice, Effect primitivesEffect)
        {
            // The effect is only referenced; Unload does not dispose it, so the caller keeps
            // ownership.
            primitiveEffect = primitivesEffect;
            buffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), 14, BufferUsage.WriteOnly);
            indices = new IndexBuffer(GraphicsDevice, typeof(short), 19, BufferUsage.WriteOnly);

            VertexPositionColor[] vertices = new VertexPositionColor[14];
            // halfSize is a quarter of size: with size 4 the axes run from -4 to 4 while the
            // squares span -1 to 1 and sit at y = -1 and y = 1.
            float halfSize = size / 4;
            vertices[0] = new VertexPositionColor(new Vector3(-size, 0, 0), Microsoft.Xna.Framework.Color.White);
            vertices[1] = new VertexPositionColor(new Vector3(size, 0, 0), Microsoft.Xna.Framework.Color.White);
            vertices[2] = new VertexPositionColor(new Vector3(0, 0, size), Microsoft.Xna.Framework.Color.White);
            vertices[3] = new VertexPositionColor(new Vector3(0, 0, -size), Microsoft.Xna.Framework.Color.White);
            vertices[4] = new VertexPositionColor(new Vector3(0, size, 0), Microsoft.Xna.Framework.Color.White);
            vertices[5] = new VertexPositionColor(new Vector3(0, -size, 0), Microsoft.Xna.Framework.Color.White);

            // lower xz sheet
            vertices[6] = new VertexPositionColor(new Vector3(-halfSize, -halfSize, -halfSize), Microsoft.Xna.Framework.Color.White);
            vertices[7] = new VertexPositionColor(new Vector3(halfSize, -halfSize, -halfSize), Microsoft.Xna.Framework.Color.White);
            vertices[8] = new VertexPositionColor(new Vector3(halfSize, -halfSize, halfSize), Microsoft.Xna.Framework.Color.White);
            vertices[9] = new VertexPositionColor(new Vector3(-halfSize, -halfSize, halfSize), Microsoft.Xna.Framework.Color.White);

            // upper xz sheet
            vertices[10] = new VertexPositionColor(new Vector3(-halfSize, halfSize, -halfSize), Microsoft.Xna.Framework.Color.White);
            vertices[11] = new VertexPositionColor(new Vector3(halfSize, halfSize, -halfSize), Microsoft.Xna.Framework.Color.White);
            vertices[12] = new VertexPositionColor(new Vector3(halfSize, halfSize, halfSize), Microsoft.Xna.Framework.Color.White);
            vertices[13] = new VertexPositionColor(new Vector3(-halfSize, halfSize, halfSize), Microsoft.Xna.Framework.Color.White);


            short[] ind = { 0, 1, // axes
                         2, 3,
                         4, 5,
                         // edges between the sheets
                         6, 10, 7, 11, 8, 12, 9, 13, 0, 1, 
                         // sheet outline
                         2, 3, 0};
            indices.SetData(ind);
            buffer.SetData(vertices);
            decl = new VertexDeclaration(VertexPositionColor.VertexElements);
        }

        public void Update()
        {
            // XNA multiplies row vectors, so points are rotated first, then scaled along world
            // axes, then moved. A default all-zero Rotation still gives the identity, because the
            // conversion uses only the quaternion's x, y and z.
            world =  Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateScale(Scale) * Matrix.CreateTranslation(Position);
        }

        /// <summary>
        /// Each resource is nulled after disposal, so a second Unload call does nothing; Initialize
        /// must run again before the next Draw.
        /// </summary>
        public void Unload()
        {
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            if (decl != null)
            {

                decl.Dispose();
                decl = null;
            }
            if (indices != null)
            {
                indices.Dispose();
                indices = null;
            }
        }
    }
}
