/*
 * Holds one blood splatter's state: an in-use flag, a world transform, a texture and a spawn time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GamePrototype.GameLogic {
	public struct BloodSplatter {
		public bool InUse;
		public Matrix World;
		public Texture2D Texture;
		public float SpawnTime;
	}
}
