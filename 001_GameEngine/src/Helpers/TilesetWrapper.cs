/*
 * Holds loaded tileset XML. Tiles and SpecialTiles map a tileset name to lists of tile documents,
 * grouped by tile type or by special tile type, and Tilesets holds a separate document. The
 * constructor creates empty dictionaries, and Tilesets stays null until it is set.
 */
using System.Collections.Generic;

using System.Xml;
using GameEngine.LevelGeneration;

namespace GameEngine.Helpers
{
    public class TilesetWrapper
    {
        /// <summary>
        /// <TilesetName, <TileType, Tiles>
        /// </summary>
        public Dictionary<string, Dictionary<TileType, List<XmlDocument>>> Tiles { get; set; }

        public Dictionary<string, Dictionary<Xml.SpecialTileNodeType, List<XmlDocument>>> SpecialTiles {get; set; }

        public XmlDocument Tilesets { get; set; }

        public TilesetWrapper()
        { 
            Tiles = new Dictionary<string,Dictionary<TileType,List<XmlDocument>>>();
            SpecialTiles = new Dictionary<string, Dictionary<Xml.SpecialTileNodeType, List<XmlDocument>>>();
        }
    }
}
