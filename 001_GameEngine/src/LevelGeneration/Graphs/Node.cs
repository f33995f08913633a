/*
 * Declares an empty class in the level-generation graph namespace with no members.
 */
using Microsoft.Xna.Framework;

namespace GameEngine.LevelGeneration.Graphs
{
    public class Node
    {

    }
}
