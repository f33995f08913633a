/*
 * Stores a start node, an end node and an integer length for a graph link; the constructor only
 * assigns them and checks nothing.
 */
namespace GameEngine.LevelGeneration.Graphs
{
    public class Edge
    {
        public Node StartNode { get; set; }
        public Node EndNode { get; set; }
        public int Length { get; set; }
        public Edge(Node startNode, Node endNode, int length)
        {
            StartNode = startNode;
            EndNode = endNode;
            Length = length;
        }
    }
}
