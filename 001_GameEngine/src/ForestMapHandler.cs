/*
 * Declares the callback signature raised when a forest map changes.
 */
using GameEngine.Xml;

namespace GameEngine
{
    public delegate void ForestMapChange(ForestHandler forest, string path, GameEngine.Xml.SceneNode node);
}
