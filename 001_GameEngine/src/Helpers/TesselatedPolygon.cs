/*
 * Builds a flat indexed mesh from a 2D outline: Generate measures the outline's bounding box,
 * triangulates the points into an index list, and fills index and vertex buffers with ground-plane
 * positions, one colour and texture coordinates. Callers then draw it either once per effect pass
 * or directly, and the plain Draw relies on SetSource having bound the buffers and declaration
 * first. Dispose releases those resources, and the finalizer calls it as well.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers
{
    public class TesselatedPolygon : IDisposable
    {
        VertexBuffer buffer;
        IndexBuffer indices;
        VertexDeclaration decl;
        int triangles;
        int pointCount;

        TesselatedPolygon() { }

        ~TesselatedPolygon()
        {
            Dispose();
        }

        /// <summary>
        /// Returns the bounding box as (minX, minY, width, height); for points (1,2) and (4,6) the
        /// result is (1,2,3,4).
        /// </summary>
        static Vector4 GenerateSize(List<Vector2> points)
        {
            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minY = float.MaxValue;
            var maxY = float.MinValue;

            foreach (var pt in points)
            {
                minX = MathHelper.Min(minX, pt.X);
                maxX = MathHelper.Max(maxX, pt.X);
                minY = MathHelper.Min(minY, pt.Y);
                maxY = MathHelper.Max(maxY, pt.Y);
            }

            return new Vector4(minX, minY, maxX - minX, maxY - minY);
        }

        public static TesselatedPolygon Generate(GraphicsDevice device, List<Vector2> points, Vector3 offset, Vector2 texOffset, Vector2 texSize, Vector4 color)
        {
            var size = GenerateSize(points);
            var pos = new Vector2(size.X, size.Y);

            // A zero texture size stretches the texture once across the bounding box, so
            // coordinates run from 0 to 1 and the given offset is ignored.
            if (texSize == Vector2.Zero)
            {
                texSize = new Vector2(size.Z, size.W);
                texOffset = Vector2.Zero;
            }

            var col = new Color(color);
            var p = new TesselatedPolygon();

            var inds = new List<int>();
            GamePrototype.Triangulator2Dflipcode.Process(points, inds);
            
            // Generate index buffer.
            p.indices = new IndexBuffer(device, typeof(int), inds.Count, BufferUsage.WriteOnly);
            p.indices.SetData(inds.ToArray());

            // Generate vertex buffer.
            p.buffer = 
                new VertexBuffer(device, typeof(VertexPositionColorTexture), points.Count, BufferUsage.WriteOnly);
            var verts = new VertexPositionColorTexture[points.Count];
            for (var i = 0; i < points.Count; i++)
            {
                // Outline Y becomes world Z at height 0. The UV is (point - box corner +
                // texOffset) / texSize, so point (4,6) with corner (1,2) and size (3,4) maps to
                // (1,1).
                verts[i] = new VertexPositionColorTexture(
                    new Vector3(points[i].X, 0, points[i].Y) + offset, 
                    col, 
                    (points[i] - pos + texOffset) / texSize);
            }
            p.buffer.SetData(verts);

            p.decl = new VertexDeclaration(VertexPositionColorTexture.VertexElements);

            p.pointCount = points.Count;
            // The index list holds three indices per triangle.
            p.triangles = inds.Count / 3;

            return p;
        }

        public void SetSource(GraphicsDevice device)
        {
            device.VertexDeclaration = decl;
            device.Vertices[0].SetSource(buffer, 0, VertexPositionColorTexture.SizeInBytes);
            device.Indices = indices;
        }

        public void Draw(GraphicsDevice device, Effect effect)
        {
            // Set up device
            SetSource(device);

            // Draw
            effect.Begin();

            // The geometry is drawn once inside each pass of the current technique.
            for (var i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Begin();
                Draw(device);
                effect.CurrentTechnique.Passes[i].End();
            }

            effect.End();
        }

        public void Draw(GraphicsDevice device)
        {
            // The vertex range spans every outline point, starting at vertex 0.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, pointCount, 0, triangles);
        }

        public void Dispose()
        {
            Util.NullDispose(ref buffer);
            Util.NullDispose(ref indices);
            Util.NullDispose(ref decl);
        }
    }
}
