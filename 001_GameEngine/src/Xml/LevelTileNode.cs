/*
 * Represents one square tile of a generated level as a scene node that owns its static collision
 * polygons, its spawn points and the dynamic circle nodes currently on it. For an empty tile,
 * LoadContent builds a black box of quads. Otherwise it wraps the child nodes in a rotated
 * container, bakes polygon outlines and spawn positions into tile-local space, and loads the
 * children. It then places the tile at its grid position and freezes the world matrices of its
 * static subtrees. Draw renders either the box or the children, and the spawn helpers query
 * Statics, SpawnPoints and the dynamic list to place new objects.
 */
using System.Collections.Generic;
using System.Xml;
using GameEngine.Helpers;
using GameEngine.LevelGeneration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Xml
{
    public class LevelTileNode : ObjectNode, INodeRenderable, INodeUpdateable, INodeLoadable
    {
        /// <summary>
        /// Loaded in LoadContent for both kinds of tile, but only used by Draw for empty tiles.
        /// </summary>
        private Effect effect;
        /// <summary>
        /// One-pixel black texture, created only for empty tiles and released in UnloadContent.
        /// </summary>
        private Texture2D BLACK;

        public LevelTile Tile
        {
            get;
            set;
        }

        public bool IsVisible
        {
            get;
            set;
        }

        public float Size
        {
            get;
            set;
        }

        public float Height
        {
            get;
            set;
        }

        public bool IsEmpty
        {
            get;
            set;
        }

        public int SpawnCount
        {
            get;
            set;
        }

        /// <summary>
        /// Taken from a TileInfoNode found while PopulateLists walks the tile; it keeps its default
        /// value if the tile has none.
        /// </summary>
        public Vector3 CameraOffset
        {
            get;
            private set;
        }

        // making the dynamics private, so that using this.Dynamics would cause a compile-time exception
        private List<DynamicCircleNode> Dynamics = new List<DynamicCircleNode>();
        /// <summary>
        /// Add a DynamicCircleNode to the tile
        /// </summary>
        /// <param name="node"></param>
        public void AddDynamicNode(DynamicCircleNode node)
        {
            // Keeps the private Dynamics list and ChildNodes in step. List.Add does not check for
            // duplicates, so adding the same node twice stores it twice in both lists.
            Dynamics.Add(node);
            ChildNodes.Add(node);
        }

        /// <summary>
        /// Remove a DynamicCircleNode from the tile
        /// </summary>
        /// <param name="node"></param>
        public void RemoveDynamicNode(DynamicCircleNode node)
        {
            // List.Remove drops only the first match and does nothing when the node is absent.
            Dynamics.Remove(node);
            ChildNodes.Remove(node);
        }


        /// <summary>
        /// Add a spawn point to the tile. Spawn points are also dynamic nodes, but need to be added with this method.
        /// </summary>
        /// <param name="node"></param>
        public void AddSpawnPointNode(SpawnPointNode node)
        {
            // A spawn point ends up in three lists: Dynamics, ChildNodes and SpawnPoints.
            AddDynamicNode(node);
            SpawnPoints.Add(node);
        }

        /// <summary>
        /// Remots a spawnpoint from the tile
        /// </summary>
        /// <param name="node"></param>
        public void RemoveSpawnPointNode(SpawnPointNode node)
        {
            SpawnPoints.Remove(node);
            RemoveDynamicNode(node);
        }

        
        //quads used for rendering the tile if it is empty
        private List<Quad> quads = new List<Quad>();

        /// <summary>
        /// Starts as an empty array, so FindSpawnPositions sees no obstacles until a non-empty tile
        /// is loaded. LoadContent then replaces it with the polygons gathered by PopulateLists.
        /// </summary>
        public PolygonNode[] Statics = new PolygonNode[0];

        /// <summary>
        /// Get the specific DynamicCircleNode from the tile
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public DynamicCircleNode this[int i]
        {
            get
            {
                // Indexes the private Dynamics list; an index outside 0 to DynamicCount - 1 throws
                // ArgumentOutOfRangeException.
                return Dynamics[i];
            }
        }

        /// <summary>
        /// Check whether the DynamicCircleNode is in the tile.
        /// </summary>
        /// <param name="node"></param>
        /// <returns>True if the node is in the tile, false otherwise.</returns>
        public bool ContainsDynamic(DynamicCircleNode node)
        {
            return Dynamics.Contains(node);
        }

        /// <summary>
        /// Return the number of DynamicCircleNodes in the tile
        /// </summary>
        public int DynamicCount
        {
            get
            {
                return Dynamics.Count;
            }
        }

        public LevelTileNode(string name)
            : base(name)
        {

        }

        /// <summary>
        /// Load all resources and find all SpawnPointNodes. Also loads all contained nodes.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="graphicsDevice"></param>
        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            effect = content.Load<Effect>(EngineFX.RenderGBuffer);

            if (IsEmpty)
            {
                Vector3 normal = new Vector3(0, Height, 0);

                // p is half the tile size, so the box is centred on the tile origin; with Size 100
                // the walls run from -50 to 50 on both X and Z.
                float p = Size / 2;

                // The four walls follow the square's edges in turn, (-p,-p) to (-p,p) to (p,p) to
                // (p,-p) and back, and each rises by Height along Y.
                quads.Add(Quad.GenerateWall(graphicsDevice, new Vector3(-p, 0, -p), new Vector3(-p, 0, p), new Vector3(0, Height, 0)));
                quads.Add(Quad.GenerateWall(graphicsDevice, new Vector3(-p, 0, p), new Vector3(p, 0, p), new Vector3(0, Height, 0)));
                quads.Add(Quad.GenerateWall(graphicsDevice, new Vector3(p, 0, p), new Vector3(p, 0, -p), new Vector3(0, Height, 0)));
                quads.Add(Quad.GenerateWall(graphicsDevice, new Vector3(p, 0, -p), new Vector3(-p, 0, -p), new Vector3(0, Height, 0)));
                quads.Add(Quad.GenerateXZ(graphicsDevice, Size, Height, Vector2.Zero, Vector2.Zero, Vector4.One));

                BLACK = new Texture2D(graphicsDevice, 1, 1);
                BLACK.SetData(new Color[] { Color.Black });

            }
            else
            {
                //if the tile is not empty and not specified empty, rotate the models underneath to the right rotation
                switch (Tile.Rotation)
                {
                    // Right, Down and Left turn the model container by -90, -180 and -270 degrees
                    // about the up axis; any other value leaves its rotation unchanged.
                    case GameEngine.LevelGeneration.Rotation.Right:
                        modelContainer.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, -MathHelper.PiOver2);
                        break;
                    case GameEngine.LevelGeneration.Rotation.Down:
                        modelContainer.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, -MathHelper.Pi);
                        break;
                    case GameEngine.LevelGeneration.Rotation.Left:
                        modelContainer.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, -MathHelper.Pi - MathHelper.PiOver2);
                        break;
                }
                // All current children move under modelContainer so the rotation above applies to
                // them. AddRange must come before Clear, and afterwards the container is the
                // tile's only child.
                modelContainer.ChildNodes.AddRange(ChildNodes);
                ChildNodes.Clear();
                ChildNodes.Add(modelContainer);

                // World matrices are computed here so that PopulateLists can read each node's
                // World when baking points. This happens before Position is assigned from the tile
                // coordinates below.
                Update(new GameTime(), new DrawInfo());
                Util.UpdateRecursive(ChildNodes, new GameTime(), new DrawInfo());

                List<PolygonNode> tempStatics = new List<PolygonNode>();

                // Cleared so that repeated loads do not collect the same spawn points twice.
                SpawnPoints.Clear();

                PopulateLists(ChildNodes, tempStatics, SpawnPoints);

                Statics = tempStatics.ToArray();

                // Children are loaded only after PopulateLists has moved polygons and spawn points
                // to their final parents.
                Util.LoadRecursive(ChildNodes, content, graphicsDevice);
            }


            // Vector3.Right is +X and Vector3.Backward is +Z, so tile (X, Y) sits at (Size*X, 0,
            // Size*Y); with Size 100, tile (2, 3) lands at (200, 0, 300).
            Position = Vector3.Right * (Size * Tile.X) + Vector3.Backward * (Size * Tile.Y);
            // Matrices are recomputed with the new position before freezing, so the frozen world
            // matrices include it.
            Update(new GameTime(), new DrawInfo());
            Util.UpdateRecursive(ChildNodes, new GameTime(), new DrawInfo());

            FreezeRecursively(this);
        }

        public void FreezeRecursively(ObjectNode n)
        {
            // Returning here also skips the node's children, so nothing beneath a dynamic node or
            // an animated model is frozen. Children that are not ObjectNodes become null through
            // the cast and are skipped in the same way.
            if (n == null || n is DynamicCircleNode)
                return;

            if (n is ModelNode && ((ModelNode)n).HasAnimation)
                return;

            n.FreezeWorld = true;
            for (int i = n.ChildNodes.Count - 1; i >= 0; --i)
            {
                FreezeRecursively(n.ChildNodes[i] as ObjectNode);
            }
        }

        //populate the static nodes and the spawn point nodes
        private void PopulateLists(NodeList list, List<PolygonNode> staticNodes, List<SpawnPointNode> spawnPointNodes)
        {
            // Walks backwards because polygons and spawn points can be removed from the list being
            // walked. Polygons moved onto this tile's ChildNodes are appended past the current
            // index, so this loop does not visit them again.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                SceneNode node = list[i];

                PolygonNode poly = node as PolygonNode;
                if (poly != null)
                {
                    for (int j = 0; j < poly.Points.Count; ++j)
                    {
                        // Each 2D point (x, y) is treated as (x, 0, y) on the ground plane,
                        // transformed by the polygon's World, and its X and Z are stored back. For
                        // example, point (1, 2) becomes the X and Z of World applied to (1, 0, 2).
                        Vector3 point = Vector3.Transform(new Vector3(poly.Points[j].X, 0, poly.Points[j].Y), poly.World);
                        poly.Points[j] = new Vector2(point.X, point.Z);
                    }
                    poly.Dirty();
                    poly.ResolveDirty();

                    // A polygon nested deeper is moved directly under the tile. Its transform is
                    // reset because its points already contain it; keeping the old position, scale
                    // and rotation would apply them twice.
                    if (poly.Parent != this)
                    {
                        poly.Parent.ChildNodes.Remove(poly);
                        ChildNodes.Add(poly);

                        poly.Position = Vector3.Zero;
                        poly.Scale = Vector3.One;
                        poly.Rotation = Quaternion.Identity;
                    }
                    staticNodes.Add(poly);
                }
                else
                {
                    SpawnPointNode spawnPoint = node as SpawnPointNode;
                    if (spawnPoint != null)
                    {
                        // The spawn point is detached from its parent and its position set to its
                        // world origin. It is then re-added through AddSpawnPointNode so it joins
                        // Dynamics, ChildNodes and SpawnPoints. Only the position is reset; its
                        // scale and rotation are kept.
                        spawnPoint.Parent.ChildNodes.Remove(spawnPoint);
                        spawnPoint.Position = Vector3.Transform(Vector3.Zero, spawnPoint.World);
                        AddSpawnPointNode(spawnPoint);
                    }

                    TileInfoNode infoNode = node as TileInfoNode;
                    if (infoNode != null)
                    {
                        // A zero CameraOffset on the info node means none was set, so the node's
                        // DefaultCameraOffset is used instead.
                        if (infoNode.CameraOffset != Vector3.Zero)
                        {
                            CameraOffset = infoNode.CameraOffset;
                        }
                        else
                        {
                            CameraOffset = infoNode.DefaultCameraOffset;
                        }
                    }
                }
                // Recursion visits the node's own children whether or not the node was moved
                // above.
                PopulateLists(node.ChildNodes, staticNodes, spawnPointNodes);
            }
        }

        private void Load(NodeList list, ContentManager content, GraphicsDevice device, List<PolygonNode> staticNodes)
        {
            for (int i = list.Count - 1; i >= 0; --i)
            {
                SceneNode node = list[i];

                PolygonNode poly = node as PolygonNode;
                if (poly != null)
                {
                    SceneNode parent = poly.Parent;
                    while (parent != null)
                    {
                        ObjectNode n = parent as ObjectNode;
                        if (n != null)
                        {
                        }
                    }
                    switch (Tile.Rotation)
                    {
                        case GameEngine.LevelGeneration.Rotation.Right:
                            RotatePoints(poly.Points, Matrix.CreateRotationZ(MathHelper.PiOver2));
                            break;
                        case GameEngine.LevelGeneration.Rotation.Down:
                            RotatePoints(poly.Points, Matrix.CreateRotationZ(MathHelper.Pi));
                            break;
                        case GameEngine.LevelGeneration.Rotation.Left:
                            RotatePoints(poly.Points, Matrix.CreateRotationZ(MathHelper.Pi + MathHelper.PiOver2));
                            break;
                    }
                    poly.Dirty();
                    poly.ResolveDirty();

                    if (poly.Parent != this)
                    {
                        poly.Parent.ChildNodes.Remove(poly);
                        ChildNodes.Add(poly);
                    }
                    staticNodes.Add(poly);
                }

                INodeLoadable nodeLoadable = node as INodeLoadable;
                if (nodeLoadable != null)
                {
                    nodeLoadable.LoadContent(content, device);
                }

                Load(node.ChildNodes, content, device, staticNodes);
            }
        }

        /// <summary>
        /// Adds the translation to every point, changing the list in place.
        /// </summary>
        public void TranslatePoints(List<Vector2> points, Vector2 translation)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                points[i] += translation;
            }
        }

        /// <summary>
        /// Replaces each point with its transform by rotation, changing the list in place.
        /// </summary>
        public void RotatePoints(List<Vector2> points, Matrix rotation)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                points[i] = Vector2.Transform(points[i], rotation);
            }
        }

        /// <summary>
        /// Unload all resources and dispose of textures, buffers and such.
        /// </summary>
        public void UnloadContent()
        {
            // Disposing and clearing the quads means a later LoadContent on an empty tile builds a
            // fresh set instead of appending to the old one.
            foreach (Quad q in quads)
            {
                q.Dispose();
            }
            quads.Clear();
            Util.NullDispose(ref BLACK);
        }

        /// <summary>
        /// Update the tile and empty tiles
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(GameTime dt, DrawInfo drawInfo)
        {
            base.Update(dt, drawInfo);
        }

        /// <summary>
        /// LoadContent makes this container the only child of a non-empty tile, and its rotation
        /// carries the tile's Rotation.
        /// </summary>
        ObjectNode modelContainer = new ObjectNode("models");

        /// <summary>
        /// Update matrices and add to the graphics list.
        /// </summary>
        /// <param name="dt"></param>
        public void Draw(GameTime dt, DrawInfo drawInfo)
        {
            if (IsEmpty)
            {
                // World is set once before the loop, so all five quads share the tile's transform
                // and the black texture.
                effect.Parameters["World"].SetValue(World);
                effect.Parameters["Texture"].SetValue(BLACK);
                for (int i = 0; i < quads.Count; ++i)
                    quads[i].Draw(drawInfo.GraphicsDevice, effect);
            }
            else
            {
                // Non-empty tiles draw through their children; after LoadContent these are the
                // model container plus the polygons and spawn points moved onto the tile.
                Util.DrawRecursive(ChildNodes, dt, drawInfo);
            }

        }

        private void DrawWall(Quad wall, DrawInfo drawInfo)
        {
            // The vector runs from the camera to the wall centre. A negative dot product means the
            // wall's normal points back toward the camera, which selects Black; otherwise
            // Attenuation is used, by the indices in EngineFX.PolyWallTechniques.
            if (Vector3.Dot(wall.Normal, Position + wall.Center - drawInfo.Camera.Position) < 0)
                effect.CurrentTechnique = effect.Techniques[(int)EngineFX.PolyWallTechniques.Black];
            else
                effect.CurrentTechnique = effect.Techniques[(int)EngineFX.PolyWallTechniques.Attenuation];

            wall.Draw(drawInfo.GraphicsDevice, effect);
        }

        /// <summary>
        /// Find all positions where a dynamic circle node with the given radius would fit
        /// </summary>
        /// <param name="radius">The radius of the dynamic circle node</param>
        /// <returns>A list of center points where the dynamic circle would fit.</returns>
        public List<Vector2> FindSpawnPositions(float radius)
        {
            List<Vector2> availablePoints = new List<Vector2>();
            Vector2 t;
            // Candidate centres lie on a grid with step radius, inset by radius from each tile
            // edge in tile-local coordinates. With TileSize 100 and radius 10, both axes run -40,
            // -30, ..., 40, giving 9 by 9 = 81 candidates. radius must be positive or the loops
            // never advance, and a radius above half the tile size gives an empty list.
            Vector2 min = new Vector2(-TilesetManager.CurrentTileset.TileSize / 2f + radius, -TilesetManager.CurrentTileset.TileSize / 2f + radius);
            Vector2 max = new Vector2(TilesetManager.CurrentTileset.TileSize / 2f - radius, TilesetManager.CurrentTileset.TileSize / 2f - radius);
            BoundingCircle testCircle = new BoundingCircle(min, radius);
            for (float x = min.X; x <= max.X; x += radius)
            {
                for (float y = min.Y; y <= max.Y; y += radius)
                {
                    testCircle.Center = new Vector2(x, y);
                    bool isAvailable = true;
                    // A candidate is kept only if it intersects none of the static polygons; the
                    // first hit rejects it.
                    for (int i = 0; i < Statics.Length; ++i)
                    {
                        if (Statics[i].Intersects(testCircle, Vector2.Zero, out t))
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                    if (isAvailable)
                        availablePoints.Add(testCircle.Center);
                }
            }
            return availablePoints;
        }

        /// <summary>
        /// Filled from the tile's descendants during LoadContent and by AddSpawnPointNode.
        /// </summary>
        public List<SpawnPointNode> SpawnPoints = new List<SpawnPointNode>();

        /// <summary>
        /// Find an empty spawn point of the given type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public SpawnPointNode GetAvailableSpawnPoint(SpawnPointNode.SpawnType type)
        {
            Vector2 t;
            for (int i = 0; i < SpawnPoints.Count; ++i)
            {
                if (SpawnPoints[i].SpawnPointType == type)
                {
                    bool isAvailable = true;
                    // Spawn points are themselves in Dynamics, so the point is skipped when tested
                    // against itself. Any other dynamic whose collision circle overlaps it makes
                    // it unavailable.
                    for (int j = 0; j < Dynamics.Count; ++j)
                    {
                        if (Dynamics[j] != SpawnPoints[i])
                        {
                            if (SpawnPoints[i].GetCollisionCircle().Intersects(Dynamics[j].GetCollisionCircle(), out t))
                            {
                                isAvailable = false;
                                break;
                            }
                        }
                    }
                    // Returns the first free point of the type in list order, or null when every
                    // such point is covered or none exists.
                    if (isAvailable)
                        return SpawnPoints[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Get a random spawn point of the specified type, regardless of availability
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public SpawnPointNode GetRandomSpawnPoint(SpawnPointNode.SpawnType type)
        {
            // Works in two passes: count the matches, then pick a random k from 0 to count - 1 and
            // return the k-th match. With matches at list positions 1, 4 and 6 and k = 2, it
            // returns SpawnPoints[6].
            int count = 0;
            for (int i = 0; i < SpawnPoints.Count; ++i)
            {
                if (SpawnPoints[i].SpawnPointType == type)
                    count++;
            }
            if (count == 0)
                return null;

            count = Util.Random.Next(count);
            for (int i = 0; i < SpawnPoints.Count; ++i)
            {
                if (SpawnPoints[i].SpawnPointType == type)
                {
                    if (count == 0)
                        return SpawnPoints[i];
                    count--;
                }
            }

            return null;
        }

        public SpawnPointNode GetGoodSpawnPoint(SpawnPointNode.SpawnType type)
        {
            // Prefers an unoccupied spawn point and falls back to a random one that may be
            // occupied; the result is null only when the tile has no spawn point of this type.
            SpawnPointNode point = GetAvailableSpawnPoint(type);
            if (point != null)
                return point;

            return GetRandomSpawnPoint(type);
        }
    }
}
