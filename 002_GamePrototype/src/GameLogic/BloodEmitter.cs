/*
 * Sprays blood particles that fall under gravity and leave flat decals where they land.
 * DoFragments spawns a burst at an impact point. The base particle system then calls
 * OnParticleUpdate, which pulls each particle down; when a particle reaches height 0 it is killed
 * and sometimes leaves a decal in a 50-slot ring buffer. Load must run before decals are made or
 * drawn, since it builds the textures, quad and effect. DrawSplatter then renders every slot
 * marked in use.
 */
using System;
using GameEngine;
using Microsoft.Xna.Framework;
using GameEngine.Physics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameEngine.TextureGeneration;
using GameEngine.Helpers;

namespace GamePrototype.GameLogic
{
    public class BloodEmitter : ParticleSystem
    {
        public static readonly float SPEED = 0.1f;

        public static readonly int DURATION = 2000;

        private Vector3 newPosition;

        /// <summary>
        /// Next ring slot to write. Once all 50 slots are used, the oldest decal is overwritten.
        /// </summary>
        private int splatterPointer;

        /// <summary>
        /// Landings since the last decal. Only a landing that finds this at 0 leaves a decal, so
        /// one in every 50 landings does.
        /// </summary>
        private int splatterCounter;

        private BloodSplatter[] splatter;

        private QuadNormal decalQuad;

        private Effect decalEffect;

        private BloodTextures bloodTextures;
        private Texture2D clear;

        public BloodEmitter(int maxParticles)
            : base(maxParticles)
        {
            splatter = new BloodSplatter[50];
        }
 
        public void Load(ContentManager content, GraphicsDevice graphics)
        {
            decalQuad = QuadNormal.GenerateXZ(graphics, 100, 0, Vector2.Zero, Vector2.Zero, Vector4.One);
            decalEffect = content.Load<Effect>("enginefx\\DecalGBuffer");
            bloodTextures = new BloodTextures(graphics);
            bloodTextures.GenerateTextures(0, 4, 10, 10, 10, 10);
            clear = new Texture2D(graphics, 1, 1);
            clear.SetData<Color>(new Color[] { new Color(0, 0, 0, 0) });
        }

        public void DrawSplatter(DrawInfo drawInfo)
        {
            // Sets standard alpha blending so decal edges fade into the ground. Blending is
            // switched off again at the end so later drawing is not blended.
            drawInfo.GraphicsDevice.VertexDeclaration = decalQuad.decl;
            drawInfo.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            drawInfo.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            drawInfo.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            drawInfo.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            drawInfo.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            decalEffect.Parameters["View"].SetValue(drawInfo.Camera.View);
            decalEffect.Parameters["Projection"].SetValue(drawInfo.Camera.Projection);

            // Draws only slots in use. A decal stays until its slot is reused.
            for(int i = 0; i < splatter.Length; i++)
            {
                if (splatter[i].InUse)
                {
                    decalEffect.Parameters["Texture"].SetValue(splatter[i].Texture);
                    decalEffect.Parameters["World"].SetValue(splatter[i].World);
                    decalQuad.Draw(drawInfo.GraphicsDevice, decalEffect);
                }
            }

            drawInfo.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        protected override void OnParticleUpdate(ParticleSystemParticle p, GameTime time)
        {
            // Gravity: adds 50 units per second of downward direction before the base update moves
            // the particle.
            p.Direction += new Vector3(0, -50f, 0) * Util.ElapsedSeconds(time);
            base.OnParticleUpdate(p, time);

            if (p.Position.Y <= 0)
            {
                Kill(p);
                // When the counter is at 0, this landing becomes a decal, with one of three blood
                // amounts picked at random for its texture.
                if(splatterCounter == 0)
                {
                    splatter[splatterPointer].InUse = true;
                    switch (Util.Random.Next(3))
                    {
                        case 0:
                            splatter[splatterPointer].Texture = bloodTextures.GetRandomTexture(BloodAmount.TwoLiter);
                            break;
                        case 1:
                            splatter[splatterPointer].Texture = bloodTextures.GetRandomTexture(BloodAmount.OneLiter);
                            break;
                        case 2:
                            splatter[splatterPointer].Texture = bloodTextures.GetRandomTexture(BloodAmount.HalfLiter);
                            break;
                    }
                    // Scale follows the texture size, so a 200 by 100 texture gives 2 by 1. Each
                    // slot gets its own height, from 0.01 for slot 0 up to 0.50 for slot 49, so
                    // overlapping decals don't lie in one plane.
                    splatter[splatterPointer].World =
                        Matrix.CreateScale(splatter[splatterPointer].Texture.Width / 100f, 1, splatter[splatterPointer].Texture.Height / 100f) *
                        Matrix.CreateTranslation(new Vector3(p.Position.X, splatterPointer * 0.01f + 0.01f, p.Position.Z));
                    splatter[splatterPointer].SpawnTime = (float)time.TotalGameTime.TotalSeconds;

                    // Wraps the slot index, so 49 becomes 0.
                    splatterPointer = ++splatterPointer % splatter.Length;
                }
                ++splatterCounter;
                if (splatterCounter == 50)
                    splatterCounter = 0;
            }
        }

        public void DoFragments(Vector2 impact, Vector2 fromDirection, float height, int fragmentCount)
        {
            // The impact is a ground position whose X and Y map to world X and Z; height sets the
            // starting Y.
            newPosition = new Vector3(impact.X, height, impact.Y);
            for (int i = 0; i < fragmentCount; i++)
            {
                // Returns null when the pool is used up. Those fragments are skipped, so fewer
                // than fragmentCount may spawn.
                ParticleSystemParticle particle = GetFreeParticle();
                if (particle != null)
                {
                    particle.Position = newPosition;
                    particle.MaxLifeTime = DURATION;
                    particle.Speed = SPEED;
                    // Each component is random in [-7.5, 7.5). The hit direction is added on X and
                    // Z so the spray leans along it; Y gets no bias.
                    particle.Direction = new Vector3(((float)Util.Random.NextDouble() * 15) + fromDirection.X - 7.5f, ((float)Util.Random.NextDouble() * 15) - 7.5f,
                        ((float)Util.Random.NextDouble() * 15) + fromDirection.Y - 7.5f);
                }
            }
        }
    }
}
