using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GamePrototype
{
    /// <summary>
    /// Splits a simple polygon into triangles by cutting off ears.
    /// </summary>
    public static class Triangulator2Dflipcode
    {
        /// <summary>
        /// Adds three indices into contour for each triangle to result. The contour may wind either way.
        /// Returns false if the contour is not a simple polygon of at least three points.
        /// </summary>
        public static bool Process(List<Vector2> contour, List<int> result)
        {
            int n = contour.Count;
            if (n < 3)
                return false;

            // Work on a counter-clockwise list of indices.
            List<int> v = new List<int>(n);
            bool counterClockwise = Area(contour) > 0;
            for (int i = 0; i < n; i++)
                v.Add(counterClockwise ? i : n - 1 - i);

            int misses = 0;
            int current = 0;
            while (v.Count > 3)
            {
                if (misses > v.Count)
                    return false;
                int a = v[(current + v.Count - 1) % v.Count], b = v[current], c = v[(current + 1) % v.Count];
                if (IsEar(contour, v, a, b, c))
                {
                    result.Add(a);
                    result.Add(b);
                    result.Add(c);
                    v.RemoveAt(current);
                    current %= v.Count;
                    misses = 0;
                }
                else
                {
                    current = (current + 1) % v.Count;
                    misses++;
                }
            }
            result.Add(v[0]);
            result.Add(v[1]);
            result.Add(v[2]);
            return true;
        }

        /// <summary>
        /// Twice the signed area: positive for a counter-clockwise contour.
        /// </summary>
        private static float Area(List<Vector2> contour)
        {
            float area = 0;
            for (int p = contour.Count - 1, q = 0; q < contour.Count; p = q++)
                area += contour[p].X * contour[q].Y - contour[q].X * contour[p].Y;
            return area;
        }

        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool IsEar(List<Vector2> contour, List<int> v, int a, int b, int c)
        {
            Vector2 pa = contour[a], pb = contour[b], pc = contour[c];
            if (Cross(pa, pb, pc) <= 1e-6f)
                return false;
            foreach (int i in v)
            {
                if (i == a || i == b || i == c)
                    continue;
                Vector2 p = contour[i];
                if (Cross(pa, pb, p) >= 0 && Cross(pb, pc, p) >= 0 && Cross(pc, pa, p) >= 0)
                    return false;
            }
            return true;
        }
    }
}
