/*
 * Simulates particles with Verlet integration. Each Update call adds gravity into the particles'
 * forces, moves every particle by its last motion plus force times the squared step, then
 * repeatedly clamps particles into a cube and pulls linked pairs toward their rest lengths.
 * Particles are stored by string id, and links refer to those ids, so every id a link names must
 * be added before Update runs. HitIt adds random pushes that take effect on the next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameEngine.Physics
{
    public class VerletSystem
    {
        /// <summary>
        /// Height below which AccumulateForces clears a particle's velocity and resets its force to
        /// plain gravity.
        /// </summary>
        private const float GRAVITY_THRESHOLD = 1f;
        //seems to get a little unstable above this
        private const int ITERATION_COUNT = 5;

        private Vector3 gravity;
        private float timeStep;

        /// <summary>
        /// The same bounds apply to X, Y and Z, so the play area is a cube.
        /// </summary>
        private float min = 0;
        private float max = 0;

        public Dictionary<String, VerletParticle> Verlets { get; private set; }
        public List<VerletConstraint> Constraints { get; set; }

        public VerletSystem(float gravityAmount, float min, float max)
        {
            Verlets = new Dictionary<string, VerletParticle>();
            Constraints = new List<VerletConstraint>();
            gravity = new Vector3(0, -gravityAmount, 0);


            this.min = min;
            this.max = max;

        }

        public void AddParticle(String id, Vector3 position)
        {
            // Dictionary.Add throws if the id is already present, so ids must be unique.
            Verlets.Add(id, new VerletParticle(id, position));
        }

        public void AddParticle(String id, float x, float y, float z)
        {
            Verlets.Add(id, new VerletParticle(id, new Vector3(x, y, z)));
        }

        public void AddConstraint(String a, String b, float restLength, bool visible)
        {
            Constraints.Add(new VerletConstraint(a, b, restLength, visible));
        }

        /// <summary>
        /// Forces are gathered before integration, and the relaxation passes run last so positions
        /// leave Update inside the bounds and near their link lengths. The step is kept in a field
        /// because Verlet reads it from there.
        /// </summary>
        public void Update(float timeStep)
        {
            this.timeStep = timeStep;
            AccumulateForces();
            Verlet();
            for (int i = 0; i < ITERATION_COUNT; i++)
                SatisfyConstraints();
        }


        public void Verlet()
        {
            Vector3 temp;
            foreach (VerletParticle particle in Verlets.Values)
            {
                temp = particle.Position;
                // Velocity is implicit: Position minus OldPosition is the last step's motion,
                // carried forward, and Force is scaled by the squared step. Force is cleared here,
                // so gravity and pushes act on one step each.
                particle.Position += particle.Position - particle.OldPosition + particle.Force * timeStep * timeStep;
                particle.OldPosition = temp;
                particle.Force = Vector3.Zero;
            }
        }

        public void ApplyForce(String id, Vector3 force)
        {
            Verlets[id].Force += force;
        }
    
        //this a lot like an euler integration
        private void AccumulateForces()
        {
            //for each particle
            //   if I am below the ground, then add gravity and reset old position
            //   else add gravity as a force

            foreach (VerletParticle particle in Verlets.Values)
            {

                // Below the threshold, OldPosition is set to Position so the next step carries no
                // velocity, and the force total is replaced by gravity alone, dropping any pushes
                // gathered so far. Above it, gravity is added to the running total.
                if (particle.Position.Y < GRAVITY_THRESHOLD)
                {
                    particle.Force = gravity;
                    particle.OldPosition = particle.Position;
                }
                else
                {
                    particle.Force += gravity;
                }

            }
        }

        private void SatisfyConstraints()
        {
            //force particles in to the area
            foreach (VerletParticle particle in Verlets.Values)
            {
                particle.Position.X = MathHelper.Clamp(particle.Position.X, min, max);
                particle.Position.Y = MathHelper.Clamp(particle.Position.Y, min, max);
                particle.Position.Z = MathHelper.Clamp(particle.Position.Z, min, max);
            }

            for (int i = 0; i < Constraints.Count; i++)
            {
                // Each link moves both ends halfway toward its rest length: A at the origin, B at
                // (4,0,0) and rest length 2 give diff = (4-2)/4 = 0.5, so A moves by (1,0,0) and B
                // by (-1,0,0), leaving them 2 apart. Later links can disturb earlier ones, which
                // the repeated passes reduce.
                Vector3 delta = Verlets[Constraints[i].B].Position - Verlets[Constraints[i].A].Position;
                float diff = (delta.Length() - Constraints[i].RestLength) / delta.Length();
                Verlets[Constraints[i].A].Position += delta * .5f * diff;
                Verlets[Constraints[i].B].Position -= delta * .5f * diff;
            }
        }

        public void HitIt(Vector3 fromDirection, int forceMin, int forceMax, int targetPoints)
        {
            fromDirection = Vector3.Normalize(fromDirection);
            VerletParticle[] verlets = Verlets.Values.ToArray();

            for (int i = 0; i < targetPoints; i++)
            {
                //pick a random verlet
                VerletParticle target = verlets[Util.Random.Next(verlets.Length)];
                //pick a random force
                int currentForce = Util.Random.Next(forceMin, forceMax+1);
                //apply it
                target.Force += (fromDirection * currentForce);
            }
        }

    }
}
