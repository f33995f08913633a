/*
 * Holds a named particle's current and previous positions and a force. Both positions start equal,
 * so the particle begins with no motion when velocity is taken from their difference.
 */
using Microsoft.Xna.Framework;

namespace GameEngine.Physics
{
    public class VerletParticle
    {
        public Vector3 Position;
        public Vector3 OldPosition{get;set;}
        public Vector3 Force{get;set;}
        public string ID { get; set; }

        public VerletParticle(string id, Vector3 position)
        {
            ID = id;
            Position = position;
            OldPosition = position;
        }
    }
}
