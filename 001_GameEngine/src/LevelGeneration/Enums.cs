using System;

namespace GameEngine.LevelGeneration
{
    #region Neighbour Data

    /// <summary>
    /// Indicates what the border of a Tile is
    /// </summary>
    public enum EdgeState
    {
        None = default(int),
        Edge = 1,
        Blocked = 2,
    }

    #endregion

    #region Tile Data

    /// <summary>
    /// It is used to identify a tile
    /// It is also represented as flags. When using it as flags o checks must be done
    /// before passing it into a tile.
    /// </summary>
    [Flags]
    public enum TileType : uint
    {
        /// <summary>
        /// End tile
        /// </summary>
        End = 1,

        /// <summary>
        /// Hallway
        /// </summary>
        Hallway = 4 + End,

        /// <summary>
        /// Corner
        /// </summary>
        Corner = 8 + End,

        /// <summary>
        /// T-intersection
        /// </summary>
        Tintersection = 4 + Corner,

        /// <summary>
        /// Crossing
        /// </summary>
        Crossing = 2 + Tintersection,

        /// <summary>
        /// Single exits, as flags: -Z, +X and +Z (the -X exit is part of every tile)
        /// </summary>
        WeNorth = 2,
        WeSouth = 4,
        WeWest = 8,
    }

    /// <summary>
    /// Specifies how the tile is rotated
    /// </summary>
    public enum Rotation
    {
        /// <summary>
        /// Default rotation
        /// </summary>
        Up = 0,

        /// <summary>
        /// 90 degrees to the right
        /// </summary>
        Right = 90,

        /// <summary>
        /// 90 * 2 degrees to the right
        /// </summary>
        Down = 90 * 2,

        /// <summary>
        /// 90 * 3 degrees to the right
        /// </summary>
        Left = 90 * 3,
    }
    #endregion

}
