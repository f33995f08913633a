/*
 * Holds a 2D polygon as an ordered point list and answers collision queries against it: a circle
 * overlap with a push-out vector, ray hits, and whether a point is inside. Editing the points or
 * ShootThrough sets a dirty flag, and the next Update rebuilds the per-edge normals, the bounding
 * box and the concavity flags before the base class rebuilds World. The collision tests read those
 * caches, so they reflect the points as of the last rebuild. The points and ShootThrough are
 * written to and read from XML as Point child elements and an attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XmlHelper = GameEngine.Xml.XmlHelper;
using GameEngine.Helpers;
using System.Xml;
using System.ComponentModel;

namespace GameEngine.Xml
{
    public class PolygonNode : ObjectNode
    {
        /// <summary>
        /// These three flags are set only by CalculateCollisionInfo, from how many vertices turn
        /// against the edge normals.
        /// </summary>
        [Browsable(false)]
        public bool IsConcave { get; private set; }
        [Browsable(false)]
        public bool IsInsideOut { get; private set; }
        [Browsable(false)]
        public bool HasMixedAngles { get; private set; }

        /// <summary>
        /// Starts true, so a node filled from XML gets its caches built on its first Update.
        /// </summary>
        bool dirtied = true;
        [Browsable(false)]
        public List<Vector2> Points
        {
            // Returns the live list, and changes made through it do not set the dirty flag, so
            // Dirty must be called afterwards for the caches to follow.
            get { return points; }
        }
        List<Vector2> points = new List<Vector2>();
        /// <summary>
        /// One unit normal per point, for the edge from that point to the next, so index i pairs
        /// with points[i] as the start of its edge.
        /// </summary>
        public List<Vector2> cachedNormals = new List<Vector2>();
        /// <summary>
        /// The minimum and maximum corners of the points' axis-aligned bounds, used to reject
        /// circles early.
        /// </summary>
        Vector2 topLeft = Vector2.Zero;
        Vector2 bottomRight = Vector2.Zero;
        bool shootThrough = false;
        [Description("Shoot through")]
        [Category("Polygon")]
        public bool ShootThrough 
        {
            get { return shootThrough; }
            set
            {
                if (shootThrough == value) return;
                shootThrough = value;
                Dirty();
            }
        }

        public PolygonNode(string name)
            : base(name)
        {
        }

        public void Dirty()
        {
            dirtied = true;
        }

        public override void Update(GameTime time, DrawInfo drawInfo)
        {
            if (dirtied)
                ResolveDirty();
            base.Update(time, drawInfo);
        }

        public virtual void ResolveDirty()
        {
            CalculateCollisionInfo();
            dirtied = false;
        }

        public void SetPoints(Vector2[] points)
        {
            dirtied = true;
            this.points.Clear();
            this.points.AddRange(points);
        }

        public void AddPoint(int insertAt, Vector2 point)
        {
            dirtied = true;
            this.points.Insert(insertAt, point);
        }

        public void RemovePoint(int removeAt)
        {
            dirtied = true;
            this.points.RemoveAt(removeAt);
        }
        public void ChangeWinding()
        {
            // Reversing the order flips every edge direction and so every cached normal, which
            // swaps the side the tests treat as outside.
            this.points.Reverse();
            dirtied = true;
        }
        #region Xml
        public override void PopulateXml(XmlElement element, XmlDocument document)
        {
            base.PopulateXml(element, document);

            foreach (Vector2 point in this.points)
                element.AppendChild(XmlHelper.CreateElement("Point", point, document));
            element.SetAttribute("ShootThrough", shootThrough.ToString().ToLower());
        }

        public override void SetFromXml(XmlElement element)
        {
            base.SetFromXml(element);

            // Point children are appended to any points already held; the list is not cleared
            // first.
            foreach (XmlElement child in element.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Point":
                        Points.Add(XmlHelper.ParseVector2(child));
                        break;
                }
            }
            if (element.HasAttribute("ShootThrough"))
            {
                this.ShootThrough = Convert.ToBoolean(element.Attributes["ShootThrough"].Value);
            }
        }
        #endregion

        public bool Intersects(BoundingCircle circle, Vector2 lastMove, out Vector2 resolveVector)
        {
			// A circle test always takes the mixed-angle routine, whatever the concavity flags
			// are.
			return this.IntersectsMixed(circle, lastMove, out resolveVector);
        }
		
        public bool Intersects(CollisionRay ray, out float collisionDist)
        {
            // Starting at the last point makes the first edge the closing edge from the last point
            // back to the first; with no points the loop is skipped, and it returns false with
            // float.MaxValue.
            int prevIndex = points.Count - 1;
            float minCollisionDist = float.MaxValue;
            bool collided = false;
            for (int i = 0; i < points.Count; i++)
            {
                float hit;
                if (ray.Intersects(points[prevIndex], points[i], out hit))
                {
                    if (hit < minCollisionDist)
                    {
                        minCollisionDist = hit;
                    }
                    collided = true;
                }
                prevIndex = i;
            }
            collisionDist = minCollisionDist;
            return collided;
        }

        public bool Intersects(CollisionRay ray, out float collisionDist, out Vector2 collisionNormal)
        {
            collisionNormal = Vector2.Zero;
            int prevIndex = points.Count - 1;
            float minCollisionDist = float.MaxValue;
            bool collided = false;
            for (int i = 0; i < points.Count; i++)
            {
                float hit;
                if (ray.Intersects(points[prevIndex], points[i], out hit))
                {
                    if (hit < minCollisionDist)
                    {
                        minCollisionDist = hit;
                        // The edge from prevIndex to i is the one whose normal is stored at
                        // prevIndex.
                        collisionNormal = cachedNormals[prevIndex];
                    }
                    collided = true;
                }
                prevIndex = i;
            }
            collisionDist = minCollisionDist;
            return collided;
        }

        bool IntersectsConvex(BoundingCircle circle, out Vector2 resolve)
        {
            resolve = Vector2.Zero;

            // Rejects the circle when it lies wholly outside the bounding box on either axis.
            if (topLeft.X - circle.Center.X > circle.Radius) return false;
            if (circle.Center.X - bottomRight.X > circle.Radius) return false;
            if (topLeft.Y - circle.Center.Y > circle.Radius) return false;
            if (circle.Center.Y - bottomRight.Y > circle.Radius) return false;

            Vector2 testPoint = circle.Center;
            float mostForwardDist = float.MinValue;
            int mostForwardIndex = 0;
            for (int pi = 0; pi < points.Count; pi++)
            {
                // Signed distance along the edge normal, with the positive side treated as
                // outside; a value over the radius puts the circle clear of that edge's
                // half-plane, and so clear of a convex polygon.
                float testDist = PointToEdgeDist(pi, testPoint);
                if (testDist > circle.Radius) return false;
                if (testDist > mostForwardDist)
                {
                    mostForwardDist = testDist;
                    mostForwardIndex = pi;
                }
            }
            // Pushes out along the edge with the least penetration; for example, radius 1 and a
            // largest distance of 0.3 give a push of 0.7 along that normal.
            resolve = cachedNormals[mostForwardIndex] * (circle.Radius - mostForwardDist);
            return true;
        }

        bool IntersectsConcave(BoundingCircle circle, out Vector2 resolve)
        {
            Vector2 testPoint = circle.Center;

            resolve = Vector2.Zero;
            int collisions = 0;
            for (int pi = 0; pi < points.Count; pi++)
            {
                // Each edge is tested at the center as already moved by earlier pushes, so the
                // pushes build up in point order.
                float testDist = PointToEdgeDist(pi, testPoint + resolve);
                // Negative distances also count here, so an edge well behind the center adds a
                // push longer than the radius.
                if (testDist < circle.Radius)
                {
                    Vector2 normal = cachedNormals[pi];
                    Vector2 step = normal * (circle.Radius - testDist);
                    resolve += step;
                    collisions++;
                }
            }
            return collisions > 0;
        }


        float PointToEdgeDist(int edgeIndex, Vector2 point)
        {
            Vector2 edgeNormal = cachedNormals[edgeIndex];
            Vector2 edgePointToTest = point - points[edgeIndex];
            return Vector2.Dot(edgeNormal, edgePointToTest);
        }

		bool IntersectsMixed(BoundingCircle circle, Vector2 lastMove, out Vector2 resolve)
		{
            Vector2 testPoint = circle.Center;
            resolve = Vector2.Zero;

            // With mixed angles and an inside-out winding, the inside of the polygon is the free
            // area: a center outside it is a collision, with a zero resolve.
            if (HasMixedAngles && IsInsideOut)
            {
                if (!ContainsPoint(testPoint)) return true;
            }
            else 
            {
                if (topLeft.X - circle.Center.X > circle.Radius) return false;
                if (circle.Center.X - bottomRight.X > circle.Radius) return false;
                if (topLeft.Y - circle.Center.Y > circle.Radius) return false;
                if (circle.Center.Y - bottomRight.Y > circle.Radius) return false;

                // A center already inside a mixed polygon is traced back along lastMove, and the
                // circle is placed at the first edge hit, offset by its radius along that edge's
                // normal; with no hit it still returns true, with a zero resolve.
                if (HasMixedAngles && ContainsPoint(testPoint))
                {
                    CollisionRay ray = new CollisionRay(circle.Center - lastMove, lastMove, true);
                    float hit;
                    Vector2 normal;
                    if (Intersects(ray, out hit, out normal))
                    {
                        Vector2 pos = ray.Position + ray.Direction * hit + normal * circle.Radius;
                        resolve = pos - circle.Center;
                    }
                    return true;
                }
            }
			bool mixedCollision = false;
			int testIndex = 0;
			// Each edge runs from points[edgeIndex] to points[pi], starting with the closing edge;
			// consecutive points must differ, because the direction is divided by edgeLength.
			int edgeIndex = points.Count - 1;
			for (int pi = 0; pi < points.Count; pi++)
			{
				Vector2 testResolve = Vector2.Zero;
				bool collision = true;
				Vector2 edgeToTest = points[pi] - points[edgeIndex];
				float edgeLength = edgeToTest.Length();
				edgeToTest /= edgeLength;

				Vector2 circleFromEdgeStart = circle.Center + resolve - points[edgeIndex];
				float distAlongEdge = Vector2.Dot(circleFromEdgeStart, edgeToTest);

				// This is the same rotation as the cached normals, so it matches
				// cachedNormals[edgeIndex]; a negative distance means the center is on the inner
				// side, and the edge is skipped.
				Vector2 normalToTest = new Vector2(-edgeToTest.Y, edgeToTest.X);
				float distNormalToEdge = Vector2.Dot(normalToTest, circleFromEdgeStart);
				if (distNormalToEdge < 0)
					collision = false;
				else if (distAlongEdge < 0)
				{
					// For example, with edge direction (1,0), radius 1 and center offset
					// (-0.3,0.4): the length is 0.5, and the push is (-0.3,0.4), which leaves the
					// center exactly 1 from the corner.
					if (circleFromEdgeStart.LengthSquared() < circle.Radius * circle.Radius) // Corner rests inside circle
					{
						float clen = circleFromEdgeStart.Length();
						testResolve = circleFromEdgeStart / clen * (circle.Radius - clen);
					}
					else
						collision = false;
				}
				else if (distAlongEdge < edgeLength)
				{
					// For example, a distance of 0.25 with radius 1 pushes 0.75 along the normal;
					// centers past the end point are skipped, since that corner is the next edge's
					// start corner.
					if (distNormalToEdge > 0 && distNormalToEdge < circle.Radius) // Circle sticks over the edge
					{
						testResolve = normalToTest * (circle.Radius - distNormalToEdge);
					}
					else
						collision = false;
				}
				else
					collision = false;
				if (collision)
				{
					// Pushes add up, and later edges test the moved center.
					resolve += testResolve;
					mixedCollision = true;
				}
				edgeIndex = pi;
			}

			return mixedCollision;
		}

        /// <summary>
        /// Line segment - Circle intersection
        /// </summary>
        /// <param name="circle">The circle to intersect with</param>
        /// <param name="startPoint">The line segment start point</param>
        /// <param name="endPoint">The line segment end point</param>
        /// <param name="resolve">Resolving vector to resolve circle position from interseciton</param>
        /// <returns>true if intersection occured</returns>
        public bool LineSegmentCircleIntersection(BoundingCircle circle, Vector2 startPoint, Vector2 endPoint, out Vector2 resolve)
        {
            Vector2 edgeToTest = endPoint - startPoint;
            float edgeLength = edgeToTest.Length();
            edgeToTest /= edgeLength;

            Vector2 circleFromEdgeStart = circle.Center - startPoint;
            float distAlongEdge = Vector2.Dot(circleFromEdgeStart, edgeToTest);

            // This test is two-sided, unlike the polygon tests: a circle on either side of the
            // segment is pushed away from it.
            if (distAlongEdge < 0) // dist from circle center to start point extended backwards of edge
            {
                if (circleFromEdgeStart.LengthSquared() < circle.Radius * circle.Radius) // Corner rests inside circle
                {
                    float clen = circleFromEdgeStart.Length();
                    resolve = circleFromEdgeStart / clen * (circle.Radius - clen);
                    return true;
                }
            }
            else if (distAlongEdge <= edgeLength)
            {
                Vector2 normalToTest = new Vector2(-edgeToTest.Y, edgeToTest.X);
                float distNormalToEdge = Vector2.Dot(normalToTest, circleFromEdgeStart);
                if (Math.Abs(distNormalToEdge) < circle.Radius) // Circle sticks over the edge, on either side
                {
                    // The push goes away from the side the center is on; for example, distance
                    // -0.25 with radius 1 gives -0.75 along the normal, which ends at -1. A center
                    // exactly on the line is pushed to the positive side.
                    resolve = normalToTest * (distNormalToEdge < 0 ? -circle.Radius - distNormalToEdge : circle.Radius - distNormalToEdge);
                    return true;
                }
            }
            else // Furthest away
            {
                // Past the end, only the end corner can touch, and it is handled like the start
                // corner.
                Vector2 circleFromEdgeEnd = circle.Center - endPoint;
                if (circleFromEdgeEnd.LengthSquared() < circle.Radius * circle.Radius)
                {
                    float clen = circleFromEdgeEnd.Length();
                    resolve = circleFromEdgeEnd / clen * (circle.Radius - clen);
                    return true;
                }
            }
            resolve = Vector2.Zero;
            return false;
        }
        /// <summary>
        /// Uses ray casting to determine Point-Polygon inclusion
        /// </summary>
        /// <param name="testPoint">The point to test</param>
        /// <returns>true if the point lies inside the polygon</returns>
        public bool ContainsPoint(Vector2 testPoint)
        {
            int intersectCount = 0;
            int prevIndex = points.Count - 1;
            for (int pi = 0; pi < points.Count; pi++)
            {
                if (RaySegmentTest(testPoint, points[prevIndex], points[pi]))
                    intersectCount++;
                prevIndex = pi;
            }
            // Even-odd rule: an odd number of crossings by the rightward ray means inside, as with
            // the one crossing from a point inside a square.
            return 0 != intersectCount % 2;
        }

        /// <summary>
        /// Tests whether a ray from rayStart toward +X crosses the segment.
        /// </summary>
        private bool RaySegmentTest(Vector2 rayStart, Vector2 segStart, Vector2 segEnd)
        {
            // Check if the segment spans the ray
            if (segStart.Y > rayStart.Y && segEnd.Y > rayStart.Y ||
                segStart.Y < rayStart.Y && segEnd.Y < rayStart.Y)
            {
                // Both ends lie strictly above or strictly below the ray; an end lying exactly at
                // the ray's Y passes this check.
                return false;
            }

            // Check if the segment faces away
            if (segStart.X < rayStart.X)
            {
                if (segEnd.X < rayStart.X)
                {
                    return false;
                }
            }
            else if (segEnd.X >= rayStart.X)
            {
                // The ends lie on opposite sides in Y and both sit at or right of the start, so
                // the crossing must be at or right of the start.
                return true;
            }

            // Check if the intersection is at the ray origin or to the right
            Vector2 edgeToTest = segEnd - segStart;
            Vector2 edgeNormal = new Vector2(-edgeToTest.Y, edgeToTest.X);
            // The side of the edge that the start lies on decides it; for example, segment
            // (0,-1)→(2,1) crosses y=0 at x=1, and start (0.5,0) gives a dot of 1 (true) while
            // start (1.5,0) gives -1 (false).
            if (edgeToTest.Y > 0)
            {
                return Vector2.Dot(edgeNormal, rayStart - segStart) >= 0;
            }
            else
            {
                return Vector2.Dot(edgeNormal, rayStart - segStart) <= 0;
            }
        }

        void CalculateCollisionInfo()
        {
            // Reads the last point before the loop, so an empty list throws; topLeftPointIndex
            // ends at the point with the smallest X, and on a tie the one found first is kept.
            int topLeftPointIndex = points.Count - 1;
            topLeft = bottomRight = this.points[topLeftPointIndex];
            cachedNormals.Clear();
            int concaveCount = 0;

            // edgeDir is the edge coming into point i, starting with the closing edge.
            Vector2 edgeDir = points[0] - points[topLeftPointIndex];
            for (int i = 0; i < points.Count; i++)
            {
                // bounding box
                if (points[i].X < topLeft.X)
                {
                    topLeft.X = points[i].X;
                    topLeftPointIndex = i;
                }
                if (points[i].Y < topLeft.Y)
                    topLeft.Y = points[i].Y;
                if (points[i].X > bottomRight.X)
                    bottomRight.X = points[i].X;
                if (points[i].Y > bottomRight.Y)
                    bottomRight.Y = points[i].Y;

                // Normals
                int nextIndex = i + 1;
                if (nextIndex == points.Count) nextIndex = 0;

                Vector2 nextEdgeDir = points[nextIndex] - points[i];
                // (-y, x) turns the edge direction by +90 degrees.
                Vector2 edgeNormal = new Vector2(-nextEdgeDir.Y, nextEdgeDir.X);
                edgeNormal.Normalize();
                // will return a negative number if angle more than 90 degrees
                if (Vector2.Dot(edgeNormal, edgeDir) < 0)
                {
                    // For example, (0,0),(1,0),(1,1),(0,1) counts all four vertices here and is
                    // flagged inside-out, while the reversed order counts none, is convex, and has
                    // outward normals, such as (0,1) on the top edge.
                    concaveCount++;
                }
                cachedNormals.Add(edgeNormal);
                edgeDir = nextEdgeDir;
            }
            // No counted vertices means convex, all counted means uniformly inside-out, and
            // anything between means mixed angles.
            if (concaveCount == 0)
            {
                IsConcave = false;
                IsInsideOut = false;
                HasMixedAngles = false;
            }
            else if (concaveCount == points.Count)
            {
                IsConcave = true;
                IsInsideOut = true;
                HasMixedAngles = false;
            }
            else 
            {
                IsConcave = true;
                HasMixedAngles = true;
                int prevIndex = topLeftPointIndex == 0 ? points.Count -1 : topLeftPointIndex-1;
                int nextIndex = topLeftPointIndex == points.Count - 1 ? 0 : topLeftPointIndex + 1;
                Vector2 edge1 = points[topLeftPointIndex] - points[prevIndex];
                Vector2 edge2 = points[nextIndex] - points[topLeftPointIndex];
                Vector2 edgeSum = edge1 + edge2;
                // At the leftmost vertex, the sum of the incoming and outgoing edges must move up
                // in Y for a normal winding; for example, for (0,1),(1,1),(1,0),(0,0) that vertex
                // is (0,0), with a sum of (-1,1), so it is not inside-out.
                IsInsideOut = Vector2.Dot(Vector2.UnitY, edgeSum) < 1E-5;
            }
        }
    }
}
