/*
 * Resolves collisions for circular dynamic nodes in a grid of level tiles, and answers ray and
 * wedge queries against them. Each tile has its own local frame, centred on the origin and
 * spanning -HALFSIZE..HALFSIZE, with the top at negative Y. Moving into a neighbour is done by
 * shifting positions one TILESIZE into that tile's frame, never by converting to world
 * coordinates. Update first pushes overlapping dynamics apart inside a window around each point of
 * interest, then pushes the collected dynamics out of static polygons, raising OnCollision for
 * each contact found. ShootRay, GetTargetsInPie and GetClosestPolygonCollisionDistance walk from
 * tile to tile recursively using the same side tests, and the first two return internal lists that
 * are reused between calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

using GameEngine.LevelGeneration;
using GameEngine.Xml;

namespace GameEngine.Helpers
{
    public class CollisionSimulator
    {
        /// <summary>
        /// Backing delegate that the collision passes invoke directly. It stays null until a
        /// handler is added, and Invoke on null throws NullReferenceException, so a handler must be
        /// subscribed before the first Update that finds a contact.
        /// </summary>
        private OnCollision onCollision;
        public event OnCollision OnCollision
        {
            // Synchronized makes add and remove lock the instance, so concurrent subscriptions do
            // not lose handlers; invoking the delegate takes no lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onCollision += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onCollision -= value; }
        }

        /// <summary>
        /// Both constructors overwrite these through SetTileSizes. HALFSIZE is the distance from a
        /// tile's centre to each of its edges in the tile's local frame.
        /// </summary>
        private int TILESIZE = 200;
        private int HALFSIZE = 100;

        /// <summary>
        /// Rebuilt by each Update from the non-PassThrough dynamics in the scanned windows, and
        /// then given wall collision. A node in a tile covered by two windows is listed twice.
        /// </summary>
        public List<DynamicCircleNode> dynamicNodes { get; set; }

        /// <summary>
        /// Indexed [x, y]; Update clamps its windows to GetLength(0) and GetLength(1).
        /// </summary>
        private LevelTile[,] levelTiles;

        /// <summary>
        /// The four corners of a tile in its local frame; for TILESIZE 200, topLeft is (-100,
        /// -100). The side tests pass pairs of them as edge segments.
        /// </summary>
        private Vector2 topLeftOffset;
        private Vector2 topRightOffset;
        private Vector2 bottomLeftOffset;
        private Vector2 bottomRightOffset;

        /// <summary>
        /// ShootRay results, kept parallel to shootRayResultDistances and sorted by distance within
        /// each tile's block. The distances list is public, so callers can read the distance of
        /// each returned node by its index.
        /// </summary>
        private List<ObjectNode> shootRayResultList = new List<ObjectNode>();
        public List<float> shootRayResultDistances = new List<float>();
        /// <summary>
        /// Scratch rays for the wedge traces. Each recursion level sets them and finishes with them
        /// before recursing, so sharing them across levels does not mix values.
        /// </summary>
        private CollisionRay leftRay = new CollisionRay(Vector2.Zero, Vector2.UnitX);
        private CollisionRay rightRay = new CollisionRay(Vector2.Zero, Vector2.UnitX);

        /// <summary>
        /// Parallel lists: pieTargetDistances[i] is the distance of pieTargets[i] measured along
        /// the query ray's direction.
        /// </summary>
        private List<DynamicCircleNode> pieTargets = new List<DynamicCircleNode>();
        private List<float> pieTargetDistances = new List<float>();

        /// <summary>
        /// Reads the tile size from the current tileset, so TilesetManager.CurrentTileset must be
        /// set before construction.
        /// </summary>
        public CollisionSimulator(LevelTile[,] levelTiles)
        {
            dynamicNodes = new List<DynamicCircleNode>();
            this.levelTiles = levelTiles;
            SetTileSizes(TilesetManager.CurrentTileset.TileSize);
        }

        /// <summary>
        /// Takes the tile size from the caller instead of reading the current tileset.
        /// </summary>
        public CollisionSimulator(LevelTile[,] levelTiles, int tileSize)
        {
            dynamicNodes = new List<DynamicCircleNode>();
            this.levelTiles = levelTiles;
            SetTileSizes(tileSize);
        }

        /// <summary>
        /// HALFSIZE uses integer division, so an odd size such as 201 gives 100, and the corners
        /// sit half a unit inside the true edges.
        /// </summary>
        private void SetTileSizes(int tileSize)
        {
            TILESIZE = tileSize;
            HALFSIZE = TILESIZE / 2;
            topLeftOffset = new Vector2(-HALFSIZE, -HALFSIZE);
            topRightOffset = new Vector2(HALFSIZE, -HALFSIZE);
            bottomLeftOffset = new Vector2(-HALFSIZE, HALFSIZE);
            bottomRightOffset = new Vector2(HALFSIZE, HALFSIZE);
        }

        /// <summary>
        /// Returns the first entry of the pie list. The list is only sorted within each tile's
        /// block, so this is the nearest surviving target of the first tile that contributed any.
        /// Returns null when tile is null or nothing qualifies.
        /// </summary>
        public DynamicCircleNode GetClosestTargetInPie(CollisionRay ray, float angle, float maxDistance, LevelTile tile)
        {
            List<DynamicCircleNode> selectedNodes = GetTargetsInPie(ray, angle, maxDistance, tile);
            return selectedNodes != null && selectedNodes.Count > 0 ? selectedNodes[0] : null;
        }

        // NOTE: you need to remember (don't bother removing unnecessary new's, that's optimization overkill)
        //  -> this function will return a pointer to a list which is destroyed (internal) when GetTargetsInPie is called again!
        //  -> so if you need to use this list again later, copy it using .AddRange(...)
        public List<DynamicCircleNode> GetTargetsInPie(CollisionRay ray, float angle, float maxDistance, LevelTile tile)
        {
            // A null start tile yields null rather than an empty list; GetClosestTargetInPie
            // checks for both.
            if (tile == null)
            {
                return null;
            }

            // Rotate the ray to the normal of the left circle tangent
            //  -> we must remember the original ray direction:
            Vector2 rayLoc = ray.Direction;
            // ... and rotate:
            ray.Rotate(
                (float)Math.PI * 0.5f - angle);
            // The first turn is a quarter turn minus angle. The ray object itself is modified here
            // and restored below.
            Vector2 leftNormal = ray.Direction;
            // ... set the right circle tangent to this reset location:
            ray.Rotate(
                (float)Math.PI * 2 * -0.5f + angle * 2);
            // The second turn is applied on top of the first, so rightNormal ends at angle minus a
            // quarter turn from the original direction. With angle = PI/6 the normals sit at +60
            // and -60 degrees. A point has positive dot products with both only when it lies
            // within 30 degrees of the ray on either side, a 60 degree wedge.
            Vector2 rightNormal = ray.Direction;
            // ... and reset the ray back to it's original location:
            ray.Direction = rayLoc;

            // The recursion appends each tile's hits as its own sorted block after the blocks
            // already found.
            pieTargets.Clear();
            pieTargetDistances.Clear();
            GetTargetsInPieRecursive(ray, leftNormal, rightNormal, maxDistance, tile);

            // this is an approximation (but better then nothing)
            for (int i = pieTargets.Count - 1; i >= 0; i--)
            {
                // Walking from the end means a removal only shifts entries that have already been
                // checked.
                BoundingCircle circle = pieTargets[i].GetCollisionCircle();
                // Measures how far the first static polygon lies along the line from the apex
                // towards the target's centre. A target is dropped when a wall is nearer than its
                // recorded distance plus its radius; a target at 300 with radius 20 behind a wall
                // at 250 is removed, since 250 < 320.
                float distance = GetClosestPolygonCollisionDistance(new CollisionRay(ray.Position, circle.Center - ray.Position, true), tile);

                if (distance < pieTargetDistances[i] + circle.Radius)
                {
                    pieTargets.Remove(pieTargets[i]);
                }
            }
            
            return pieTargets;
        }

        /// <summary>
        /// The normals and the ray direction stay fixed at every level. Only the apex is
        /// re-expressed in each neighbour's frame, so rayDistance keeps measuring from the original
        /// apex and maxDistance needs no reduction.
        /// </summary>
        private void GetTargetsInPieRecursive(CollisionRay ray, Vector2 leftNormal, Vector2 rightNormal, float maxDistance, LevelTile tile)
        {
            if (tile == null)
            {
                return;
            }

            // Targets from this tile are merged only into the entries from here on, so each tile
            // forms its own sorted block after the blocks of tiles visited earlier.
            int insertStart = pieTargets.Count;

            for (int i = 0; i < tile.SceneNode.ChildNodes.Count; i++)
            {
                DynamicCircleNode dyn = tile.SceneNode.ChildNodes[i] as DynamicCircleNode;

                // is this node a dynamic?
                if (dyn != null)
                {
                    BoundingCircle circle = dyn.GetCollisionCircle();

                    Vector2 distVec = circle.Center - ray.Position;
                    // This is the projection of the centre onto the ray direction, not the
                    // straight-line distance. For a unit direction, a target 100 ahead and 50 to
                    // the side records 100.
                    float rayDistance = Vector2.Dot(ray.Direction, distVec);

                    // Keeps targets ahead of the apex, closer than maxDistance along the ray, and
                    // on the inner side of both normals. Only the centre is tested, so a circle
                    // straddling the wedge's edge is kept or lost depending on where its centre
                    // lies.
                    if (rayDistance > 0 && rayDistance < maxDistance && Vector2.Dot(leftNormal, distVec) > 0 && Vector2.Dot(rightNormal, distVec) > 0)
                    {
                        MergeToPieTargets(dyn, rayDistance, insertStart);
                    }
                }
                
            }

            bool searchBelow = false,
                searchLeft = false,
                searchAbove = false,
                searchRight = false;

            // Trace rays start at the apex and are quarter turns of the two normals, turned in
            // opposite senses; where they leave this tile decides which neighbours the search
            // continues into.
            leftRay.Position = rightRay.Position = ray.Position;
            leftRay.Direction = new Vector2(-leftNormal.Y, leftNormal.X);
            rightRay.Direction = new Vector2(rightNormal.Y, -rightNormal.X);

            float dist;

            ///
            /// RAYTRACING (side 1)
            ///
            if (IntersectsLeft(leftRay, out dist))
            {
                // The chain tests the first trace against left, up, right and down in that order
                // and takes only the first side it crosses. Within each branch the second trace is
                // tried against the next side: left then up, up then right, right then down, down
                // then left. A side only counts when its crossing lies within maxDistance.
                if (dist < maxDistance)
                {
                    searchLeft = true;
                }

                // A crossing through the next side means the wedge spans that corner, so both
                // neighbours are searched. Otherwise the second trace is tested against the same
                // side as the first, so the neighbour can still be reached through the second
                // trace alone.
                if (IntersectsUp(rightRay, out dist))
                {
                    if (dist < maxDistance)
                    {
                        searchAbove = true;
                    }
                }
                else
                {
                    // stop ray from going out into another tile:
                    if (!searchLeft && IntersectsLeft(rightRay, out dist) && dist < maxDistance)
                    {
                        searchLeft = true;
                    }
                }
            }
            ///
            /// RAYTRACING (side 2)
            ///
            else if (IntersectsUp(leftRay, out dist))
            {
                if (dist < maxDistance)
                {
                    searchAbove = true;
                }

                if (IntersectsRight(rightRay, out dist))
                {
                    if (dist < maxDistance)
                    {
                        searchRight = true;
                    }
                }
                else
                {
                    // stop ray from going out into another tile:
                    if (!searchAbove && IntersectsUp(rightRay, out dist) && dist < maxDistance)
                    {
                        searchAbove = true;
                    }
                }
            }
            ///
            /// RAYTRACING (side 3)
            ///
            else if (IntersectsRight(leftRay, out dist))
            {
                if (dist < maxDistance)
                {
                    searchRight = true;
                }

                if (IntersectsDown(rightRay, out dist))
                {
                    if (dist < maxDistance)
                    {
                        searchBelow = true;
                    }
                }
                else
                {
                    // stop ray from going out into another tile:
                    if (!searchAbove && IntersectsRight(rightRay, out dist) && dist < maxDistance)
                    {
                        searchRight = true;
                    }
                }
            }
            ///
            /// RAYTRACING (side 4)
            ///
            else if (IntersectsDown(leftRay, out dist))
            {
                if (dist < maxDistance)
                {
                    searchBelow = true;
                }

                if (IntersectsLeft(rightRay, out dist))
                {
                    if (dist < maxDistance)
                    {
                        searchLeft = true;
                    }
                }
                else
                {
                    // stop ray from going out into another tile:
                    if (!searchAbove && IntersectsDown(rightRay, out dist) && dist < maxDistance)
                    {
                        searchBelow = true;
                    }
                }
            }

            if (searchLeft)
            {
                // Each neighbour gets the apex shifted one tile towards it; with TILESIZE 200, an
                // apex at (-50, 0) becomes (150, 0) in the left tile's frame. That point lies
                // beyond the left tile's right edge, so the side tests there never send the search
                // back into the tile it came from.
                GetTargetsInPieRecursive(
                    new CollisionRay(ray.Position + new Vector2(TILESIZE, 0), ray.Direction),
                    leftNormal, rightNormal, maxDistance,
                    tile.TileLeft);
            }

            if (searchAbove)
            {
                GetTargetsInPieRecursive(
                    new CollisionRay(ray.Position + new Vector2(0, TILESIZE), ray.Direction),
                    leftNormal, rightNormal, maxDistance,
                    tile.TileAbove);
            }

            if (searchRight)
            {
                GetTargetsInPieRecursive(
                    new CollisionRay(ray.Position + new Vector2(-TILESIZE, 0), ray.Direction),
                    leftNormal, rightNormal, maxDistance,
                    tile.TileRight);
            }

            if (searchBelow)
            {
                GetTargetsInPieRecursive(
                    new CollisionRay(ray.Position + new Vector2(0, -TILESIZE), ray.Direction),
                    leftNormal, rightNormal, maxDistance,
                    tile.TileBelow);
            }
        }

        /// <summary>
        /// Inserts into the sorted block that starts at startIndex, before the first entry whose
        /// distance is equal or larger. Block distances [10, 30] with a new distance of 20 give
        /// index 1. The caller does not use the returned index.
        /// </summary>
        private int MergeToPieTargets(DynamicCircleNode node, float distance, int startIndex)
        {
            for (int j = startIndex; j < pieTargets.Count; j++)
            {
                if (distance <= pieTargetDistances[j])
                {
                    pieTargets.Insert(j, node);
                    pieTargetDistances.Insert(j, distance);

                    return j;
                }
            }

            pieTargets.Add(node);
            pieTargetDistances.Add(distance);

            return pieTargets.Count - 1;
        }

        /// <summary>
        /// Each side test works in the current tile's frame and rejects rays whose origin lies on
        /// or beyond that side, within 1e-05. A ray handed over to a neighbour starts exactly on
        /// the shared edge, so this keeps it from being sent back across that edge despite float
        /// error.
        /// </summary>
        private bool IntersectsLeft(CollisionRay ray, out float distance)
        {
            // -> if the ray starts within that tile, we shouldn't consider it as an intersection!
            if (ray.Position.X - 1e-05f < -HALFSIZE)
            {
                distance = 0;
                return false;
            }

            // topLeft to bottomLeft is the left side. The four tests pass their corners in the
            // same rotational order around the square.
            return (ray.Intersects(topLeftOffset, bottomLeftOffset, out distance));
        }

        private bool IntersectsUp(CollisionRay ray, out float distance)
        {
            // -> if the ray starts within that tile, we shouldn't consider it as an intersection!
            if (ray.Position.Y - 1e-05f < -HALFSIZE)
            {
                distance = 0;
                return false;
            }

            return (ray.Intersects(topRightOffset, topLeftOffset, out distance));
        }

        private bool IntersectsRight(CollisionRay ray, out float distance)
        {
            // -> if the ray starts within that tile, we shouldn't consider it as an intersection!
            if (ray.Position.X + 1e-05f > HALFSIZE)
            {
                distance = 0;
                return false;
            }

            return (ray.Intersects(bottomRightOffset, topRightOffset, out distance));
        }

        private bool IntersectsDown(CollisionRay ray, out float distance)
        {
            // -> if the ray starts within that tile, we shouldn't consider it as an intersection!
            if (ray.Position.Y + 1e-05f > HALFSIZE)
            {
                distance = 0;
                return false;
            }

            return (ray.Intersects(bottomLeftOffset, bottomRightOffset, out distance));
        }

        // NOTE: you need to remember (don't bother removing unnecessary new's, that's optimization overkill)
        //  -> this function will return a pointer to a list which is destroyed (internal) when ShootRay is called again!
        //  -> so if you need to use this list again later, copy it using .AddRange(...)
        public List<ObjectNode> ShootRay(CollisionRay ray, LevelTile startTile, out Vector2 endPolyNormal)
        {
            shootRayResultList.Clear();
            shootRayResultDistances.Clear();
            // The range starts at two tile widths (400 for TILESIZE 200) and is reduced by the
            // distance crossed in each tile.
            ShootRayRecursive(ray, startTile, TILESIZE * 2, 0, out endPolyNormal);
            return shootRayResultList;
        }

        /// <summary>
        /// maxDist is the range left for this tile. offset is the distance the ray covered in the
        /// tile it just left, and it is added to hit distances here when they are recorded.
        /// </summary>
        private void ShootRayRecursive(CollisionRay ray, LevelTile tile, float maxDist, float offset, out Vector2 normal)
        {
            // Zero is what the caller sees when this tile is null, or when no wall ends the ray
            // here and no neighbour call overwrites it.
            normal = Vector2.Zero;

            if (tile == null)
            {
                return;
            }

            int startIndex = shootRayResultList.Count;
            PolygonNode closestPoly = null;
            float dist;
            Vector2 curNormal;
            // Among statics that block shots (not ShootThrough), each hit under the current cap
            // replaces it, with the cap becoming that distance plus offset. The last one accepted
            // is the wall that ends the ray, and its normal is kept.
            foreach (PolygonNode poly in tile.SceneNode.Statics)
            {
                if (poly != null && !poly.ShootThrough && poly.Intersects(ray, out dist, out curNormal) && dist < maxDist)
                {
                    maxDist = dist + offset;
                    closestPoly = poly;
                    normal = curNormal;
                }
            }

            // Rays ignore dynamic circles marked PassThrough. The rest are merged in distance
            // order when hit before the cap, and are then trimmed by any wall found above.
            for (int i = 0; i < tile.SceneNode.DynamicCount; i++)
            {
                DynamicCircleNode node = tile.SceneNode[i];
                if (!node.PassThrough)
                {
                    if (ray.Intersects(node.GetCollisionCircle(), out dist) && dist < maxDist)
                    {
                        MergeNodeToShootRayResult(node, dist + offset, startIndex);
                    }
                }
            }

            if (closestPoly != null)
            {
                // The wall is placed in distance order and everything after it is cut, so block [A
                // at 50, B at 120] with a wall at 80 becomes [A, wall]. The walk then ends in this
                // tile.
                int insertIndex = MergeNodeToShootRayResult(closestPoly, maxDist, startIndex);
                if (insertIndex < shootRayResultList.Count - 1)
                {
                    shootRayResultList.RemoveRange(insertIndex + 1, shootRayResultList.Count - insertIndex - 1);
                }
                return;
            }

            // With no wall here, the ray continues through every side it crosses, starting from
            // its exit point shifted into that neighbour's frame, with the range reduced by the
            // distance to the exit. These are separate ifs and each call writes normal, so the
            // reported normal comes from the last call made.
            Vector2 objectContactPoint;
            if (IntersectsLeft(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;

                ShootRayRecursive(new CollisionRay(
                        objectContactPoint + new Vector2(TILESIZE, 0),
                        ray.Direction),
                    tile.TileLeft, maxDist - dist, dist, out normal);
            }
            if (IntersectsUp(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;

                ShootRayRecursive(new CollisionRay(
                        objectContactPoint + new Vector2(0, TILESIZE),
                        ray.Direction),
                    tile.TileAbove, maxDist - dist, dist, out normal);
            }
            if (IntersectsRight(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;

                ShootRayRecursive(new CollisionRay(
                        objectContactPoint + new Vector2(-TILESIZE, 0),
                        ray.Direction),
                    tile.TileRight, maxDist - dist, dist, out normal);
            }
            if (IntersectsDown(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;

                ShootRayRecursive(new CollisionRay(
                        objectContactPoint + new Vector2(0, -TILESIZE),
                        ray.Direction),
                    tile.TileBelow, maxDist - dist, dist, out normal);
            }
            
        }

        /// <summary>
        /// The same sorted insertion as MergeToPieTargets, but for the shot lists. The returned
        /// index is where ShootRayRecursive starts cutting entries behind a wall.
        /// </summary>
        private int MergeNodeToShootRayResult(ObjectNode node, float distFromRay, int startIndex)
        {
            for (int i = startIndex; i < shootRayResultList.Count; i++)
            {
                if (distFromRay <= shootRayResultDistances[i])
                {
                    shootRayResultList.Insert(i, node);
                    shootRayResultDistances.Insert(i, distFromRay);

                    return i;
                }
            }

            shootRayResultList.Add(node);
            shootRayResultDistances.Add(distFromRay);

            return shootRayResultList.Count - 1;
        }

        /// <summary>
        /// pointsOfInterest are tile coordinates in levelTiles, and worldMaxCollideDist is a radius
        /// in tiles. Point (5, 5) with radius 2 on a 7x7 grid scans x and y from 3 to 6, with 7
        /// clamped to 6. Each window is scanned on its own, so a tile inside two windows is
        /// processed twice.
        /// </summary>
        public void Update(GameTime gameTime, Point[] pointsOfInterest, int worldMaxCollideDist)
        {
            dynamicNodes.Clear();

            for (int i = 0; i < pointsOfInterest.Length; i++)
            {
                int xStart = Math.Max(pointsOfInterest[i].X - worldMaxCollideDist, 0),
                    xEnd = Math.Min(pointsOfInterest[i].X + worldMaxCollideDist, levelTiles.GetLength(0) - 1),
                    yStart = Math.Max(pointsOfInterest[i].Y - worldMaxCollideDist, 0),
                    yEnd = Math.Min(pointsOfInterest[i].Y + worldMaxCollideDist, levelTiles.GetLength(1) - 1);

                // Point is a struct, so iPos is a local value whose X and Y serve as the loop
                // counters.
                for (Point iPos = new Point(xStart, 0); iPos.X <= xEnd; iPos.X++)
                {
                    for (iPos.Y = yStart; iPos.Y <= yEnd; iPos.Y++)
                    {
                        // get current tile (is a pointer, so changes will affect the tile in the world)
                        LevelTile tile = levelTiles[iPos.X, iPos.Y];

                        if (tile != null)
                        {
                            LevelTileNode tileScene = tile.SceneNode;

                            for (int j = 0; j < tileScene.DynamicCount; j++)
                            {
                                // Every dynamic, PassThrough or not, gets circle collisions and
                                // their events; only the others are queued for walls.
                                CollideWithDynamics(tileScene[j]);

                                if (!tileScene[j].PassThrough)
                                {
                                    dynamicNodes.Add(tileScene[j]);
                                }
                            }
                        }
                    }
                }
            }

            // All circle-to-circle resolution finishes before any wall resolution, so walls make
            // the last correction to positions.
            for (int i = 0; i < dynamicNodes.Count; i++)
            {
                CollideWithWorld(dynamicNodes[i]);
            }
        }

        /// <summary>
        /// Edge tests in the node's tile frame, true when the circle reaches past that side. With
        /// HALFSIZE 100, a centre at y -90 and radius 20 give -110 &lt; -100, so IsAbove is true.
        /// </summary>
        private bool IsAbove(BoundingCircle circle)
        {
            return circle.Center.Y - circle.Radius < -HALFSIZE;
        }

        private bool IsBelow(BoundingCircle circle)
        {
            return circle.Center.Y + circle.Radius > HALFSIZE;
        }

        private bool IsToTheLeft(BoundingCircle circle)
        {
            return circle.Center.X - circle.Radius < -HALFSIZE;
        }

        private bool IsToTheRight(BoundingCircle circle)
        {
            return circle.Center.X + circle.Radius > HALFSIZE;
        }

        /// <summary>
        /// Pushes a dynamic out of the static polygons in its own tile, then out of those in each
        /// neighbour its circle overlaps, and then commits. The node's Parent must be a
        /// LevelTileNode that has a Tile.
        /// </summary>
        private void CollideWithWorld(DynamicCircleNode dynNode)
        {
            Vector2 contactMove;
            BoundingCircle dynCircle = dynNode.GetCollisionCircle();

            LevelTileNode tile = dynNode.Parent as LevelTileNode;

            bool contact = false;
            {
                // Swept test for fast movers: when the last move is longer than the radius,
                // circles are sampled along the path at radius spacing. A move of 50 with radius
                // 20 gives 2 samples, at 20 and 40 from the previous centre.
                float dist = dynNode.LastMovement.Length();
                if (dist > dynCircle.Radius)
                {
                    Vector2 dir = dynNode.LastMovement / dist;
                    // The previous centre, expressed in this tile's frame.
                    Vector2 start = dynCircle.Center - dynNode.LastMovement;
                    int steps = (int)(dist / dynCircle.Radius);
                    for (int i = 1; i <= steps; i++)
                    {
                        BoundingCircle circle = new BoundingCircle(start + i * dynCircle.Radius * dir, dynCircle.Radius);
                        for (int j = 0; j < tile.Statics.Length; j++)
                        {
                            PolygonNode poly = tile.Statics[j];
                            if (poly.Intersects(circle, dynNode.LastMovement, out contactMove))
                            {
                                // The sample is moved by the push, so later polygons in the same
                                // step are tested against the corrected position.
                                circle.Center = circle.Center + contactMove;
                                onCollision.Invoke(dynNode, poly);
                                contact = true;
                            }
                        }

                        if (contact)
                        {
                            // At the first step with contact, the node is resolved by the whole
                            // offset from its current centre to the corrected sample, and the
                            // sweep stops.
                            dynCircle = dynNode.ResolveWallCollision(circle.Center - dynCircle.Center);
                            break;
                        }
                    }
                }
            }

            // The node's current circle is tested only when the sweep found nothing or the move
            // was short. Each push returns the updated circle, which is then used for the next
            // polygon.
            if (!contact)
            {
                for (int i = 0; i < tile.Statics.Length; i++)
                {
                    PolygonNode poly = tile.Statics[i];
                    if (poly.Intersects(dynCircle, dynNode.LastMovement, out contactMove))
                    {
                        dynCircle = dynNode.ResolveWallCollision(contactMove);
                        onCollision.Invoke(dynNode, poly);
                    }
                }
            }

            // Neighbours are checked only for the sides the possibly pushed circle crosses, and a
            // diagonal tile only when two sides are crossed. The circle is shifted one tile into
            // each neighbour's frame.
            LevelTile tilePointer = (dynNode.Parent as LevelTileNode).Tile;

            if (IsToTheLeft(dynCircle))
            {
                LevelTile left = tilePointer.TileLeft;

                CollideWithWorldInTile(left, dynNode, new Vector2(TILESIZE, 0));

                if (IsAbove(dynCircle))
                {
                    // The diagonal is reached through the left neighbour, so it is skipped when
                    // the left neighbour is missing, even if the diagonal tile exists.
                    if (left != null)
                    {
                        CollideWithWorldInTile(left.TileAbove, dynNode, new Vector2(TILESIZE, TILESIZE));
                    }
                    CollideWithWorldInTile(tilePointer.TileAbove, dynNode, new Vector2(0, TILESIZE));
                }
                else if (IsBelow(dynCircle))
                {
                    if (left != null)
                    {
                        CollideWithWorldInTile(left.TileBelow, dynNode, new Vector2(TILESIZE, -TILESIZE));
                    }
                    CollideWithWorldInTile(tilePointer.TileBelow, dynNode, new Vector2(0, -TILESIZE));
                }
            }
            else if (IsToTheRight(dynCircle))
            {
                LevelTile right = tilePointer.TileRight;

                CollideWithWorldInTile(right, dynNode, new Vector2(-TILESIZE, 0));

                if (IsAbove(dynCircle))
                {
                    CollideWithWorldInTile(tilePointer.TileAbove, dynNode, new Vector2(0, TILESIZE));
                    if (right != null)
                    {
                        CollideWithWorldInTile(right.TileAbove, dynNode, new Vector2(-TILESIZE, TILESIZE));
                    }
                }
                else if (IsBelow(dynCircle))
                {
                    CollideWithWorldInTile(tilePointer.TileBelow, dynNode, new Vector2(0, -TILESIZE));
                    if (right != null)
                    {
                        CollideWithWorldInTile(right.TileBelow, dynNode, new Vector2(-TILESIZE, -TILESIZE));
                    }
                }
            }
            else if (IsAbove(dynCircle))
            {
                CollideWithWorldInTile(tilePointer.TileAbove, dynNode, new Vector2(0, TILESIZE));
            }
            else if (IsBelow(dynCircle))
            {
                CollideWithWorldInTile(tilePointer.TileBelow, dynNode, new Vector2(0, -TILESIZE));
            }

            dynNode.CommitCollision();
        }

        /// <summary>
        /// circleOffset moves the node's circle into tile's frame. ResolveWallCollision returns the
        /// circle in the node's own frame, so the offset is re-applied after each push before the
        /// next polygon is tested.
        /// </summary>
        private void CollideWithWorldInTile(LevelTile tile, DynamicCircleNode dynNode, Vector2 circleOffset)
        {
            if (tile == null)
            {
                return;
            }
            if (tile.SceneNode.IsEmpty)
            {
                return;
            }

            Vector2 contactMove;
            BoundingCircle dynCircle = dynNode.GetCollisionCircle();
            dynCircle.Center = dynCircle.Center + circleOffset;

            for (int i = 0; i < tile.SceneNode.Statics.Length; i++)
            {
                if (tile.SceneNode.Statics[i].Intersects(dynCircle, dynNode.LastMovement, out contactMove))
                {
                    dynCircle = dynNode.ResolveWallCollision(contactMove);
                    dynCircle.Center = dynCircle.Center + circleOffset;

                    onCollision.Invoke(dynNode, tile.SceneNode.Statics[i]);
                }
            }
            
        }

        /// <summary>
        /// Resolves overlaps between dynNode and the other dynamics in its tile, then in any
        /// neighbours it reaches into. Each node in the scan runs this, so a pair that still
        /// overlaps when the second node runs is handled and reported again.
        /// </summary>
        private void CollideWithDynamics(DynamicCircleNode dynNode)
        {
            Vector2 contactMove;
            BoundingCircle dynCircle = dynNode.GetCollisionCircle();

            LevelTileNode tileScene = dynNode.Parent as LevelTileNode;
            LevelTile tile = tileScene.Tile;

            for (int i = 0; i < tileScene.DynamicCount; i++)
            {
                DynamicCircleNode otherNode = tileScene[i];
                if (otherNode != dynNode)
                {
                    // NOTE: offsets are gone (removed) at this point, since the last computation
                    if (otherNode.GetCollisionCircle().Intersects(dynCircle, out contactMove))
                    {
                        // NOTE: we need to know if the object now is in contact with other nodes,
                        //       because it would be bad if we allowed two objects which are colliding to pass through eachother:
                        //          -> (pass-through has no effect when bodies are already colliding)
                        if (!dynNode.PassThrough && !otherNode.PassThrough)
                        {
                            // Each body takes half the correction, in opposite directions; a
                            // contactMove of (10, 0) moves this node by (5, 0) and the other by
                            // (-5, 0).
                            dynCircle = dynNode.ResolveCircleCollision(contactMove * 0.5f);
                            otherNode.ResolveCircleCollision(contactMove * -0.5f);
                        }
                        // the event (and hence it's functionality, is private so you don't mess with invocation lists):
                        onCollision.Invoke(dynNode, otherNode);
                    }

                }
            }
            // The choice of neighbours mirrors CollideWithWorld and uses the circle as it stands
            // after the same-tile pushes.
            LevelTile other;
            if (IsToTheLeft(dynCircle))
            {
                other = tile.TileLeft;
                CollideWithDynamicsInTile(dynNode, other, new Vector2(TILESIZE, 0));

                if (IsAbove(dynCircle))
                {
                    if (other != null)
                    {
                        CollideWithDynamicsInTile(dynNode, other.TileAbove, new Vector2(TILESIZE, TILESIZE));
                    }
                    CollideWithDynamicsInTile(dynNode, tile.TileAbove, new Vector2(0, TILESIZE));
                }
                else if (IsBelow(dynCircle))
                {
                    if (other != null)
                    {
                        CollideWithDynamicsInTile(dynNode, other.TileBelow, new Vector2(TILESIZE, -TILESIZE));
                    }
                    CollideWithDynamicsInTile(dynNode, tile.TileBelow, new Vector2(0, -TILESIZE));
                }
            }
            else if (IsToTheRight(dynCircle))
            {
                other = tile.TileRight;
                CollideWithDynamicsInTile(dynNode, other, new Vector2(-TILESIZE, 0));

                if (IsAbove(dynCircle))
                {
                    CollideWithDynamicsInTile(dynNode, tile.TileAbove, new Vector2(0, TILESIZE));
                    if (other != null)
                    {
                        CollideWithDynamicsInTile(dynNode, other.TileAbove, new Vector2(-TILESIZE, TILESIZE));
                    }
                }
                else if (IsBelow(dynCircle))
                {
                    CollideWithDynamicsInTile(dynNode, tile.TileBelow, new Vector2(0, -TILESIZE));
                    if (other != null)
                    {
                        CollideWithDynamicsInTile(dynNode, other.TileBelow, new Vector2(-TILESIZE, -TILESIZE));
                    }
                }
            }
            else if (IsAbove(dynCircle))
            {
                CollideWithDynamicsInTile(dynNode, tile.TileAbove, new Vector2(0, TILESIZE));
            }
            else if (IsBelow(dynCircle))
            {
                CollideWithDynamicsInTile(dynNode, tile.TileBelow, new Vector2(0, -TILESIZE));
            }

            // tag that we've done resolving, so incremental collisions can be handled:
            dynNode.CommitCollision();
        }

        /// <summary>
        /// The caller supplies the offset that maps dynNode's circle into tile's frame, for example
        /// (TILESIZE, 0) for the left neighbour.
        /// </summary>
        public void CollideWithDynamicsInTile(DynamicCircleNode dynNode, LevelTile tile, Vector2 circleOffset)
        {
            if (tile == null)
            {
                return;
            }
            if (tile.SceneNode.IsEmpty)
            {
                return;
            }

            Vector2 contactMove;
            BoundingCircle dynCircle = dynNode.GetCollisionCircle();
            dynCircle.Center = dynCircle.Center + circleOffset;

            LevelTileNode tileScene = tile.SceneNode;
            for (int i = 0; i < tileScene.DynamicCount; i++)
            {
                DynamicCircleNode otherNode = tileScene[i];

                // NOTE: offsets are gone (removed) at this point, since the last computation

                if (otherNode.GetCollisionCircle().Intersects(dynCircle, out contactMove))
                {
                    // NOTE: we need to know if the object now is in contact with other nodes,
                    //       because it would be bad if we allowed two objects which are colliding to pass through eachother:
                    //          -> (pass-through has no effect when bodies are already colliding)
                    if (!dynNode.PassThrough && !otherNode.PassThrough)
                    {
                        dynCircle = dynNode.ResolveCircleCollision(contactMove * 0.5f);
                        // Re-applied because the resolved circle comes back in the node's own
                        // frame.
                        dynCircle.Center = dynCircle.Center + circleOffset;
                        otherNode.ResolveCircleCollision(contactMove * -0.5f);
                    }
                    // the event (and hence it's functionality, is private so you don't mess with invocation lists):
                    onCollision.Invoke(dynNode, otherNode);
                }

            }
                
        }

        /// <summary>
        /// The ray position plus the direction times the distance; when the distance is 0, this is
        /// the ray origin itself.
        /// </summary>
        public Vector2 GetClosestPolygonCollision(CollisionRay ray, LevelTile tile)
        {
            return ray.Position + ray.Direction * GetClosestPolygonCollisionDistance(ray, tile);
        }

        // checks where a ray collides with static polygon geometry in the rest of the world
        public float GetClosestPolygonCollisionDistance(CollisionRay ray, LevelTile tile)
        {
            return GetClosestPolygonCollisionDistance(ray, tile, true);
        }

        /// <summary>
        /// Returns the distance to the first static polygon along the ray, summed over the tiles
        /// crossed. Returns 0 for a null tile, and also when checkNeighbours is false and this tile
        /// has no hit.
        /// </summary>
        public float GetClosestPolygonCollisionDistance(CollisionRay ray, LevelTile tile, bool checkNeighbours)
        {
            if (tile == null)
            {
                return 0;
            }

            // A sentinel larger than any hit inside one tile: TILESIZE squared, or 40000 for 200.
            // Hits at or beyond it are ignored.
            float maxDist = TILESIZE * TILESIZE;
            float dist;
            for (int i = 0; i < tile.SceneNode.Statics.Length; i++)
            {
                PolygonNode poly = tile.SceneNode.Statics[i];

                if (poly != null && poly.Intersects(ray, out dist) && dist < maxDist)
                {
                    maxDist = dist;
                }
            }

            if (maxDist < TILESIZE * TILESIZE)
            {
                return maxDist;
            }

            ///
            /// CHECK OTHER TILES (if can't find polygon)
            ///
            
            if (!checkNeighbours)
            {
                return 0;
            }

            Vector2 objectContactPoint;
            // Unlike ShootRay, only the first side crossed is followed, in left, up, right, down
            // order. The distance to the exit is added to the neighbour's result: exiting at 80
            // into a tile with a wall 30 past the entry gives 110. If that neighbour is null it
            // adds 0, giving 80, the distance to the edge of the grid.
            if (IntersectsLeft(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;
                return dist + GetClosestPolygonCollisionDistance(new CollisionRay(
                        objectContactPoint + new Vector2(TILESIZE, 0),
                        ray.Direction),
                    tile.TileLeft);
            }
            else if (IntersectsUp(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;
                return dist + GetClosestPolygonCollisionDistance(new CollisionRay(
                        objectContactPoint + new Vector2(0, TILESIZE),
                        ray.Direction),
                    tile.TileAbove);
            }
            else if (IntersectsRight(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;
                return dist + GetClosestPolygonCollisionDistance(new CollisionRay(
                        objectContactPoint + new Vector2(-TILESIZE, 0),
                        ray.Direction),
                    tile.TileRight);
            }
            else if (IntersectsDown(ray, out dist))
            {
                objectContactPoint = ray.Position + ray.Direction * dist;
                return dist + GetClosestPolygonCollisionDistance(new CollisionRay(
                        objectContactPoint + new Vector2(0, -TILESIZE),
                        ray.Direction),
                    tile.TileBelow);
            }

            // No side was crossed, so nothing further is added.
            return 0;
        }
    }
}
