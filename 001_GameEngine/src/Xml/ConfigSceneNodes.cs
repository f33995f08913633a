/*
 * Declares a callback over a model node, mesh and part index, and a marker for start, end or
 * ordinary tiles.
 */
using System.Xml.Serialization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameEngine.LevelGeneration;
using GameEngine.Cameras;

namespace GameEngine.Xml
{
	public delegate void EffectConfigHandler(ModelNode n, ModelMesh mesh, int partIndex);
	public enum SpecialTileNodeType { None, Start, End}
}
