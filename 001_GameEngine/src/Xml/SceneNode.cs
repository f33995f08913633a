using System;
using System.Xml;
using System.ComponentModel;

namespace GameEngine.Xml
{
    /// <summary>
    /// A node to be printed as tree for an editor or similar
    /// </summary>
    public class SceneNode
    {
        protected string name;
        private SceneNode parent;
        private NodeList childNodes;
        private string include;
        private object tag;
        
        [Browsable(false)]
        public SceneNode Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        [Browsable(false)]
        public NodeList ChildNodes
        {
            get { return childNodes; }
        }

        public SceneNode(string name)
        {
            this.Name = name;
            childNodes = new NodeList(this);
        }

        /// <summary>
        /// The name of this node
        /// </summary>
        [Category("Node")]
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        [Category("Node")]
        public virtual string Path
        {
            get
            {
                if (parent == null)
                    return Name;
                else
                    return parent.Path + "." + Name;
            }
        }

        /// <summary>
        /// Called when exporting this node to XML.  Should fill in the XmlElement
        /// with all the information needed to reproduce this node.
        /// </summary>
        /// <param name="element">The Xml element to add information to.</param>
        /// <param name="document">The Xml document to use to create elements</param>
        public virtual void PopulateXml(XmlElement element, XmlDocument document)
        {
            if (include != null)
                element.SetAttribute("Include", include);
            element.SetAttribute("Name", name);
        }

        public virtual void SetFromXml(XmlElement element)
        {
            if (element.HasAttribute("Name"))
                Name = element.Attributes["Name"].Value;
            if (element.HasAttribute("Include") && !String.IsNullOrEmpty(element.Attributes["Include"].Value.Trim()))
                Include = element.Attributes["Include"].Value;
        }

        [Browsable(false)]
        public virtual string Include
        {
            get { return include; }
            set { include = value; }
        }

        [Browsable(false)]
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }
}
