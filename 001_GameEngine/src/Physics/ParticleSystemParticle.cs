/*
 * A mutable particle record holding position, direction, speed, an active flag and life counters;
 * MaxLifeTime defaults to 1000.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Physics
{
    public class ParticleSystemParticle
    {
        public float LifeTime;
        public float Speed;
        public Boolean Active;

        public Vector3 Position = Vector3.Zero;
        public Vector3 Direction = Vector3.Zero;
        public int MaxLifeTime = 1000;

    }
}
