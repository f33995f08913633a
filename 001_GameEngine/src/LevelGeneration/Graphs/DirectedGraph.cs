/*
 * Holds a graph over level tiles, with nodes looked up by the LevelTile they stand for. The
 * constructor leaves Nodes and Edges null, so callers assign them before any lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameEngine.LevelGeneration.Graphs
{
    public class DirectedGraph
    {
        public Dictionary<LevelTile, Node> Nodes { get; set; }
        public List<Edge> Edges { get; set; }

        public DirectedGraph()
        {
           
        }

        public int CalculateDistance(LevelTile from, LevelTile to)
        {
            // Indexing Nodes throws KeyNotFoundException when either tile has no node.
            return CalculateDistance(Nodes[from], Nodes[to]);
        }

        public int CalculateDistance(Node from, Node to)
        {
            return 0;
        }
    }
}
