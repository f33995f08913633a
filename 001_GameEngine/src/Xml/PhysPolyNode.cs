using System.Xml;
using Microsoft.Xna.Framework;
using GameEngine.Xml.Geometry;

namespace GameEngine.Xml
{
    public class PhysPolyNode : PolygonNode
    {
        public PhysPolyNode(string name)
            : base(name)
        {
        }
    }
}
