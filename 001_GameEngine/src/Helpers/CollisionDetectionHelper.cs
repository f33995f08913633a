using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.Xml;
using GameEngine.LevelGeneration;
using System.Xml.Serialization;

namespace GameEngine.Helpers
{
    /// <summary>
    /// Called before the models are moved if a collision happens
    /// </summary>
    /// <param name="a">Node a that collides with b</param>
    /// <param name="b">Node b that collides with a</param>
    public delegate void OnCollision(ObjectNode a, ObjectNode b);
}
