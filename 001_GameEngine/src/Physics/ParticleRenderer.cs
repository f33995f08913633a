/*
 * Draws particle systems by copying live particle positions into one reused vertex array and
 * rendering them as line segments with the effect's Particles technique, optionally pushing a
 * pooled point light per particle into the frame's light list. Load must run first, since the
 * effect and vertex declaration are created only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GamePrototype.GameLogic;
using GamePrototype;

namespace GameEngine.Physics
{
    public class ParticleRenderer
    {
        /// <summary>
        /// Capacity of both the vertex array and the light pool; line drawing uses two vertices per
        /// particle, so it fits only half this many particles.
        /// </summary>
        public const int MAX_PARTICLES = 1000;

        /// <summary>
        /// Rebuilt on every draw call; only the first count entries returned by the setup method
        /// are drawn.
        /// </summary>
        private VertexPositionColor[] pointList;
        /// <summary>
        /// Lights are preallocated and reused in a ring, so drawing creates no new light objects;
        /// their radius stays at the constructor's value.
        /// </summary>
        private List<MuzzleFlashLight> light = new List<MuzzleFlashLight>();
        private Effect effect;
        private VertexDeclaration decl;
        private int lightCounter;

        public ParticleRenderer()
        {
            pointList = new VertexPositionColor[MAX_PARTICLES];
            for (int i = 0; i < MAX_PARTICLES; i++)
            {
                light.Add(new MuzzleFlashLight()
                {
                    Color = Color.Red,
                    LightIntensity = 0.5f,
                    LightRadius = 100
                });
            }
        }

        public void Load(ContentManager content, GraphicsDevice device)
        {
            effect = content.Load<Effect>(EngineFX.RenderGBuffer);
            decl = new VertexDeclaration(VertexPositionColor.VertexElements);
        }

        public void DrawAsPoints(DrawInfo di, ParticleSystem ps, Color color, float minSize, float maxSize, float intensity)
        {
            int count = SetupPoints(ps, color, di, intensity);

            if (count > 1)
            {
                di.GraphicsDevice.VertexDeclaration = decl;
                // The point size is picked once per call between minSize and maxSize, e.g. 2 and 6
                // with a random 0.5 give 4.
                di.GraphicsDevice.RenderState.PointSize = ((float)Util.Random.NextDouble() * (maxSize - minSize) + (minSize));
                effect.CurrentTechnique = effect.Techniques["Particles"];
                effect.Parameters["World"].SetValue(Matrix.Identity);
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();
                // Consecutive vertices are paired into segments, so 7 particles give 3 segments
                // and the seventh point is not drawn.
                di.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, pointList, 0, count / 2);
                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
        }

        public void DrawAsLines(DrawInfo di, ParticleSystem ps, Color color, float lenght, float intensity)
        {
            int count = SetupLines(ps, lenght, color, di, intensity);

            if (count > 0)
            {
                di.GraphicsDevice.VertexDeclaration = decl;
                effect.CurrentTechnique = effect.Techniques["Particles"];
                effect.Parameters["World"].SetValue(Matrix.Identity);
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();
                // Each particle contributes exactly two vertices, so count / 2 equals the number
                // of particles drawn.
                di.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, pointList, 0, count / 2);
                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
        }

        /// <summary>
        /// Overwrites the current pool light with this position, color and intensity, appends it to
        /// the frame's point lights, then advances the slot, wrapping to zero after the last.
        /// </summary>
        public void AddLight(Microsoft.Xna.Framework.Vector3 position , DrawInfo di,Color color, float intensity)
        {
            light[lightCounter].LightPosition = position;
            light[lightCounter].Color = color;
            light[lightCounter].LightIntensity = intensity;

            di.PointLights.Add(light[lightCounter]);

            lightCounter++;
            if (lightCounter >= ParticleRenderer.MAX_PARTICLES)
            {
                lightCounter = 0;
            }
        }

        private int SetupPoints(ParticleSystem system, Color color , DrawInfo di, float intensity)
        {
            // Clamps to the array's capacity, so particles past the first 1000 are skipped.
            int max = Math.Min(system.ActiveParticles.Count, ParticleRenderer.MAX_PARTICLES);
            int counter = 0;
            for (int i = 0; i < max; i++)
            {
                pointList[counter++] = new VertexPositionColor(system.ActiveParticles[i].Position, color);
                if (intensity > 0)
                {
                   AddLight(system.ActiveParticles[i].Position, di, color, intensity);
                }
            }

            return counter;
        }

        private int SetupLines(ParticleSystem system, float length, Color color , DrawInfo di, float intensity)
        {
            // Two vertices per particle: 600 active particles are cut to 500, which fills all 1000
            // slots.
            int max = Math.Min(system.ActiveParticles.Count, ParticleRenderer.MAX_PARTICLES / 2);
            int counter = 0;
            for (int i = 0; i < max; i++)
            {

                pointList[counter++] = new VertexPositionColor(system.ActiveParticles[i].Position, color);
                // The tail vertex lies length units behind the particle, against its normalized
                // direction.
                pointList[counter++] = new VertexPositionColor(system.ActiveParticles[i].Position - Microsoft.Xna.Framework.Vector3.Normalize(system.ActiveParticles[i].Direction) * length, color);
                if (intensity > 0)
                {
                    AddLight(system.ActiveParticles[i].Position, di,color, intensity);
                }
            }

            return counter;
        }
    }
}
