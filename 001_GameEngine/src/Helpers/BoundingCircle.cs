using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GameEngine.Xml;

namespace GameEngine.Helpers
{
    /// <summary>
    /// 2d circle as it appears on the XZ plane
    /// </summary>
    public struct BoundingCircle
    {
        float radius;
        Vector2 center;

        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        public Vector2 Center
        {
            get { return center; }
            set { center = value; }
        }

        /// <summary>
        /// Construct a bounding circle from a given center and radius
        /// </summary>
        /// <param name="center">The center of the circle</param>
        /// <param name="radius">The radius of the circle</param>
        public BoundingCircle(Vector2 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }

        /// <summary>
        /// Tests if this bounding circle intersects another circle.
        /// If this circle intersects, the resolve vector
        /// is filled with the minimim distance needed
        /// to stop intersecting the other circle.
        /// </summary>
        /// <param name="other">The other circle to test for intersection</param>
        /// <param name="resolve">How much to move to avoid intersection</param>
        /// <returns>True if the circles intersect, false otherwise</returns>
        public bool Intersects(BoundingCircle other, out Vector2 resolve)
        {
            // get the relative vector
            Vector2 diff = other.Center - center;
            
            // get the lengths
            float sqLength = diff.LengthSquared();
            float totalRadius = other.Radius + radius;
            
            // default resolve
            resolve = Vector2.Zero;

            // same spot
            if (sqLength == 0)
            {
                return true;
            }
            // some intersection
            else if (sqLength < totalRadius * totalRadius)
            {
                // actual length
                float length = (float)Math.Sqrt(sqLength);

                // calc resolve
                resolve = (totalRadius - length) * (diff / length);
                return true;
            }

            return false;
        }

        public bool Intersects(BoundingCircle other, Vector2 lastMove, out Vector2 resolve)
        {
            // get the relative vector
            Vector2 diff = other.Center - center;

            // get the lengths
            float sqLength = diff.LengthSquared();
            float totalRadius = other.Radius + radius;

            // default resolve
            resolve = Vector2.Zero;

            // same spot
            if (sqLength == 0)
            {
                // move away from movement direction
                if (lastMove != Vector2.Zero)
                {
                    resolve = (-1 * Vector2.Normalize(lastMove)) * totalRadius;
                }

                return true;
            }
            // some intersection
            else if (sqLength < totalRadius * totalRadius)
            {
                // actual length
                float length = (float)Math.Sqrt(sqLength);

                // calc resolve
                resolve = (totalRadius - length) * (diff / length);
                return true;
            }

            return false;
        }

        public bool Intersects(CollisionRay ray, out Vector2 colNormal)
        {
            float dist;
            if (ray.Intersects(this, out dist))
            {
                colNormal = ((ray.Position + ray.Direction * dist) - center) / radius;
                return true;
            }
            else
            {
                colNormal = Vector2.Zero;
                return false;
            }
        }

        public bool Intersects(PolygonNode poly, out Vector2 resolve)
        {
            if (poly.Intersects(this, Vector2.Zero, out resolve))
            {
                resolve *= -1;
                return true;
            }

            return false;
        }
    }
}
