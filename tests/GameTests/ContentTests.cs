using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine;
using GameEngine.LevelGeneration;
using GameEngine.Xml;
using GamePrototype.GUI.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace GameTests
{
    public class ContentTests
    {
        [Fact]
        public void BuiltTilesetHasATileForEveryGeneratedTile()
        {
            // The game's built Content/ folder is copied beside the test assembly; XML content needs no graphics device.
            // A relative root, as in the game, goes through TitleContainer, which turns the backslash in the asset name into '/'.
            ContentManager content = new ContentManager(new GameServiceContainer(), "Content");
            StatusScreen.LoadTileset(content);
            Assert.Equal(500, TilesetManager.CurrentTileset.TileSize);
            Assert.Equal(150, TilesetManager.CurrentTileset.Height);

            foreach (int size in new[] { 25, 40, 55 })
            {
                // As StatusScreen.Prepare: of 12 points of interest the first and the last two are kept (all End tiles);
                // the first becomes the start and the last the exit.
                LevelGenerator generator = new LevelGenerator(size, (int)(size * 0.1f));
                while (!generator.PositionPoints(12))
                    generator.ConstructLevel(size, (int)(size * 0.1f));
                for (int i = generator.PointsOfInterest.Count - 3; i >= 1; i--)
                {
                    generator.PointsOfInterest[i].IsPointOfInterest = false;
                    generator.PointsOfInterest.RemoveAt(i);
                }
                generator.PointsOfInterest[0].SpecialType = SpecialTileNodeType.Start;
                generator.PointsOfInterest[2].SpecialType = SpecialTileNodeType.End;

                // As LevelRenderer.Initialize: every generated tile gets its nodes from the tileset.
                int width, height, tiles = 0;
                foreach (LevelTile tile in generator.GetLevelTileArray(out width, out height, 1))
                {
                    if (tile == null)
                        continue;
                    List<SceneNode> nodes = tile.SpecialType == SpecialTileNodeType.None
                        ? TilesetManager.LoadRandomTile(tile.TileType)
                        : TilesetManager.LoadRandomSpecialTile(tile.SpecialType);
                    Assert.Single(nodes.OfType<TileInfoNode>());
                    Assert.Contains(nodes, n => n is PolygonWallNode);
                    int players = nodes.OfType<SpawnPointNode>().Count(n => n.SpawnPointType == SpawnPointNode.SpawnType.Player);
                    Assert.Equal(tile.SpecialType == SpecialTileNodeType.Start ? 4 : 0, players);
                    Assert.True(tile.SpecialType == SpecialTileNodeType.None || tile.TileType == TileType.End);
                    tiles++;
                }
                Assert.Equal(generator.GetLevelTileList().Count, tiles);
            }
        }
    }
}
