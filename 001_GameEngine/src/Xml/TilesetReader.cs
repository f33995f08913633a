/*
 * Content-pipeline reader that builds a tileset wrapper from three serialized parts: the tileset
 * document, then per-name dictionaries of regular and special tile documents keyed by tile type.
 * The reads must stay in the same order as the matching writer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using GameEngine.LevelGeneration;

namespace GameEngine.Xml
{
	public class TilesetReader : ContentTypeReader<GameEngine.Helpers.TilesetWrapper>
	{
		// This method is essentially a deserializing constructor. 
		protected override GameEngine.Helpers.TilesetWrapper Read(ContentReader input, GameEngine.Helpers.TilesetWrapper existingInstance)
		{
			// An existing instance is returned unchanged rather than refilled from the stream.
			if (existingInstance != null) return existingInstance;
			var ret = new GameEngine.Helpers.TilesetWrapper();

			ret.Tilesets = input.ReadObject<System.Xml.XmlDocument>();
			ret.Tiles = input.ReadObject<Dictionary<String, Dictionary<TileType, List<XmlDocument>>>>();
			ret.SpecialTiles = input.ReadObject<Dictionary<String, Dictionary<SpecialTileNodeType, List<XmlDocument>>>>();

			// Assigning the parameter has no effect outside the method; only the returned object
			// reaches the caller.
			existingInstance = ret;
			return ret;
		}
	}
}
