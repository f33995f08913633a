/*
 * Builds scene node trees from XML. Each element whose tag matches a type name known to
 * NodeReflector becomes a node named by its Name attribute. The node takes its settings through
 * SetFromXml, and its child elements load recursively as its children. An Include attribute first
 * applies the first element found inside another file's root. Documents come from a path, an
 * XmlDocument or a ContentManager asset, and two static events let callers act before a node's
 * children load and after the whole node is done. LoadScene instead fills a flat NodeList through
 * TryInstantiate without recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.Xml;
namespace GameEngine.Xml
{
    public class XmlTest
    {
        public class NodeLoadEventArgs : EventArgs
        {
            public SceneNode Node;
        }
        /// <summary>
        /// Raised with a null sender once a node and all its children are loaded; being static, it
        /// fires for every load in the program.
        /// </summary>
        public static event EventHandler<NodeLoadEventArgs> NodeLoaded;
        /// <summary>
        /// Raised after a node's own settings and any include are applied, but before its child
        /// elements are loaded.
        /// </summary>
        public static event EventHandler<NodeLoadEventArgs> BeforeNodeChildrenLoaded;
        public static void Test()
        {
        }
        /// <summary>
        /// Loads each top-level element with no parent; unrecognised tags return null and are
        /// dropped, and file is the base for relative Include paths.
        /// </summary>
        public static List<SceneNode> LoadTest(XmlDocument loadDoc, string file)
        {
            List<SceneNode> nodes = new List<SceneNode>();
            foreach (XmlNode node in loadDoc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    SceneNode n = LoadUsingReflection(null, node as XmlElement, file, null);
                    if (n != null)
                        nodes.Add(n);
                }
            }
            return nodes;
        }
		
		public static NodeList LoadScene(XmlDocument loadDoc)
        {
            // Only the root's direct children are read; their nested elements are not visited.
            NodeList nodes = new NodeList(null);
			
			LoadUsingReflection(nodes, loadDoc.DocumentElement.ChildNodes);
			
			return nodes;
        }
        
        public static List<SceneNode> LoadTest(XmlDocument loadDoc)
        {
            // Without a file, relative Include paths are combined with an empty directory and so
            // stay as written.
            return LoadTest(loadDoc, null);
        }
        public static List<SceneNode> LoadTest(string file)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external resources such as DTDs
            // while loading.
            doc.XmlResolver = null;
            doc.Load(file);
            return LoadTest(doc, file);
        }

        public static List<SceneNode> LoadTest(string asset, ContentManager content)
        {
            // The asset name stands in for the file path; includes in this mode load their raw
            // Include value as an asset name.
            XmlDocument doc = content.Load<XmlDocument>(asset);
            List<SceneNode> nodes = new List<SceneNode>();

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    SceneNode n = LoadUsingReflection(null, node as XmlElement, asset, content);
                    if (n != null)
                        nodes.Add(n);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Returns the first element child of the root element, or null if there is none;
        /// everything else in the included document is ignored.
        /// </summary>
        public static XmlElement IncludeFile(string asset, ContentManager content)
        {
            XmlDocument doc = content.Load<XmlDocument>(asset);
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node is XmlElement)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode is XmlElement)
                        {
                            return childNode as XmlElement;
                        }
                    }
                }
            }
            return null;
        }
        public static XmlElement IncludeFile(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node is XmlElement)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode is XmlElement)
                        {
                            return childNode as XmlElement;
                        }
                    }
                }
            }
            return null;
        }
		
		/// <summary>
		/// Skips non-elements, elements without a Name attribute and tags TryInstantiate cannot
		/// create; children of the added nodes are not loaded.
		/// </summary>
		public static void LoadUsingReflection(NodeList targetList, XmlNodeList xmlNodes)
		{
			foreach (XmlNode node in xmlNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                if (!element.HasAttribute("Name"))
                    continue;

                SceneNode nodeInstance;
                if (!NodeReflector.TryInstantiate(element.Name, element.Attributes["Name"].Value, out nodeInstance))
                    continue;
                nodeInstance.SetFromXml(element);
				targetList.Add(nodeInstance);
			}
		}
		
        public static SceneNode LoadUsingReflection(SceneNode parent, XmlElement element, string file, ContentManager content)
        {
            // Linear search by simple type name; the first match wins, and an unknown tag falls
            // through to return null.
            foreach (Type type in NodeReflector.GetNodeTypes())
            {
                if (type.Name == element.Name)
                {
                    SceneNode node = null;
                    // Reusing a same-named existing child means repeated or included elements
                    // update that node instead of adding a duplicate.
                    if(parent != null && parent.ChildNodes.Contains(element.Attributes["Name"].Value))
                    {
                        node = parent.ChildNodes[element.Attributes["Name"].Value];
                    }
                    if (node == null)
                    {
                        // If the created object is not a SceneNode, null is returned and this
                        // element's whole subtree is skipped.
                        node = NodeReflector.InstanciateNode(type, element.Attributes["Name"].Value) as SceneNode;
                        if (node == null)
                            return null;
                        if(parent != null)
                            parent.ChildNodes.Add(node);
                    }
                    
                    if (element.HasAttribute("Include") && !string.IsNullOrEmpty(element.Attributes["Include"].Value))
                    {
                        // Rooted paths are used as they are; relative ones join the current file's
                        // directory, with "" when there is none.
                        string fileName = System.IO.Path.IsPathRooted(element.Attributes["Include"].Value) ? element.Attributes["Include"].Value : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file) ?? "", element.Attributes["Include"].Value);
                        XmlElement includeElement;
                        if (content == null)
                            includeElement = IncludeFile(fileName);
                        else
                            includeElement = IncludeFile(element.Attributes["Include"].Value, content);
                        // The included settings go first, so the element's own SetFromXml below
                        // overrides them.
                        node.SetFromXml(includeElement);
                        foreach (XmlNode n in includeElement.ChildNodes)
                        {
                            if (n is XmlElement)
                                LoadUsingReflection(node, n as XmlElement, fileName, content);
                        }
                    }
                    node.SetFromXml(element);

                    if (BeforeNodeChildrenLoaded != null)
                    {
                        NodeLoadEventArgs nla = new NodeLoadEventArgs();
                        nla.Node = node;
                        BeforeNodeChildrenLoaded(null, nla);
                    }

                    // Recursive calls reuse children with matching names, so child elements can
                    // update nodes already created through an include.
                    foreach (XmlNode childNode in element.ChildNodes)
                    {
                        if (childNode is XmlElement)
                            LoadUsingReflection(node, childNode as XmlElement, file, content);
                    }

                    if (NodeLoaded != null)
                    {
                        NodeLoadEventArgs nla = new NodeLoadEventArgs();
                        nla.Node = node;
                        NodeLoaded(null, nla);
                    }
                    return node;
                }
            }
            // Reached when no node type's name equals the element tag.
            return null;
        }
    }
}
