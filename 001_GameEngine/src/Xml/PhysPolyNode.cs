/*
 * A PolygonNode subtype adding nothing; its constructor just passes the name on.
 */
using System.Xml;
using Microsoft.Xna.Framework;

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
