using GameEngine.ProceduralForest;
using GameEngine.Xml;
using XmlMap;

namespace GameEngine
{
    public delegate void ForestMapChange(ForestHandler forest, string path, GameEngine.Xml.SceneNode node);
}
