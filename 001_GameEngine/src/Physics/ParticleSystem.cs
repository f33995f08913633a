/*
 * Keeps a fixed pool of particles split between a free list (Particles) and ActiveParticles.
 * GetFreeParticle moves one from the free list to the active list; Update advances every active
 * particle through the overridable OnParticleUpdate and gathers the dead ones in justFree. Dead
 * particles go back to the free list only after the loop, so the list being walked by index never
 * shrinks mid-loop. With maxParticles 3, two calls to GetFreeParticle leave one free and two
 * active.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameEngine.Physics
{
    public abstract class ParticleSystem
    {
        private float deltaTime;

        public List<ParticleSystemParticle> Particles;
        public List<ParticleSystemParticle> ActiveParticles;
        protected List<ParticleSystemParticle> justFree;

        public ParticleSystem(int maxParticles)
        {
            Particles = new List<ParticleSystemParticle>(maxParticles);
            ActiveParticles = new List<ParticleSystemParticle>(maxParticles);
            justFree = new List<ParticleSystemParticle>();

            for (int i = 0; i < maxParticles; i++)
            {
                Particles.Add(new ParticleSystemParticle());
            }
        }

        public ParticleSystemParticle GetFreeParticle()
        {
            // Returns null once all maxParticles are in use; the pool never grows.
            if (Particles.Count < 1)
                return null;

            ParticleSystemParticle free = Particles[0];
            Particles.RemoveAt(0); // Move to active list
            ActiveParticles.Add(free);
            free.Active = true;
            // MaxLifeTime is not reset here, so it keeps its value from the particle's previous
            // use unless the caller sets it.
            free.LifeTime = 0;
            free.Position = Vector3.Zero;
            free.Direction = Vector3.Zero;
            free.Speed = 0;
            return free;
        }

        protected void Kill(ParticleSystemParticle p)
        {
            p.Active = false;
            justFree.Add(p);
        }

        protected virtual void OnParticleUpdate(ParticleSystemParticle p, GameTime time)
        {
            // LifeTime and movement use the same deltaTime, so Speed and MaxLifeTime share the
            // unit returned by Util.ElapsedMillis.
            p.LifeTime += deltaTime;
            p.Position += p.Direction * p.Speed * deltaTime;

            // A particle is also killed when its Active flag has been cleared by other code since
            // the last update.
            if (p.LifeTime > p.MaxLifeTime || !p.Active)
            {
                Kill(p);
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            deltaTime = Util.ElapsedMillis(gameTime);
            for (int i = 0; i < ActiveParticles.Count; i++)
            {
                OnParticleUpdate(ActiveParticles[i], gameTime);
            }

            if (justFree.Count > 0)
            {
                for (int i = 0; i < justFree.Count; i++)
                {
                    Particles.Add(justFree[i]);
                    ActiveParticles.Remove(justFree[i]);
                }
                justFree.Clear();
            }


        }
    }
}
