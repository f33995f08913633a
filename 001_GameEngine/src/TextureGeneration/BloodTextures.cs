/*
 * Builds pools of procedurally generated blood textures in six size classes and hands out a random
 * one for a given size. GenerateTextures must run before GetRandomTexture. For each class it sets
 * the shared generator's LiquidAmount, then calls Generate and GetTexture once for each requested
 * texture. GetRandomTexture picks uniformly within the requested class's pool, and values it does
 * not match fall back to the one-deciliter pool.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.TextureGeneration
{
    public class BloodTextures
    {
        /// <summary>
        /// One generator serves every class, so LiquidAmount is set before each batch.
        /// </summary>
        private BloodGenerator bg;
        private Texture2D[] fourLiter;
        private Texture2D[] twoLiter;
        private Texture2D[] oneLiter;
        public Texture2D[] halfLiter;
        private Texture2D[] quarterLiter;
        private Texture2D[] oneDeciliter;

        public BloodTextures(GraphicsDevice gd)
        {
            this.bg = new BloodGenerator(gd);
        }

        /// <summary>
        /// Each argument is the number of textures to create for that class. A zero creates an
        /// empty array, and asking GetRandomTexture for that class then throws, because any index
        /// into an empty array is out of range.
        /// </summary>
        public void GenerateTextures(int fourLiter, int twoLiter, int oneLiter, int halfLiter, int quarterLiter,int oneDeciliter)
        {
            this.fourLiter = new Texture2D[fourLiter];
            // The liquid amounts for the six classes, in order, are 4000, 2000, 1000, 750, 250 and
            // 100.
            this.bg.LiquidAmount = 4000;
            for (int i = 0; i < fourLiter; i++)
            {
                this.bg.Generate();
                // Each Generate run is followed by GetTexture, which stores one texture in this
                // slot.
                this.fourLiter[i] = this.bg.GetTexture();
            }

            this.twoLiter = new Texture2D[twoLiter];
            this.bg.LiquidAmount = 2000;
            for (int i = 0; i < twoLiter; i++)
            {
                this.bg.Generate();
                this.twoLiter[i] = this.bg.GetTexture();
            }

            this.oneLiter = new Texture2D[oneLiter];
            this.bg.LiquidAmount = 1000;
            for (int i = 0; i < oneLiter; i++)
            {
                this.bg.Generate();
                this.oneLiter[i] = this.bg.GetTexture();
            }

            this.halfLiter = new Texture2D[halfLiter];
            this.bg.LiquidAmount = 750;
            for (int i = 0; i < halfLiter; i++)
            {
                this.bg.Generate();
                this.halfLiter[i] = this.bg.GetTexture();
            }

            this.quarterLiter = new Texture2D[quarterLiter];
            this.bg.LiquidAmount = 250;
            for (int i = 0; i < quarterLiter; i++)
            {
                this.bg.Generate();
                this.quarterLiter[i] = this.bg.GetTexture();
            }

            this.oneDeciliter = new Texture2D[oneDeciliter];
            this.bg.LiquidAmount = 100;
            for (int i = 0; i < oneDeciliter; i++)
            {
                this.bg.Generate();
                this.oneDeciliter[i] = this.bg.GetTexture();
            }
        }

        /// <summary>
        /// Before GenerateTextures has run, every pool is null and indexing it throws.
        /// </summary>
        public Texture2D GetRandomTexture(BloodAmount amount)
        {
            switch (amount)
            {
                case BloodAmount.FourLiter:
                    return this.fourLiter[Util.Random.Next(0, this.fourLiter.Length)];
                case BloodAmount.TwoLiter:
                    return this.twoLiter[Util.Random.Next(0, this.twoLiter.Length)];
                case BloodAmount.OneLiter:
                    return this.oneLiter[Util.Random.Next(0, this.oneLiter.Length)];
                case BloodAmount.HalfLiter:
                    return this.halfLiter[Util.Random.Next(0, this.halfLiter.Length)];
                case BloodAmount.QuarterLiter:
                    return this.quarterLiter[Util.Random.Next(0, this.quarterLiter.Length)];
                case BloodAmount.OneDeciliter:
                    return this.oneDeciliter[Util.Random.Next(0, this.oneDeciliter.Length)];
                // Any BloodAmount value not matched above falls back to the one-deciliter pool.
                default :
                    return this.oneDeciliter[Util.Random.Next(0, this.oneDeciliter.Length)];
            }
        }


    }
}
