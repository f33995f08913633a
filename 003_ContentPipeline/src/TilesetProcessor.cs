/*
 * Three content pipeline steps for tilesets. TileImporter loads one tile XML. TilesetImporter
 * loads a manifest and copies each referenced tile file into its element. TilesetProcessor splits
 * that document into a tilesets document holding only the TilesetNode elements, plus per-tileset
 * dictionaries of tile documents keyed by type. The processor depends on the importer's copying
 * step: it takes each tile's content from the first child element of its Tile or SpecialTile
 * element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GameEngine.Helpers;
using GameEngine.LevelGeneration;
using GameEngine.Xml;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace ContentPipeline
{
    /// <summary>
    /// Imports one tile XML document as it is (built alone it is read back by XmlLevelReader).
    /// </summary>
    [ContentImporter(".xml", DisplayName = "Tile XML Importer", DefaultProcessor = "PassThroughProcessor")]
    public class TileImporter : ContentImporter<XmlDocument>
    {
        public override XmlDocument Import(string filename, ContentImporterContext context)
        {
            return Load(filename);
        }

        public static XmlDocument Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(filename);
            return doc;
        }
    }

    /// <summary>
    /// Imports a tileset manifest: &lt;TilesetNode&gt; elements (attributes as the engine reads them) holding
    /// &lt;Tile Type="TileType" File="..."/&gt; and &lt;SpecialTile Type="SpecialTileNodeType" File="..."/&gt;.
    /// Each tile file, relative to the manifest, becomes a dependency and is copied into its element.
    /// </summary>
    [ContentImporter(".xml", DisplayName = "Tileset Importer", DefaultProcessor = nameof(TilesetProcessor))]
    public class TilesetImporter : ContentImporter<XmlDocument>
    {
        public override XmlDocument Import(string filename, ContentImporterContext context)
        {
            XmlDocument manifest = TileImporter.Load(filename);
            // Matches any element with a File attribute directly under a TilesetNode under the
            // root, whatever its tag name.
            foreach (XmlElement tile in manifest.SelectNodes("/*/TilesetNode/*[@File]"))
            {
                // A relative File path resolves against the manifest's own folder. Path.Combine
                // keeps an absolute File path as it is.
                string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), tile.GetAttribute("File"));
                // Registering the tile file as a dependency makes a change to it rebuild the
                // tileset.
                context.AddDependency(file);
                // The tile document's root element is deep-copied into the manifest and appended
                // as the last child of its Tile or SpecialTile element.
                tile.AppendChild(manifest.ImportNode(TileImporter.Load(file).DocumentElement, true));
            }
            return manifest;
        }
    }

    /// <summary>
    /// Turns an imported manifest into the TilesetWrapper that StatusScreen loads.
    /// </summary>
    [ContentProcessor(DisplayName = "Tileset Processor")]
    public class TilesetProcessor : ContentProcessor<XmlDocument, TilesetWrapper>
    {
        public override TilesetWrapper Process(XmlDocument input, ContentProcessorContext context)
        {
            TilesetWrapper wrapper = new TilesetWrapper();
            wrapper.Tilesets = new XmlDocument();
            XmlElement root = (XmlElement)wrapper.Tilesets.AppendChild(wrapper.Tilesets.CreateElement("Tilesets"));
            foreach (XmlElement tileset in input.DocumentElement.SelectNodes("TilesetNode"))
            {
                // This is a shallow import: the tilesets document gets only the TilesetNode
                // element and its attributes, without its Tile children.
                root.AppendChild(wrapper.Tilesets.ImportNode(tileset, false));
                string name = tileset.GetAttribute("Name");
                // Keyed by the Name attribute. A second TilesetNode with the same name replaces
                // the first one's entries.
                wrapper.Tiles[name] = Collect<TileType>(tileset.SelectNodes("Tile"));
                wrapper.SpecialTiles[name] = Collect<SpecialTileNodeType>(tileset.SelectNodes("SpecialTile"));
            }
            return wrapper;
        }

        private static Dictionary<T, List<XmlDocument>> Collect<T>(XmlNodeList tiles) where T : struct, Enum
        {
            Dictionary<T, List<XmlDocument>> result = new Dictionary<T, List<XmlDocument>>();
            foreach (XmlElement tile in tiles)
            {
                // Enum.Parse throws for Type text that does not parse as a member of the enum.
                T type = Enum.Parse<T>(tile.GetAttribute("Type"));
                if (!result.ContainsKey(type))
                    result[type] = new List<XmlDocument>();
                XmlDocument doc = new XmlDocument();
                // The first child element, which is the copied tile root, becomes the new
                // document's root. Several tiles of one type keep their manifest order in the
                // list.
                doc.AppendChild(doc.ImportNode(tile.SelectSingleNode("*"), true));
                result[type].Add(doc);
            }
            return result;
        }
    }
}
