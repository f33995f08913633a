using System;
using System.Collections.Generic;

using GameEngine.Xml;

namespace GameEngine.LevelGeneration
{
    /// <summary>
    /// Generates a random level.
    /// </summary>
    public class LevelGenerator
    {
        #region Fields

        private Dictionary<LevelTileNode, TileType> availableSceneNodes;

        #endregion

        #region Properties

        /// <summary>
        /// A 2D array containing all the tiles.
        /// Tiles are accessed via tile[xPosition, yPosition].
        /// </summary>
        public LevelTile[,] LevelTiles { get; set; }

        /// <summary>
        /// A list of all the created tiles for easy iteration.
        /// </summary>
        public List<LevelTile> CreatedTiles { get; set; }

        /// <summary>
        /// List of tiles that have been marked as points of interest.
        /// Used for placement of important stuff.
        /// </summary>
        public List<LevelTile> PointsOfInterest { get; set; }

        #endregion

        #region Member Variables
        
        /// <summary>
        /// The average size the level will try to achieve.
        /// </summary>
        private int AverageTiles;

        /// <summary>
        /// Allowed variability from AverageTiles. (+/- AllowedDeviation from AverageTiles).
        /// </summary>
        private int AllowedDeviation;

        /// <summary>
        /// The maximum number of tiles the level can generate.
        /// </summary>
        private int MaxTiles;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor. Generates a level with default settings (AverageTiles = 75, AllowedDeviation = 25).
        /// </summary>
        public LevelGenerator(Dictionary<LevelTileNode, TileType> availableSceneNodes)
        {
            this.availableSceneNodes = availableSceneNodes;

            LevelTiles = new LevelTile[MaxTiles * 2, MaxTiles * 2];
            CreatedTiles = new List<LevelTile>();
            PointsOfInterest = new List<LevelTile>();

            AverageTiles = 75;
            AllowedDeviation = 25;
            MaxTiles = 100;

            ConstructLevel(75, 25);
        }

        /// <summary>
        /// Constructor. Generates a level with specified average size. 
        /// </summary>
        /// <param name="averageTiles">Average number of tiles the level will contain. Actual number will be within +/- AllowedDeviation.</param>
        /// <param name="allowedDeviation">How much deviation from the average the actual size of the level can have.</param>
        public LevelGenerator(int averageTiles, int allowedDeviation)
        {
            this.availableSceneNodes = new Dictionary<LevelTileNode, TileType>();

            AverageTiles = averageTiles;
            AllowedDeviation = allowedDeviation;
            MaxTiles = averageTiles + allowedDeviation;

            LevelTiles = new LevelTile[MaxTiles * 2, MaxTiles * 2];
            CreatedTiles = new List<LevelTile>();
            PointsOfInterest = new List<LevelTile>();

            ConstructLevel(averageTiles, allowedDeviation);
        }

        #endregion

