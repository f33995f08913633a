/*
 * Draws debug circles and rays as lines on the XZ plane through one supplied effect, which gets a
 * flat "Color" and a combined world-view-projection matrix. The constructor builds the vertex
 * arrays once: a unit circle and a fixed arrow. Each draw call only builds a world matrix that
 * scales or rotates them and then moves them, mapping a 2D point (X, Y) to world (X, 0, Y).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers
{
    public class PrimitivesDrawer
    {
        VertexDeclaration vertDecl;
        Effect primitivesEffect;

        #region "Circle drawing"
        VertexPositionColor[] circleVertices;
        /// <summary>
        /// Number of line segments in the circle; changing it takes effect only after
        /// InitializeCircleVertices runs again.
        /// </summary>
        int circleSections = 128;

        // Create vertex declaration and vertices
        public PrimitivesDrawer(Effect primitivesEffect, GraphicsDevice device)
        {
            this.primitivesEffect = primitivesEffect;

            vertDecl = new VertexDeclaration(VertexPositionColor.VertexElements);

            InitializeCircleVertices();
            InitializeRayVertices();
        }

        public void InitializeCircleVertices()
        {
            // One extra vertex closes the strip: 128 segments need 129 points.
            circleVertices = new VertexPositionColor[circleSections + 1];

            // Create vertices for circle (line strip)
            float deltaAngle = MathHelper.TwoPi / (float)circleSections;

            for (int i = 0; i < circleSections; i++)
            {
                // Rotating UnitX about the Y axis puts each point on the unit circle in the XZ
                // plane; with 128 sections, i = 32 is a quarter turn (π/2).
                Matrix rotMatrix = Matrix.CreateFromAxisAngle(Vector3.UnitY, (float)i * deltaAngle);
                circleVertices[i].Position =
                    Vector3.Transform(Vector3.UnitX, rotMatrix);

                circleVertices[i].Color = Color.White;
            }

            // Close the circle
            circleVertices[circleSections].Position = Vector3.UnitX;
            circleVertices[circleSections].Color = Color.Blue;
        }

        public void DrawCircle(Vector2 center, float radius, Color color, DrawInfo drawInfo)
        {
            // Scaling before translating grows the unit circle about the origin, then moves it to
            // the center; the 2D Y becomes world Z.
            Matrix world = Matrix.CreateScale(radius) *
                Matrix.CreateTranslation(new Vector3(center.X, 0.0f, center.Y));

            drawInfo.GraphicsDevice.VertexDeclaration = vertDecl;

            primitivesEffect.Parameters["Color"].SetValue(color.ToVector4());
            primitivesEffect.Parameters["WorldViewProj"].SetValue(world * drawInfo.Camera.View * drawInfo.Camera.Projection);

            primitivesEffect.Begin();
            foreach (EffectPass pass in primitivesEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // A line strip of circleSections primitives consumes circleSections + 1 vertices.
                drawInfo.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, circleVertices, 0, circleSections);
                pass.End();
            }
            primitivesEffect.End();
        }

        public void DrawCircle(BoundingCircle circle, Color color, DrawInfo drawInfo)
        {
            DrawCircle(circle.Center, circle.Radius, color, drawInfo);
        }
        #endregion
        #region "Rays"

        VertexPositionColor[] rayVertices;

        public void InitializeRayVertices()
        {
            // Three separate segments for a LineList: a shaft from the origin to (100, 0, 0) and
            // two barbs from its tip back to (95, 0, ±5).
            rayVertices = new VertexPositionColor[6];
            rayVertices[0].Position = Vector3.Zero;
            rayVertices[1].Position = rayVertices[2].Position = rayVertices[4].Position = new Vector3(100, 0, 0);
            rayVertices[3].Position = new Vector3(95, 0, 5);
            rayVertices[5].Position = new Vector3(95, 0, -5);
            for (int i = 0; i < 6; i++)
                rayVertices[i].Color = Color.White;
        }

        public void DrawRay(CollisionRay ray, Color color, DrawInfo drawInfo)
        {
            // Turning about Y by the ray's angle points the +X arrow along the ray; its length
            // stays 100 whatever the ray.
            Matrix rotation = Matrix.CreateFromAxisAngle(Vector3.UnitY, ray.AngleFromXAxis);
            Matrix world = rotation * Matrix.CreateTranslation(new Vector3(ray.Position.X, 0.0f, ray.Position.Y));

            drawInfo.GraphicsDevice.VertexDeclaration = vertDecl;

            primitivesEffect.Parameters["Color"].SetValue(color.ToVector4());
            primitivesEffect.Parameters["WorldViewProj"].SetValue(world * drawInfo.Camera.View * drawInfo.Camera.Projection);

            primitivesEffect.Begin();
            foreach (EffectPass pass in primitivesEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Three line primitives consume all six vertices, two per segment.
                drawInfo.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, rayVertices, 0, 3);
                pass.End();
            }
            primitivesEffect.End();
        }
        #endregion
    }
}
