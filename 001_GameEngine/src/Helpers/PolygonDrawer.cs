/*
 * Draws polygon nodes as closed outlines. Each 2D point is placed on the XZ plane at Y = 0, moved
 * by the node's World matrix, and joined in a line strip that returns to the first point. Polygons
 * in the selection are colored red and the rest blue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.Xml;

namespace GameEngine.Helpers
{
    public class PolygonDrawer
    {
        private VertexDeclaration vertDecl;
        private Effect primitivesEffect;

        public PolygonDrawer(Effect primitivesEffect, GraphicsDevice device)
        {
            this.primitivesEffect = primitivesEffect;

            vertDecl = new VertexDeclaration(VertexPositionColor.VertexElements);
        }

        public void DrawPolys(ForestHandler forest, DrawInfo di)
        {
            DrawPolys(forest, di, new PolygonNode[0]);
        }

        public void DrawPolys(ForestHandler forest, DrawInfo di, IEnumerable<PolygonNode> selection)
        {
            foreach (SceneNode node in forest.NodesDepthFirst)
            {
                PolygonNode poly = node as PolygonNode;
                if (poly != null)
                    DrawSinglePoly(poly, di, selection.Contains(poly) ? Color.Red : Color.Blue);
            }
        }

        public void DrawSinglePoly(PolygonNode node, DrawInfo drawInfo, Color color)
        {
            VertexPositionColor[] vertices = new VertexPositionColor[node.Points.Count + 1];
            for (int i = 0; i < node.Points.Count; i++)
            {
                vertices[i].Color = color;
                vertices[i].Position = Vector3.Transform(new Vector3(node.Points[i].X, 0, node.Points[i].Y), node.World);
            }

            // Repeating the first vertex closes the outline: a triangle gives 4 vertices, and the
            // strip draws Points.Count = 3 segments.
            vertices[node.Points.Count] = vertices[0];

            drawInfo.GraphicsDevice.VertexDeclaration = vertDecl;
            primitivesEffect.Parameters["Color"].SetValue(Vector4.One);
            // XNA matrices use row vectors, so View * Projection maps world space to clip space;
            // the positions were already moved to world space above.
            primitivesEffect.Parameters["WorldViewProj"].SetValue(drawInfo.Camera.View * drawInfo.Camera.Projection);
            primitivesEffect.Begin();

            foreach (EffectPass pass in primitivesEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                drawInfo.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, vertices, 0, node.Points.Count);
                pass.End();
            }
            
            primitivesEffect.End();
        }
    }
}
