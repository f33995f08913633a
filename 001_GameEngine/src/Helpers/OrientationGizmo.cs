/*
 * Draws three short colored lines, red along world X, green along Y and blue along Z, from an
 * anchor point that is kept at a fixed offset in front of the camera. Initialize creates a
 * six-vertex buffer. Update rewrites those vertices from the current camera. Draw renders them as
 * a line list with the supplied effect. Initialize must run before Draw, because Draw uses the
 * buffer, declaration and effect that Initialize sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.Cameras;

namespace GameEngine.Helpers
{
    public class OrientationGizmo
    {
        VertexBuffer buffer;
        VertexDeclaration declaration;
        Effect primitiveEffect;

        Matrix world;
        Vector3 scale = Vector3.One;

        VertexPositionColor[] vertices;

        private Color xColor = Color.Red;
        private Color yColor = Color.Green;
        private Color zColor = Color.Blue;
        private float size;

        public void Initialize(GraphicsDevice graphicsDevice, Camera camera, Effect primitiveEffect)
        {
            // Calling Unload first disposes any buffer and declaration left by an earlier
            // Initialize, so calling Initialize again does not keep the old ones alive.
            Unload();

            this.primitiveEffect = primitiveEffect;

            buffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), 6, BufferUsage.WriteOnly);
            vertices = new VertexPositionColor[6];
            // Uploads six default vertices so the buffer holds data even before the first Update.
            buffer.SetData(vertices);

            declaration = new VertexDeclaration(VertexPositionColor.VertexElements);
        }
        public void Update(Camera camera)
        {
            size = 10;
            // The world matrix is the identity, so the gizmo's placement comes entirely from the
            // vertex positions computed below.
            world = Matrix.CreateTranslation(Vector3.Zero);
            // The anchor starts 100 units along the view direction, then moves 100 units right and
            // 100/aspect units up. With a 16:9 viewport the upward step is about 100/1.78 ≈ 56
            // units, so the anchor sits toward the upper right of the view.
            Vector3 dir = Vector3.Normalize(Vector3.Subtract(camera.Target, camera.Position));
            Vector3 pos = camera.Position + (dir * 100);

            // Assumes the view direction is not parallel to camera.Up; otherwise this cross
            // product is zero and normalizing it gives no usable direction.
            Vector3 right = Vector3.Cross(dir, camera.Up);
            right.Normalize();
            pos += (right * 100);

            Vector3 up = Vector3.Cross(right, dir);
            up.Normalize();
            pos += (up * 100/(camera.Viewport.AspectRatio));

            // vertices stays null until Initialize has run, so an earlier Update only computes the
            // anchor and writes nothing.
            if (vertices != null)
            {
                vertices[0] = new VertexPositionColor(pos, xColor);
                // Each axis is a pair of vertices, the anchor and then the anchor plus size along
                // that world axis, which matches the line list layout used in Draw.
                vertices[1] = new VertexPositionColor(pos + new Vector3(size, 0, 0), xColor);

                vertices[2] = new VertexPositionColor(pos, yColor);
                vertices[3] = new VertexPositionColor(pos + new Vector3(0, size, 0), yColor);

                vertices[4] = new VertexPositionColor(pos, zColor);
                vertices[5] = new VertexPositionColor(pos + new Vector3(0, 0, size), zColor);

                buffer.SetData(vertices);
                
            }
        }
        public void Draw(GraphicsDevice graphics, Camera camera)
        {
            graphics.VertexDeclaration = declaration;
            graphics.Vertices[0].SetSource(buffer, 0, VertexPositionColor.SizeInBytes);
            primitiveEffect.Parameters["WorldViewProj"].SetValue(world * camera.View * camera.Projection);
            primitiveEffect.Parameters["Color"].SetValue(Color.TransparentWhite.ToVector4());
            primitiveEffect.Begin();

            foreach (EffectPass pass in primitiveEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // The three line-list primitives consume the six vertices in pairs: 0-1 for X, 2-3
                // for Y and 4-5 for Z.
                graphics.DrawPrimitives(PrimitiveType.LineList, 0, 3);
                pass.End();
            }
            primitiveEffect.End();
        }
        /// <summary>
        /// The null checks let this run safely before anything has been created, and nulling the
        /// fields keeps a second call from disposing twice.
        /// </summary>
        void Unload()
        {
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            if (declaration != null)
            {
                declaration.Dispose();
                declaration = null;
            }
        }
    }
}
