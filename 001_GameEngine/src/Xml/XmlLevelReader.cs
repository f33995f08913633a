/*
 * Supplies a content reader that rebuilds an XmlDocument from one stored string, plus NodeList, a
 * list of SceneNode children bound to an owner. Add and Insert set each node's Parent to the owner
 * and silently skip null. The indexer setter, Remove and Clear leave Parent untouched. Nodes can
 * be found by Name, and breadth- or depth-first traversers are created on demand.
 */
using System;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using System.Collections.Generic;

namespace GameEngine.Xml
{
    public class XmlLevelReader:
        ContentTypeReader<XmlDocument>
    {
        protected override XmlDocument Read(
            ContentReader input, XmlDocument existingInstance)
        {
            // When an existing instance is passed in, it is returned unchanged and nothing is read
            // from the input.
            if (existingInstance != null)
            {
                return existingInstance;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(input.ReadString());

            existingInstance = doc;

            return doc;
        }
    }

    public class NodeList
        : IList<SceneNode>
    {
        public SceneNode Owner
        {
            get;
            private set;
        }

        public NodeList(SceneNode owner)
        {
            Owner = owner;
        }

        List<SceneNode> nodes = new List<SceneNode>();

        public int IndexOf(SceneNode item)
        {
            return nodes.IndexOf(item);
        }

        public void Insert(int index, SceneNode item)
        {
            if (item == null)
                return;
            item.Parent = Owner;
            nodes.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            nodes.RemoveAt(index);
        }

        public SceneNode this[int index]
        {
            get
            {
                return nodes[index];
            }
            set
            {
                // Replacing by index does not set Parent, unlike Add and Insert.
                nodes[index] = value;
            }
        }


        public void Add(SceneNode item)
        {
            if (item == null)
                return;
            item.Parent = Owner;
            nodes.Add(item);
        }

        /// <summary>
        /// Goes through Add, so each item gets the owner as Parent and null items are skipped.
        /// </summary>
        public void AddRange(IEnumerable<SceneNode> items)
        {
            foreach (SceneNode item in items)
            {
                Add(item);
            }
        }

        public void Clear()
        {
            nodes.Clear();
        }

        public bool Contains(SceneNode item)
        {
            return nodes.Contains(item);
        }

        public void CopyTo(SceneNode[] array, int arrayIndex)
        {
            nodes.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(SceneNode item)
        {
            return nodes.Remove(item);
        }

        public NodeTraverser NodesBreadthFirst
        {
            get
            {
                return new NodeTraverser(this, true);
            }
        }

        public NodeTraverser NodesDepthFirst
        {
            get
            {
                return new NodeTraverser(this, false);
            }
        }


        public IEnumerator<SceneNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        /// <summary>
        /// Returns the first node whose Name matches with ordinal string equality and throws
        /// ArgumentException when none does; Contains(string) checks first without throwing.
        /// </summary>
        public SceneNode this[string index]
        {
            get
            {
                foreach (var item in nodes)
                {
                    if (item.Name == index)
                        return item;
                }
                throw new ArgumentException("Could not find item in collection");
            }
        }

        public bool Contains(string key)
        {
            foreach (var item in nodes)
            {
                if (item.Name == key)
                    return true;
            }
            return false;
        }
    }
}
