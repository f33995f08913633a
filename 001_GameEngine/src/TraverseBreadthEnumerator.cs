/*
 * Enumerates a forest of scene nodes breadth-first using a queue. Reset seeds the queue with a
 * null placeholder followed by the roots, so the first MoveNext removes the placeholder and
 * Current becomes the first root. For roots A and B where A has a child C, the queue goes
 * [null,A,B], then [A,B], then [B,C], then [C], and finally empty, at which point MoveNext returns
 * false. An empty forest returns false on the first MoveNext.
 */
using System.Collections.Generic;

using GameEngine.Xml;

namespace GameEngine
{
    public class TraverseBreadthEnumerator : IEnumerator<SceneNode>
    {
        private readonly NodeList forest;
        private readonly Queue<SceneNode> queue = new Queue<SceneNode>();

        public TraverseBreadthEnumerator(NodeList forest)
        {
            this.forest = forest;
            this.Reset();
        }

        public SceneNode Current
        {
            // Peek throws InvalidOperationException once MoveNext has returned false and the queue
            // is empty.
            get { return queue.Peek(); }
        }

        public void Dispose()
        {
        }

        object System.Collections.IEnumerator.Current
        {
            get { return queue.Peek(); }
        }

        public bool MoveNext()
        {
            // The node dequeued here is the one Current returned before this call, so its children
            // join the back of the queue.
            SceneNode node = queue.Dequeue();

            if (node != null)
            {
                foreach (SceneNode child in node.ChildNodes)
                {
                    queue.Enqueue(child);
                }
            }

            return queue.Count > 0;
        }

        public void Reset()
        {
            queue.Clear();
            queue.Enqueue(null);

            foreach (SceneNode t in forest)
            {
                queue.Enqueue(t);
            }
        }
    }
}
