using System.Xml;

namespace GameEngine.Xml
{
    public class TilesetNode : SceneNode
    {
        public const int DefaultHeight = 150;
        public const int DefaultTileSize = 500;
        public const int DefaultExitSize = 250;

        /// <summary>
        /// The size of the tile, constituting both its height and width (which must be the same);
        /// </summary>
        public int TileSize { get; set;  }
        /// <summary>
        /// The height of the tile (walls/roof) in world-units.
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// The exit size (used as a threshhold as to when you want to go to the next level (start exit animation and get-in animation).
        /// </summary>
        public int ExitSize { get; set; }

        public TilesetNode(string name)
            : base(name)
        {
            TileSize = DefaultTileSize;
            ExitSize = DefaultExitSize;
            Height = TilesetNode.DefaultHeight;
        }
        public override void PopulateXml(System.Xml.XmlElement element, System.Xml.XmlDocument document)
        {

            if (Height != DefaultHeight)
            {
                element.SetAttribute("Height", Height.ToString());

            }
            if (TileSize != DefaultTileSize)
            {

                element.SetAttribute("TileSize", TileSize.ToString());
            }
            if (ExitSize != DefaultExitSize)
            {

                element.SetAttribute("ExitSize", ExitSize.ToString());
            }
            base.PopulateXml(element, document);
        }

        public override void SetFromXml(System.Xml.XmlElement element)
        {
            if (element.HasAttribute("Height"))
                Height = int.Parse(element.Attributes["Height"].Value);
            if (element.HasAttribute("TileSize"))
                TileSize = int.Parse(element.Attributes["TileSize"].Value);
            if (element.HasAttribute("ExitSize"))
                ExitSize = int.Parse(element.Attributes["ExitSize"].Value);

            base.SetFromXml(element);
        }

        public override string ToString()
        {
            return this.name;
        }

    }
}
