using System.Xml;
using Microsoft.Xna.Framework;

namespace GameEngine.Xml
{
    /// <summary>
    /// Information about a tile, read from the tile's XML: where the camera looks at the players from.
    /// </summary>
    public class TileInfoNode : SceneNode
    {
        private static readonly Vector3 defaultCameraOffset = new Vector3(0, 260, 100);

        /// <summary>
        /// The offset of the camera from the player in this tile, or zero for the default.
        /// </summary>
        public Vector3 CameraOffset { get; set; }

        public Vector3 DefaultCameraOffset { get { return defaultCameraOffset; } }

        public TileInfoNode(string name)
            : base(name)
        {
        }

        public override void PopulateXml(XmlElement element, XmlDocument document)
        {
            if (CameraOffset != Vector3.Zero)
                XmlHelper.SetAttribute(element, "CameraOffset", CameraOffset);
            base.PopulateXml(element, document);
        }

        public override void SetFromXml(XmlElement element)
        {
            if (element.HasAttribute("CameraOffset"))
                CameraOffset = XmlHelper.ParseVector3(element.Attributes["CameraOffset"]);
            base.SetFromXml(element);
        }
    }
}
