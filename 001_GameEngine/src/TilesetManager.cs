/*
 * Holds the tile XML documents for every tileset, keyed first by tileset name and then by tile
 * type, together with the current tileset. LoadRandomTile and LoadRandomSpecialTile pick one
 * document uniformly with Util.Random.Next(count) from the current tileset's list and build scene
 * nodes from it through XmlTest.LoadTest. Tiles and SpecialTiles are not created by the static
 * constructor, so they must be assigned before either load method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameEngine.LevelGeneration;
using GameEngine.Xml;

namespace GameEngine
{   
    public static class TilesetManager
    {
        public static Dictionary<string, Dictionary<TileType, List<System.Xml.XmlDocument>>> Tiles { get; set; }
        public static Dictionary<string, Dictionary<SpecialTileNodeType, List<System.Xml.XmlDocument>>> SpecialTiles { get; set; }

        public static List<SceneNode> LoadRandomTile(TileType type)
        {
            // An empty list makes Next(0) return 0, and indexing the list then throws
            // ArgumentOutOfRangeException.
            return XmlTest.LoadTest(Tiles[CurrentTileset.Name][type][Util.Random.Next(Tiles[CurrentTileset.Name][type].Count)]);
        }

        public static List<SceneNode> LoadRandomSpecialTile(SpecialTileNodeType type)
        {
            return XmlTest.LoadTest(SpecialTiles[CurrentTileset.Name][type][Util.Random.Next(SpecialTiles[CurrentTileset.Name][type].Count)]);
        }

        public static List<TilesetNode> TileSets { get; private set; }

        private static TilesetNode currentTileset;

        public static TilesetNode CurrentTileset
        {
            get { return currentTileset; }
            set 
            { 
                // Assigning the same tileset again raises no event; otherwise TilesetChanged fires
                // with a null sender and null arguments.
                if (currentTileset == value) 
                    return;
                currentTileset = value;
                if (TilesetChanged != null)
                    TilesetChanged(null, null);
            }
        }
        static TilesetManager()
        {
            TileSets = new List<TilesetNode>();
        }

        public static event EventHandler TilesetChanged;
    }
}
