/*
 * Draws a textured quad between two corner points, with texture coordinates spanning 0 to 1.
 * LoadContent must run once before Render. Render rewrites X and Y of the four cached vertices on
 * each call and draws them from client memory as two indexed triangles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeferredShadingTutorial
{
    /// <summary>
    /// Draws a textured quad spanning the two given corners.
    /// </summary>
    public class QuadRenderer
    {
        private VertexDeclaration vertexDecl;
        private VertexPositionTexture[] verts;
        private short[] ib;

        public QuadRenderer()
        {
        }

        public void LoadContent(GraphicsDevice device)
        {
            vertexDecl = new VertexDeclaration(VertexPositionTexture.VertexElements);
            // Z stays 0 here. Only X and Y are overwritten in Render; the UVs are fixed.
            verts = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 1)),
                new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 0))
            };
            // Two triangles, 0-1-2 and 2-3-0, share the diagonal from vertex 0 to vertex 2.
            ib = new short[] { 0, 1, 2, 2, 3, 0 };
        }

        public void Render(GraphicsDevice device, Vector2 v1, Vector2 v2)
        {
            device.VertexDeclaration = vertexDecl;

            // Vertex 1 sits at v1 with UV (0,1) and vertex 3 at v2 with UV (1,0). For v1 = (-1,-1)
            // and v2 = (1,1), the lower-left corner samples the texture's bottom-left and the
            // upper-right corner its top-right.
            verts[0].Position.X = v2.X;
            verts[0].Position.Y = v1.Y;

            verts[1].Position.X = v1.X;
            verts[1].Position.Y = v1.Y;

            verts[2].Position.X = v1.X;
            verts[2].Position.Y = v2.Y;

            verts[3].Position.X = v2.X;
            verts[3].Position.Y = v2.Y;

            device.DrawUserIndexedPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }
    }
}
