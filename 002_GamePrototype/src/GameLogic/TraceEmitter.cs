/*
 * Spawns one particle per traced ray, mapping the 2D ray onto the XZ plane at a given height and
 * moving it at a fixed speed. If no free particle is available, the trace is dropped.
 */
using GameEngine.Physics;
using GameEngine.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine;

namespace GamePrototype.GameLogic
{
    public class TraceEmitter : ParticleSystem
    {
        public static readonly float SPEED = 5f;
        public static readonly int DURATION = 2000;

        public TraceEmitter(int maxParticles)
            : base(maxParticles)
        {
        }

        public void Trace(CollisionRay ray, float height, float t)
        {
            var particle = GetFreeParticle();
            if (particle != null)
            {
                particle.Direction = new Vector3(ray.Direction.X, 0, ray.Direction.Y);
                particle.Position = new Vector3(ray.Position.X, height, ray.Position.Y);
                // Lifetime is t divided by SPEED and truncated; t = 102 gives 20.
                particle.MaxLifeTime = (int)(t / SPEED);
                particle.Speed = SPEED;
            }
        }
    }
}
