/*
 * Splits a polygon outline into triangles by ear clipping and returns them as a flat list of
 * indices into the input array. Each pass first marks reflex corners, then clips the first other
 * corner whose triangle holds no other remaining vertex. Passes repeat until fewer than three
 * vertices remain. GetPoints supplies a corner's neighbours around the shrinking outline, and
 * IsPointInShape does the containment test.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GamePrototype
{
    public static class Triangulator2D
    {
        /// <summary>
        /// Three indices into the caller's vertex array.
        /// </summary>
        private struct Triangle
        {
            public int A, B, C;

            public Triangle(int a, int b, int c)
            {
                A = a;
                B = b;
                C = c;
            }
        }
        
        public static int[] Triangulate(params Vector2[] vertices)
        {
            List<Triangle> triangles = new List<Triangle>();
            // Positions in this list, not vertex indices, are what toRemove and GetPoints work
            // with.
            List<int> remainingVertices = new List<int>();
            for (int i = 0; i < vertices.Length; i++)
            {
                remainingVertices.Add(i);
            }
            // Twice the outline's signed area: its sign tells the winding, which a corner's turn is measured against.
            float winding = 0;
            for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++)
            {
                winding += vertices[j].X * vertices[i].Y - vertices[i].X * vertices[j].Y;
            }
            do
            {
                // Positions of reflex corners for this pass. They stay valid because a pass
                // removes at most one vertex and ends right after.
                List<int> toRemove = new List<int>();
                for (int i = 0; i < remainingVertices.Count; i++)
                {
                    int pim1, pi, pip1;
                    GetPoints(remainingVertices, i, out pim1, out pi, out pip1);
                    Vector2 vim1 = vertices[pim1];
                    Vector2 vi = vertices[pi];
                    Vector2 vip1 = vertices[pip1];

                    // A corner that turns against the winding is reflex, and can't be an ear.
                    float turn = (vi.X - vim1.X) * (vip1.Y - vi.Y) - (vi.Y - vim1.Y) * (vip1.X - vi.X);
                    // A straight corner gives a turn of 0 and is not marked, so it can still be
                    // clipped.
                    if (turn * winding < 0)
                        toRemove.Add(i);
                }

                for (int i = 0; i < remainingVertices.Count; i++)
                {
                    if (!toRemove.Contains(i))
                    {
                        int pim1, pi, pip1;
                        GetPoints(remainingVertices, i, out pim1, out pi, out pip1);
                        Vector2 vim1 = vertices[pim1];
                        Vector2 vi = vertices[pi];
                        Vector2 vip1 = vertices[pip1];

                        bool add = true;
                        for (int j = 0; j < remainingVertices.Count; j++)
                        {
                            int possiblePointInside = remainingVertices[j];
                            if (possiblePointInside != pim1 && possiblePointInside != pi && possiblePointInside != pip1)
                            {
                                Vector2 pij = vertices[possiblePointInside];
                                // Any other remaining vertex inside the candidate triangle would
                                // be cut off by it, so the corner is not an ear.
                                if (IsPointInShape(pij, vim1, vi, vip1))
                                {
                                    add = false;
                                    break;
                                }
                            }
                        }

                        if (add)
                        {
                            // Stored in outline order, so each triangle keeps the polygon's
                            // winding.
                            triangles.Add(new Triangle(pim1, pi, pip1));
                            remainingVertices.RemoveAt(i);
                            break;
                        }
                    }
                }
            } while (remainingVertices.Count >= 3);

            // One vertex goes per clipped ear until two remain, so n vertices give n - 2
            // triangles; a square yields 2 triangles and 6 indices.
            int[] indices = new int[triangles.Count * 3];
            for (int i = 0; i < triangles.Count; i++)
            {
                indices[i * 3] = triangles[i].A;
                indices[i * 3 + 1] = triangles[i].B;
                indices[i * 3 + 2] = triangles[i].C;
            }
            return indices;
        }

        /// <summary>
        /// Finds the outline neighbours of position i, wrapping at both ends: with 5 remaining, i =
        /// 0 gives neighbours at positions 4 and 1.
        /// </summary>
        private static void GetPoints(List<int> points, int i, out int pim1, out int pi, out int pip1)
        {
            int m1 = i - 1;
            if (m1 < 0)
                m1 = points.Count - 1;
            int p1 = (i + 1) % points.Count;
            pim1 = points[m1];
            pi = points[i];
            pip1 = points[p1];
        }

        /// <summary>
        /// Even-odd test: casts a ray from the point towards negative X and flips c at each edge it
        /// crosses, so an odd count means inside.
        /// </summary>
        private static bool IsPointInShape(Vector2 point, params Vector2[] verts)
        {
            bool c = false;
            int j = verts.Length - 1;

            float x = point.X;
            float y = point.Y;
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 vi = verts[i];
                Vector2 vj = verts[j];
                // The half-open test in Y counts a shared vertex only once and skips horizontal
                // edges, which would divide by zero below.
                if (vi.Y < y && vj.Y >= y || vj.Y < y && vi.Y >= y)
                {
                    if (vi.X + (y - vi.Y) / (vj.Y - vi.Y) * (vj.X - vi.X) < x)
                    {
                        c = !c;
                    }
                }
                j = i;
            }
            return c;
        }
    }
}
