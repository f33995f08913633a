/*
 * Builds and draws a flat rectangular line grid in the XZ plane, centred on its local origin, and
 * rounds coordinates to the nearest grid line. Initialize with a device and effect fills a vertex
 * buffer from the width, height and spacing. The resize methods change those values and rebuild
 * through the parameterless Initialize, which reuses the stored device and effect. Update must run
 * before Draw so the world matrix reflects Position, Rotation and Scale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers
{
    public class Grid
    {
        VertexBuffer buffer;
        VertexDeclaration decl;
        Effect primitiveEffect;

        int width;
        int height;
        float distance;
        /// <summary>
        /// Kept at half of distance for Snap's rounding test, so every change to distance must
        /// update it too.
        /// </summary>
        float halfDistance;
        Vector3 Scale = Vector3.One;
        public Quaternion Rotation = Quaternion.Identity;
        Matrix world;

        GraphicsDevice graphicsDevice;

        public Vector3 Position;
        public bool Visible;

        Color color;

        public Grid(int width, int height, float distance, Color color)
        {
            this.distance = distance;
            halfDistance = distance / 2F;
            this.width = width;
            this.height = height;
            this.color = color;
            Visible = true;
        }

        /// <summary>
        /// Doubles the line count and halves the spacing, keeping the overall size: width 10 at
        /// spacing 8 becomes width 20 at spacing 4, still 80 across. Does nothing once the spacing
        /// is 2 or less.
        /// </summary>
        public void ResizeLarger()
        {
            if (distance > 2)
            {
                width *= 2;
                height *= 2;
                distance /= 2F;
                halfDistance = distance / 2;
                Initialize();
            }

        }

        public void ResizeSmaller()
        {
            if (width > 2)
            {
                width /= 2;
                height /= 2;
                // Set before doubling, since the new half spacing equals the old spacing.
                halfDistance = distance;
                distance *= 2;
                Initialize();
            }
        }

        /// <summary>
        /// XNA multiplies row vectors, so a vertex is rotated first, then scaled, then moved to
        /// Position.
        /// </summary>
        public void Update()
        {
            //update World given Position, Rotation, Scale
            world =
           Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateScale(Scale)
           * Matrix.CreateTranslation(Position);
        }

        public void Draw(DrawInfo di)
        {
            if (Visible)
            { 
                di.GraphicsDevice.VertexDeclaration = decl;
                di.GraphicsDevice.Vertices[0].SetSource(
                    buffer, 0, VertexPositionColor.SizeInBytes);

                primitiveEffect.Parameters["WorldViewProj"].SetValue(world * di.Camera.View * di.Camera.Projection);
                primitiveEffect.Parameters["Color"].SetValue(color.ToVector4());

                primitiveEffect.Begin();
                foreach (EffectPass pass in primitiveEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    // The buffer holds two vertices per line, which gives width + height + 2
                    // lines: one per column and per row, plus a closing line on the far edge of
                    // each axis.
                    di.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, width + height + 2);

                    pass.End();
                }
                primitiveEffect.End();
            }
        }

        /// <summary>
        /// Needs the two-argument Initialize to have run first, because that call stores the device
        /// and effect used here.
        /// </summary>
        public void Initialize()
        {
            Initialize(graphicsDevice, primitiveEffect);
        }

        public void Initialize(GraphicsDevice graphicsDevice, Effect primitivesEffect)
        {
            // Disposes the previous buffer and declaration so each rebuild replaces them instead
            // of leaving them allocated.
            Unload();

            primitiveEffect = primitivesEffect;
            this.graphicsDevice = graphicsDevice;

            buffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), width * 2 + height * 2 + 4, BufferUsage.WriteOnly);

            // Copy the vertex data in to the buffer.
            VertexPositionColor[] vertices = new VertexPositionColor[width * 2 + height * 2 + 4];

            // The half sizes centre the grid. With width 4 and spacing 2, halfX is 4, so the
            // columns sit at x = -4, -2, 0 and 2, and the closing line sits at 4.
            float halfX = (width / 2F) * distance;
            float halfY = (height / 2F) * distance;

            //for CurrentX
            //create a vertical line
            for (int CurrentX = 0; CurrentX < width; CurrentX++)
            {
                int i = CurrentX * 2;
                vertices[i] = new VertexPositionColor(new Vector3((-halfX + CurrentX * distance), 0, -halfY), color);
                vertices[i + 1] = new VertexPositionColor(new Vector3((-halfX + CurrentX * distance), 0, -halfY + (height * distance)), color);
            }
            //for CurrentZ
            //create a horizontal line
            for (int CurrentY = width; CurrentY < width + height; CurrentY++)
            {
                // Rows use the slots after the columns, so the loop counter starts at width, and
                // subtracting width gives the row number along Z.
                int i = CurrentY * 2;
                vertices[i] = new VertexPositionColor(new Vector3(-halfX, 0, -halfY + ((CurrentY - width) * distance)), color);
                vertices[i + 1] = new VertexPositionColor(new Vector3(-halfX + (width * distance), 0, -halfY + ((CurrentY - width) * distance)), color);
            }

            //two more lines at the end
            vertices[vertices.Length - 4] = new VertexPositionColor(new Vector3(-halfX, 0, -halfY + (height * distance)), color);
            vertices[vertices.Length - 3] = new VertexPositionColor(new Vector3(-halfX + (width * distance), 0, -halfY + (height * distance)), color);
            // This slot and the next form the far-edge column at x = +halfX. The two slots before
            // them form the far-edge row at z = +halfY. Both loops stop one line short of these
            // edges.
            vertices[vertices.Length - 2] = new VertexPositionColor(new Vector3(-halfX + (width * distance), 0, -halfY), color);
            vertices[vertices.Length - 1] = new VertexPositionColor(new Vector3(-halfX + (width * distance), 0, -halfY + (height * distance)), color);

            //set the buffer data
            buffer.SetData(vertices);

            //configure the vertex declaration for the model...in this case it won't actually change
            decl = new VertexDeclaration(VertexPositionColor.VertexElements);
        }

        public void Unload()
        {
            //get rid of existing resources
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
        }

        public Vector2 Snap(Vector2 input)
        {
            //return a snapped Vector2, measured from the first line, which is a half spacing off zero when the line count is odd

            float halfX = (width / 2F) * distance;
            float halfY = (height / 2F) * distance;
            return new Vector2(Snap(input.X + halfX) - halfX, Snap(input.Y + halfY) - halfY);
        }

        public float Snap(float unsnapped)
        {
            //return a float that has been snapped

            float mod = (unsnapped % distance);

            float snapped = unsnapped;

            snapped -= mod;
            // C#'s % keeps the sign of the dividend, so rounding works on both sides of zero. With
            // spacing 4, 5 gives mod 1 and snaps to 4. 7 gives mod 3, at least half, so it snaps
            // to 4 + 4 = 8. -7 gives mod -3 and snaps to -4 - 4 = -8. A remainder of exactly half
            // rounds away from zero.
            if (Math.Abs(mod) >= halfDistance)
            {
                snapped += Math.Sign(mod) * distance;
            }

            return snapped;
        }


    }
}
