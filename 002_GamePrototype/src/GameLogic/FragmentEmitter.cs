/*
 * Throws debris from impacts as pooled particles. DoFragments places up to fragmentCount free
 * particles at the impact point, the 2D X and Y mapped onto X and Z with height as Y. Each is
 * aimed around the reflection of the incoming direction. Every update pulls particles downward and
 * kills those at or below height zero.
 */
using System;

using Microsoft.Xna.Framework;

using GameEngine;
using GameEngine.Physics;

namespace GamePrototype.GameLogic
{
    public class FragmentEmitter : ParticleSystem
    {
        public static readonly float SPEED = 0.1f;
        public static readonly int DURATION = 580;
        private Vector2 newDirection;
        private Vector3 newPosition;

        #region Constructor

        public FragmentEmitter(int maxParticles)
            : base(maxParticles)
        {
        }

        #endregion Constructor

        #region Methods

        protected override void OnParticleUpdate(ParticleSystemParticle p, GameTime time)
        {
            // Adds 50 units per second of downward pull to the direction before the base class
            // moves the particle.
            p.Direction += new Vector3(0.0f, -50.0f, 0.0f) * Util.ElapsedSeconds(time);
            base.OnParticleUpdate(p, time);
            if (p.Position.Y <= 0)
                Kill(p);
        }

        public void DoFragments(Vector2 impact, Vector2 impactNormal, Vector2 fromDirection, float height, int fragmentCount)
        {
            // Reflects the incoming direction off the surface normal. Coming in along (1,0)
            // against a normal of (-1,0) gives (-1,0).
            newDirection = Vector2.Reflect(fromDirection, impactNormal);
            newPosition = new Vector3(impact.X, height, impact.Y);
            for (int i = 0; i < fragmentCount; i++)
            {
                ParticleSystemParticle p = GetFreeParticle();
                // GetFreeParticle can return null when no particle is free; those fragments are
                // skipped, so fewer than fragmentCount may appear.
                if (p != null)
                {
                    p.Position = newPosition;
                    p.MaxLifeTime = DURATION;
                    p.Speed = SPEED;
                    // Each component is jittered within [-5, 5). X and Z are centered on the
                    // reflected direction, and Y is centered on zero.
                    p.Direction = new Vector3(
                        (float)Util.Random.NextDouble() * 10.0f + newDirection.X - 5.0f,
                        (float)Util.Random.NextDouble() * 10.0f - 5.0f,
                        (float)Util.Random.NextDouble() * 10.0f + newDirection.Y - 5.0f);

                }
            }
        }

        #endregion Methods

    }
}