        /// <summary>
        /// Gets the limits of the level.
        /// </summary>
        /// <param name="minX">Leftmost tile.</param>
        /// <param name="maxX">Rightmost tile.</param>
        /// <param name="minY">Topmost tile.</param>
        /// <param name="maxY">Bottommost tile.</param>
        private void GetLevelMinMax(out int minX, out int maxX, out int minY, out int maxY)
        {
            /* Since the tiles are saved in an array, we find the extents of the level to trim the unused parts. */
            minX = MaxTiles * 2;
            maxX = 0;
            minY = MaxTiles * 2;
            maxY = 0;

            LevelTile tile;
            for (int i = 0; i < MaxTiles * 2; i++)
            {
                for (int j = 0; j < MaxTiles * 2; j++)
                {
                    tile = LevelTiles[i, j];
                    if (tile != null)
                    {
                        minX = minX > i ? i : minX;
                        maxX = maxX < i ? i : maxX;

                        minY = minY > j ? j : minY;
                        maxY = maxY < j ? j : maxY;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the the tiles in a 2D array, useful for easy placement in the level.
        /// </summary>
        public LevelTile[,] GetLevelTileArray(out int width, out int height)
        {
            return GetLevelTileArray(out width, out height, 0);
        }

        /// <summary>
        /// Gets the the tiles in a 2D array, useful for easy placement in the level.
        /// </summary>
        public LevelTile[,] GetLevelTileArray(out int width, out int height, int padding)
        {
            int minX, maxX, minY, maxY;
            GetLevelMinMax(out minX, out maxX, out minY, out maxY);

            int levelWidth = maxX - minX + 1;
            int levelHeight = maxY - minY + 1;

            width = levelWidth + padding * 2;
            height = levelHeight + padding * 2;

            LevelTile[,] temp = new LevelTile[width, height];

            for (int x = 0; x < levelWidth; x++)
            {
                for (int y = 0; y < levelHeight; y++)
                {
                    LevelTile tile = LevelTiles[x + minX, y + minY];
                    if (tile != null)
                        temp[x + padding, y + padding] = tile;
                }
            }

            return temp;
        }

        /// <summary>
        /// Returns a list of all the tiles created. Useful for easier iteration.
        /// </summary>
        public List<LevelTile> GetLevelTileList()
        {
            List<LevelTile> temp = new List<LevelTile>();

            /** We use both for loops to preserve as much locality as possible. 
             * We choose one direction based on whichever direction will yield better locality. */

            LevelTile tile;
            int minX, maxX, minY, maxY;
            GetLevelMinMax(out minX, out maxX, out minY, out maxY);

            if ((maxX - minX) >= (maxY - minY))
            {
                for (int i = 0; i < MaxTiles * 2; i++)
                {
                    for (int j = 0; j < MaxTiles * 2; j++)
                    {
                        tile = LevelTiles[i, j];
                        if (tile != null)
                            temp.Add(tile);
                    }
                }
            }
            else
            {
                for (int j = 0; j < MaxTiles * 2; j++)
                {
                    for (int i = 0; i < MaxTiles * 2; i++)
                    {
                        tile = LevelTiles[i, j];
                        if (tile != null)
                            temp.Add(tile);
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Generates a random layout.
        /// </summary>
        /// <param name="averageTiles">How many tiles the level will contain on average.</param>
        /// <param name="allowedDeviation">How many tiles the level will deviate from the average number.</param>
        public void ConstructLevel(int averageTiles, int allowedDeviation)
        {
            AverageTiles = averageTiles;
            AllowedDeviation = allowedDeviation;
            MaxTiles = averageTiles + allowedDeviation;

            PointsOfInterest.Clear();

            /* Retry up to 100 times until the level is close enough to the requested size.
             * If every attempt fails, the last generated level is kept as is.
             * */
            int attempts = 0;
            do
            {
                LevelTiles = new LevelTile[MaxTiles * 2, MaxTiles * 2];
                CreatedTiles.Clear();
                CreateTile(MaxTiles, MaxTiles);
                /* Close-enough condition to get a successful attempt and break the loop. */
                if (CreatedTiles.Count >= (averageTiles - allowedDeviation)) break;

            } while (attempts++ < 100);
        }

        /// <summary>
        /// Generates a layout around an existing layout.
        /// </summary>
        /// <param name="averageTiles">How many tiles the level will contain on average.</param>
        /// <param name="allowedDeviation">How many tiles the level will deviate from the average number.</param>
        /// <param name="baseLevel">The level that will be recreated</param>
        public void ConstructLevel(int averageTiles, int allowedDeviation, List<LevelTile> baseLevel)
        {
            this.AverageTiles = averageTiles;
            this.AllowedDeviation = allowedDeviation;
            this.MaxTiles = averageTiles + allowedDeviation;

            this.PointsOfInterest.Clear();
            
            int attempts = 0;
            do
            {
                LevelTiles = new LevelTile[MaxTiles * 2, MaxTiles * 2];
                CreatedTiles.Clear();

                foreach (LevelTile tile in baseLevel)
                {
                    this.LevelTiles[tile.X + MaxTiles, tile.Y + MaxTiles] = tile;
                    this.CreatedTiles.Add(tile);

                    if (tile.IsPointOfInterest)
                        this.PointsOfInterest.Add(tile);
                }

                foreach (LevelTile tile in baseLevel)
                {
                    if (tile.TopEdge == EdgeState.Edge && tile.TileAbove == null)
                            this.CreateTile(tile.X + MaxTiles, tile.Y - 1 + MaxTiles);
                    if (tile.RightEdge == EdgeState.Edge && tile.TileRight == null)
                            this.CreateTile(tile.X + 1 + MaxTiles, tile.Y + MaxTiles);
                    if (tile.BottomEdge == EdgeState.Edge && tile.TileBelow == null)
                            this.CreateTile(tile.X + MaxTiles, tile.Y + 1 + MaxTiles);
                    if (tile.LeftEdge == EdgeState.Edge && tile.TileLeft == null)
                            this.CreateTile(tile.X - 1 + MaxTiles, tile.Y + MaxTiles);
                }
                /* Close-enough condition to get a successful attempt and break the loop. */
                if (this.CreatedTiles.Count >= (averageTiles - allowedDeviation)) break;

            } while (attempts++ < 100);
        }

        /// <summary>
        /// Recursive function that creates a tile, and all its attached tiles.
        /// This is a depth-first creation.
        /// Each branch will get randomly terminated before MaxTiles to keep sizes down.
        /// </summary>
        private void CreateTile(int xPos, int yPos)
        {
            LevelTile tile;

            /* If the tile being created already exists, we just return.
             * This prevents recursion problems. */
            if (LevelTiles[xPos, yPos] == null)
            {
                tile = new LevelTile(xPos - MaxTiles, yPos - MaxTiles);
                LevelTiles[xPos, yPos] = tile;
                CreatedTiles.Add(tile);
            }
            else
                return;

            /* We identify forced edges, based on neighbors. Even if a neighbor does
             * not exist, it's edge could still be an edge, and this tile would need
             * to create one or block it. That's our goal here. */

            FindForcedEdges(xPos, yPos, tile);

            tile.RandomizeTile(availableSceneNodes);

            List<Rotation> directions = new List<Rotation>();

            /* We get all the undecided edges for the tile and put them in the list to be
             * randomly shuffled. */
            if (tile.TopEdge == EdgeState.None)
                directions.Add(Rotation.Up);
            if (tile.RightEdge == EdgeState.None)
                directions.Add(Rotation.Right);
            if (tile.BottomEdge == EdgeState.None)
                directions.Add(Rotation.Down);
            if (tile.LeftEdge == EdgeState.None)
                directions.Add(Rotation.Left);

            if (directions.Count == 0) return;

            /* Randomize the candidate list using a shuffle algorithm. */
            for (int l = directions.Count; l > 1; )
            {
                int index = Util.Random.Next(l);
                Rotation temp = directions[--l];
                directions[l] = directions[index];
                directions[index] = temp;
            }

            /* To enforce the limit on the number of tiles. We know there are n tiles
             * to create, so we limit the number so we don't create more than we are
             * allowed to. 
             * 
             * This is where the actual tile creation happens. This tile can create up
             * to 4 other tiles, but this tile needs to do it's job and be done.
             * So the first loop is to decide where to put edges. The variable n has
             * basically enforced the limit.
             * 
             * The second loop causes all the new tiles to be created. All edges and
             * neighbors are fully resolved when the recursion is over.
             */
            int numberOfTiles = directions.Count;
            if (AverageTiles - CreatedTiles.Count < numberOfTiles)
                numberOfTiles = AverageTiles - CreatedTiles.Count;

            if (numberOfTiles < 0) numberOfTiles = 0;

            /* If the tile limit is reached, block off all remaining edges. */
            if (numberOfTiles != directions.Count)
            {
                tile.TopEdge = tile.TopEdge == EdgeState.None ? EdgeState.Blocked: tile.TopEdge;
                tile.RightEdge = tile.RightEdge == EdgeState.None ? EdgeState.Blocked : tile.RightEdge;
                tile.BottomEdge = tile.BottomEdge == EdgeState.None ? EdgeState.Blocked : tile.BottomEdge;
                tile.LeftEdge = tile.LeftEdge == EdgeState.None ? EdgeState.Blocked : tile.LeftEdge;
                return;
            }

            /* Chance, in percent, that an undecided edge is opened. */
            const int STRAIGHTNESS = 50;

            /* In the first loop, we decide where all edges are going to go. */
            for (int i = 0; i < numberOfTiles; i++)
            {
                /* Roll the dice, open an edge, or not. */
                switch (directions[i])
                {
                    case Rotation.Up:
                        if (Util.Random.Next(100) < STRAIGHTNESS && (CreatedTiles.Count < MaxTiles))
                        {
                            tile.TopEdge = EdgeState.Edge;
                            tile.TileAbove = LevelTiles[xPos, yPos - 1];
                        }
                        else
                            tile.TopEdge = EdgeState.Blocked;
                        break;
                    case Rotation.Right:
                        if (Util.Random.Next(100) < STRAIGHTNESS && (CreatedTiles.Count < MaxTiles))
                        {
                            tile.RightEdge = EdgeState.Edge;
                            tile.TileRight = LevelTiles[xPos + 1, yPos];
                        }
                        else
                            tile.RightEdge = EdgeState.Blocked;
                        break;
                    case Rotation.Down:
                        if (Util.Random.Next(100) < STRAIGHTNESS && (CreatedTiles.Count < MaxTiles))
                        {
                            tile.BottomEdge = EdgeState.Edge;
                            tile.TileBelow = LevelTiles[xPos, yPos + 1];
                        }
                        else
                            tile.BottomEdge = EdgeState.Blocked;
                        break;
                    default:
                        if (Util.Random.Next(100) < STRAIGHTNESS && (CreatedTiles.Count < MaxTiles))
                        {
                            tile.LeftEdge = EdgeState.Edge;
                            tile.TileLeft = LevelTiles[xPos - 1, yPos];
                        }
                        else
                            tile.LeftEdge = EdgeState.Blocked;
                        break;
                }
            }

            /* In the second loop we create the new tiles, if necessary. So we create a tile where EdgeState != Blocked. */
            for (int i = 0; i < numberOfTiles; i++)
            {
                switch (directions[i])
                {
                    case Rotation.Up:
                        if (tile.TopEdge == EdgeState.Edge)
                            this.CreateTile(xPos, yPos - 1);
                        break;
                    case Rotation.Right:
                        if (tile.RightEdge == EdgeState.Edge)
                            this.CreateTile(xPos + 1, yPos);
                        break;
                    case Rotation.Down:
                        if (tile.BottomEdge == EdgeState.Edge)
                            this.CreateTile(xPos, yPos + 1);
                        break;
                    default:
                        if (tile.LeftEdge == EdgeState.Edge)
                            this.CreateTile(xPos - 1, yPos);
                        break;
                }
            }

            /* Find forced edges one more time to make sure level is traversable. */  
            FindForcedEdges(xPos, yPos, tile);
        }

        /// <summary>
        /// Looks at the tiles neighbors and fills in any Unknown
        /// edges to either Blocked or Edge.
        /// </summary>
        private void FindForcedEdges(int x, int y, LevelTile theTile)
        {
            LevelTile temp = LevelTiles[x, y - 1];
            if (temp != null)
            {
                theTile.TileAbove = temp;
                if (temp.BottomEdge == EdgeState.Edge)
                    theTile.TopEdge = EdgeState.Edge;
                else if (temp.BottomEdge == EdgeState.Blocked)
                    theTile.TopEdge = EdgeState.Blocked;
            }

            temp = LevelTiles[x + 1, y];
            if (temp != null)
            {
                theTile.TileRight = temp;
                if (temp.LeftEdge == EdgeState.Edge)
                    theTile.RightEdge = EdgeState.Edge;
                else if (temp.LeftEdge == EdgeState.Blocked)
                    theTile.RightEdge = EdgeState.Blocked;
            }

            temp = LevelTiles[x, y + 1];
            if (temp != null)
            {
                theTile.TileBelow = temp;
                if (temp.TopEdge == EdgeState.Edge)
                    theTile.BottomEdge = EdgeState.Edge;
                else if (temp.TopEdge == EdgeState.Blocked)
                    theTile.BottomEdge = EdgeState.Blocked;
            }

            temp = LevelTiles[x - 1, y];
            if (temp != null)
            {
                theTile.TileLeft = temp;
                if (temp.RightEdge == EdgeState.Edge)
                    theTile.LeftEdge = EdgeState.Edge;
                else if (temp.RightEdge == EdgeState.Blocked)
                    theTile.LeftEdge = EdgeState.Blocked;
            }
        }

        /// <summary>
        /// Goes through the generated level and randomizes the scene nodes being used for the level.
        /// </summary>
        public void RandomizeSceneNodes()
        {
            RandomizeSceneNodes(availableSceneNodes);
        }

        /// <summary>
        /// Goes through the generated level and randomizes the scene nodes being used for the level,
        /// using the provided list of scene nodes.
        /// </summary>
        /// <param name="availableNodes">Scene nodes available, for randomization.</param>
        public void RandomizeSceneNodes(Dictionary<LevelTileNode, TileType> availableNodes)
        {
            /* This is a pretty simple function. Go through and assign new scene nodes,
             * update for a little realism and randomization in intermediate
             * paths and tiles. */
            availableSceneNodes = availableNodes;

            foreach (LevelTile tile in CreatedTiles)
                tile.RandomizeTile(availableSceneNodes);
        }

        /// <summary>
        /// Positions points in a fairly random manner.
        /// </summary>
        /// <param name="numberOfPoints">The number of points of interest to create.</param>
        /// <returns>Success/Failure.</returns>
        public bool PositionPoints(int numberOfPoints)
        {
            return FindScatteredPositions(numberOfPoints);
        }

        /// <summary>
        /// Function that positions tiles at roughly even distances on the level.
        /// Useful for level randomization and rogue gameplay.
        /// </summary>
        /// <param name="n">The number of tiles to position.</param>
        /// <returns>Success/Failure.</returns>
        private bool FindScatteredPositions(int n)
        {
            /* Honestly, trying to get a "fair" level layout is a little tricky because
             * it turns out there's just statistically more tiles on the ends where
             * paths are looping or spawn.
             *  
             * The best way I've found to resolve this is enforcing ends as tiles. */

            List<LevelTile> tiles = GetLevelTileList();
            PointsOfInterest.Clear();

            /* Since we're randomly repositioning, we need to reset them all. */
            for (int i = 0; i < tiles.Count; i++)
            {
                tiles[i].IsPointOfInterest = false;
            }

            int dividor = tiles.Count / n;
            for (int i = 0; i < n; i++)
            {
                int index;
                LevelTile foundTile;

                /* Enforce that the first and last points are ends/dead-ends. */
                if (i == 0 || i == (n - 1) || (i == (n - 2)))
                {
                    List<LevelTile> targetTiles = new List<LevelTile>();
                    
                    /* Create a list in the (start) region, of tiles that are ends. */
                    for (int j = (i * dividor); j < (dividor + i * dividor); j++)
                    {
                        if (tiles[j].TileType == TileType.End)
                        {
                            targetTiles.Add(tiles[j]);
                        }
                    }

                    /* However, this can fail because maybe there's no ends in the region.
                     * If that region has no ends, might as well just make this entire level invalid.
                     * There's a couple options to retry, but it's much easier to fail this. */
                    if (targetTiles.Count == 0)
                    {
                        return false;
                    }

                    /* Randomly select from valid ends. */
                    foundTile = targetTiles[Util.Random.Next(targetTiles.Count)];
                }
                else
                {
                    /* We pull out one tile within the "starting region" that has been evenly divided.
                     * There are basically n regions to the level, covering 100% of all tiles.
                     * 
                     * If we pick a tile that's too far out of bounds, just move backwards until we find
                     * a valid one. This happened when n was large. */
                    index = Util.Random.Next(dividor) + i * dividor;
                    for (; index >= tiles.Count;index--);
                    foundTile = tiles[index];
                }

                foundTile.IsPointOfInterest = true;
                PointsOfInterest.Add(foundTile);
            }
            return true;
        }


        [Obsolete("Quick-n-dirty effort at making points positions even. Very inefficient.")]
        private bool PositionPoints(int numberOfPoints, int requiredDistance)
        {
            LevelTile currentTile;
            List<LevelTile> result = new List<LevelTile>();
            int counter = 0;
            int failures = 0;

            /* Idea is to get a list of tiles until we don't get too close. */

            Graphs.DirectedGraph tileGraph = GetTileGraph();
            while (true)
            {
                currentTile = CreatedTiles[Util.Random.Next(CreatedTiles.Count)];
                if (!currentTile.IsPointOfInterest)
                {
                    currentTile.IsPointOfInterest = true;
                    result.Add(currentTile);
                }
                if (++counter >= numberOfPoints)
                {
                    if (failures++ > 100)
                        break;
                    bool too_close_found = false;

                    foreach (LevelTile tile in result)
                    {
                        foreach (LevelTile tempTile in result)
                        {
                            if (tileGraph.CalculateDistance(tile, tempTile) < requiredDistance)
                            {
                                too_close_found = true;
                            }
                        }
                    }

                    if (!too_close_found) break;
                }
            }
            
            PointsOfInterest = result;
            return true;
        }

        /// <summary>
        /// Turns the tilelist into a graph where nodes = tile and edge = edge to
        /// another tile.
        /// </summary>
        private Graphs.DirectedGraph GetTileGraph()
        {
            /* The graph is a directed graph, so there's an an edge from each each tile to any others
             * that are connected. */
            Graphs.DirectedGraph tileGraph = new Graphs.DirectedGraph();
            Dictionary<LevelTile, Graphs.Node> tileToNodeMap = new Dictionary<LevelTile, Graphs.Node>();

            foreach (LevelTile tile in CreatedTiles)
            {
                tileToNodeMap.Add(tile, new Graphs.Node());
                tileGraph.Nodes.Add(tile, tileToNodeMap[tile]);
            }

            foreach (LevelTile tile in CreatedTiles)
            {
                if (tile.TopEdge == EdgeState.Edge)
                    tileGraph.Edges.Add(new Graphs.Edge(tileToNodeMap[tile], tileToNodeMap[tile.TileAbove], 1));
                
                if (tile.RightEdge == EdgeState.Edge)
                    tileGraph.Edges.Add(new Graphs.Edge(tileToNodeMap[tile], tileToNodeMap[tile.TileRight], 1));

                if (tile.BottomEdge == EdgeState.Edge)
                    tileGraph.Edges.Add(new Graphs.Edge(tileToNodeMap[tile], tileToNodeMap[tile.TileBelow], 1));

                if (tile.LeftEdge == EdgeState.Edge)
                    tileGraph.Edges.Add(new Graphs.Edge(tileToNodeMap[tile], tileToNodeMap[tile.TileLeft], 1));
            }
            return tileGraph;
        }
    }
}
