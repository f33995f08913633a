/*
 * Keeps a forest of scene node trees and a dictionary that maps each node's dotted path to the
 * node, raising events as paths enter or leave that dictionary. Adding roots registers each whole
 * subtree at once. Removal strips matching nodes out of the trees, and UpdateMap then rescans and
 * drops every key whose path no longer resolves. Traversal is offered both as callbacks and as
 * enumerable views; the depth-first enumerator flattens the forest into a snapshot when it is
 * created.
 */
using System;
using System.Collections.Generic;
using GameEngine.Xml;

namespace GameEngine
{
    public class ForestHandler
    {
        /// <summary>
        /// Keyed by SceneNode.Path. A path already present keeps its first node, so a later node
        /// with the same path is not recorded.
        /// </summary>
        Dictionary<string, SceneNode> map = new Dictionary<string, SceneNode>();
        NodeList roots = new NodeList(null);

        public Dictionary<string, SceneNode> Map { get { return map; } }
        public NodeList Roots { get { return roots; } }

        public void UpdateMap()
        {
            foreach (SceneNode root in roots)
            {
                UpdateMapNode(root);
            }

            SceneNode removedNode;
            // Keys are copied first because removing from the dictionary while enumerating it
            // would throw.
            List<string> keys = new List<string>(map.Keys);
            foreach (string key in keys)
            {
                // The lookup walks the live trees, so any key whose node was detached from the
                // forest fails here and is removed with a NodeRemoved event.
                if (!ContainsNode(key, out removedNode))
                {
                    map.Remove(key, out removedNode);
                    if (mapRemoveInvoker != null)
                    {
                        mapRemoveInvoker(this, key, removedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Pre-order walk that registers the node and every descendant not yet mapped, raising
        /// NodeAdded for each new path. Paths already mapped are left untouched, but their children
        /// are still visited.
        /// </summary>
        public void UpdateMapNode(SceneNode node)
        {
            string path = node.Path;
            if (!Map.ContainsKey(path))
            {
                Map.Add(path, node);
                if (mapChangedInvoker != null)
                {
                    mapChangedInvoker(this, path, node);
                }
            }

            foreach (SceneNode child in node.ChildNodes)
            {
                UpdateMapNode(child);
            }
        }

        ForestMapChange mapChangedInvoker;
        ForestMapChange mapRemoveInvoker;

        public event ForestMapChange NodeAdded
        {
            add { mapChangedInvoker += value; }
            remove { mapChangedInvoker -= value; }
        }

        public event ForestMapChange NodeRemoved
        {
            add { mapRemoveInvoker += value; }
            remove { mapRemoveInvoker -= value; }
        }


        public void AddRoot(SceneNode node)
        {
            roots.Add(node);
            UpdateMapNode(node);
        }
        public void AddRoots(IEnumerable<SceneNode> nodes)
        {
            // nodes is enumerated twice, once here and once in the loop below, so it must yield
            // the same nodes both times.
            roots.AddRange(nodes);
            foreach (SceneNode node in nodes)
            {
                UpdateMapNode(node);
            }
        }

        /// <summary>
        /// Resolves a dotted path such as "a.b.c" one segment per level, following the first node
        /// at that level whose Name matches. It fails as soon as a level has no match, and the out
        /// node is null on failure.
        /// </summary>
        public bool ContainsNode(string path, out SceneNode node)
        {
            node = null;
            string[] splitPath = path.Split('.');
            IEnumerable<SceneNode> kids = roots;
            for (int i = 0; i < splitPath.Length; i++)
            {
                bool found = false;
                foreach (SceneNode testNode in kids)
                {
                    if (testNode.Name == splitPath[i])
                    {
                        if (i == splitPath.Length - 1)
                        {
                            node = testNode;
                            return true;
                        }
                        else
                        {
                            kids = testNode.ChildNodes;
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                    return false;
            }
            return false;
        }

        private void RemoveNodeFromTree(SceneNode node, SceneNode treeRootNode)
        {
            // Walks children from last to first so that removing index i does not shift the
            // children still to be visited.
            for (int i = treeRootNode.ChildNodes.Count - 1; i >= 0; i--)
            {
                if (treeRootNode.ChildNodes[i].ChildNodes.Count > 0)
                {
                    RemoveNodeFromTree(node, treeRootNode.ChildNodes[i]);
                }

                string childPath = treeRootNode.ChildNodes[i].Path;
                // Matches the node itself or anything below it; the added "." keeps a sibling path
                // such as "a.bc" from matching "a.b".
                if (childPath == node.Path || childPath.StartsWith(node.Path + "."))
                {
                    treeRootNode.ChildNodes.Remove(treeRootNode.ChildNodes[i]);
                }
            }
        }

        private void RemoveNodeFromForest(SceneNode node)
        {
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                if (roots[i].ChildNodes.Count > 0)
                {
                    RemoveNodeFromTree(node, roots[i]);
                }

                // Roots are removed only on an exact path match; deeper matches are handled by
                // RemoveNodeFromTree above.
                if (roots[i].Path.Equals(node.Path))
                {
                    roots.Remove(roots[i]);
                }
            }
        }

        private void RemoveNode(SceneNode node)
        {
            RemoveNodeFromForest(node);
            // The rescan drops the removed node's path and all its descendant paths, raising
            // NodeRemoved for each.
            UpdateMap();
        }

        public void RemoveNode(string path)
        {
            // An unknown path is ignored.
            if (map.ContainsKey(path))
            {
                RemoveNode(map[path]);
            }
        }

        public void TraverseDepthFirst(ForestMapChange callback)
        {
            foreach (SceneNode root in roots)
            {
                TraverseDepthFirst(callback, root);
            }
        }

        /// <summary>
        /// Pre-order: the callback sees a node before any of its children, and roots are visited in
        /// list order.
        /// </summary>
        private void TraverseDepthFirst(ForestMapChange callback, SceneNode node)
        {
            callback(this, node.Path, node);
            foreach (SceneNode child in node.ChildNodes)
            {
                TraverseDepthFirst(callback, child);
            }
        }


        /// <summary>
        /// Walks the given roots rather than the forest's own, level by level: first all roots,
        /// then all their children, and so on.
        /// </summary>
        public void TraverseBreadthFirst(ForestMapChange callback, IList<SceneNode> roots)
        {
            Queue<SceneNode> queue = new Queue<SceneNode>();
            foreach (SceneNode root in roots)
            {
                queue.Enqueue(root);
            }

            while (queue.Count > 0)
            {
                SceneNode node = queue.Dequeue();
                callback(this, node.Path, node);
                foreach (SceneNode child in node.ChildNodes)
                {
                    queue.Enqueue(child);
                }
            }
        }

        public void TraverseBreadthFirst(ForestMapChange callback)
        {
            Queue<SceneNode> queue = new Queue<SceneNode>();
            foreach (SceneNode root in roots)
            {
                queue.Enqueue(root);
            }

            while (queue.Count > 0)
            {
                SceneNode node = queue.Dequeue();
                callback(this, node.Path, node);
                foreach (SceneNode child in node.ChildNodes)
                {
                    queue.Enqueue(child);
                }
            }
        }

        public NodeTraverser NodesBreadthFirst
        {
            get { return new NodeTraverser(roots, true); }
        }

        public NodeTraverser NodesDepthFirst
        {
            get { return new NodeTraverser(roots, false); }
        }
    }


    public class NodeTraverser : IEnumerable<SceneNode>
    {
        bool breadthFirst;
        NodeList forest;

        public NodeTraverser(NodeList forest, bool breadthFirst)
        {
            this.forest = forest;
            this.breadthFirst = breadthFirst;
        }

        public IEnumerator<SceneNode> GetEnumerator()
        {
            if (breadthFirst)
                return new TraverseBreadthEnumerator(forest);
            else
                return new TraverseDepthEnumerator(forest);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (breadthFirst)
                return new TraverseBreadthEnumerator(forest);
            else
                return new TraverseDepthEnumerator(forest);
        }
    }


    public class TraverseDepthEnumerator : IEnumerator<SceneNode>
    {
        /// <summary>
        /// Flattened pre-order copy of the forest built by Reset. Later changes to the trees are
        /// not seen until Reset runs again.
        /// </summary>
        List<SceneNode> nodes = new List<SceneNode>();
        /// <summary>
        /// Starts before the first node, so Current is valid only after MoveNext has returned true.
        /// </summary>
        int index = -1;
        NodeList forest;


        public TraverseDepthEnumerator(NodeList forest)
        {
            this.forest = forest;
            Reset();
        }

        public SceneNode Current
        {
            get { return nodes[index]; }
        }

        public void Dispose()
        {
            nodes.Clear();
        }

        object System.Collections.IEnumerator.Current
        {
            get { return nodes[index]; }
        }

        public bool MoveNext()
        {
            index++;
            return (index < nodes.Count);
        }

        public void Reset()
        {
            index = -1;
            nodes.Clear();
            AddNodes(forest);
        }

        /// <summary>
        /// Appends each node followed by its whole subtree, in the same order as
        /// TraverseDepthFirst. For roots A (children B, C) and D, the list is A, B, C, D.
        /// </summary>
        public void AddNodes(NodeList list)
        {
            foreach (SceneNode node in list)
            {
                nodes.Add(node);
                AddNodes(node.ChildNodes);
            }
        }
    }
}
