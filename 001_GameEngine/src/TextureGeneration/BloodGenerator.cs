/*
 * Builds a red blood-splat texture procedurally. Generate scatters particles of liquid into a
 * square float grid whose side is LiquidAmount / 10. It then runs several spreading passes, each
 * moving part of every positive cell into its eight neighbours, with Slope setting how unevenly
 * the left and right columns are fed. GetTexture generates on first use, scales the grid into
 * alpha values, centers it in a power-of-two texture and builds mipmaps.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.TextureGeneration
{
    public class BloodGenerator : ITextureGenerator
    {
        int liquidAmount;
        public int LiquidAmount
        {
            get { return liquidAmount; }
            // Clamped to 20..8192, so the canvas side stays between 2 and 819 cells.
            set { liquidAmount = MathHelper.Clamp(value, 20, 8192); }
        }
        float slope;
        public float Slope
        {
            get { return slope; }
            // Clamped to 0..π/2; 0 weights left and right columns 1 and 2 in Iterate, π/2 weights
            // them 0 and 1.
            set { slope = MathHelper.Clamp(value, 0, MathHelper.PiOver2); }
        }

        Texture2D texture;
        int realTextureSize;
        public int TextureSize
        {
            get { return realTextureSize; }
        }
        GraphicsDevice gd;
        public GraphicsDevice GraphicsDevice { set { gd = value; } }


        float[,] bloodTiles;
        int canvasSize;
        
        public BloodGenerator(GraphicsDevice gd)
        {
            LiquidAmount = 1024;
            Slope = 0;

            this.gd = gd;
        }

        /// <summary>
        /// The index is xPos * dataWidth + yPos, so xPos picks the row; alpha is five times the
        /// amount, e.g. 0.1 gives 0.5.
        /// </summary>
        private void PaintDot(int xPos, int yPos, double amount, int dataWidth, Color[] data)
        {
            float alpha = (float)(amount * 5.0);
            Color c = new Color(1.0f, 0.0f, 0.0f, alpha);
            data[xPos * dataWidth + yPos] = c;
        }
        

        /// <summary>
        /// Updates the grid in place in a single sweep, so cells visited later already include
        /// liquid moved onto them earlier in the same pass.
        /// </summary>
        private void Iterate()
        {
            float rad = 0.6f;
            float gradient = 1 - slope / MathHelper.PiOver2;
            float gradient2 = 1 + gradient;

            for (int row = 0; row < canvasSize - 2; row++)
            {
                for (int col = 0; col < canvasSize - 2; col++)
                {
                    // Offsetting by one keeps the whole 3×3 neighbourhood inside the array; border
                    // cells receive liquid but never pass it on.
                    int trow = row + 1, tcol = col + 1;
                    if (bloodTiles[trow, tcol] > 0f)
                    {
                        float amt = bloodTiles[trow, tcol] / 10f;
                        float diag = amt * rad;
                        // Left column shares are scaled by gradient, right column by gradient2 = 1
                        // + gradient, and the middle column is unscaled.
                        bloodTiles[trow - 1, tcol - 1] += diag * gradient;
                        bloodTiles[trow, tcol - 1] += amt * gradient;
                        bloodTiles[trow + 1, tcol - 1] += diag * gradient;
                        bloodTiles[trow, tcol] -= 3f * (diag * gradient);

                        bloodTiles[trow - 1, tcol] += amt;
                        bloodTiles[trow + 1, tcol] += amt;
                        bloodTiles[trow, tcol] -= 2f * amt;

                        bloodTiles[trow - 1, tcol + 1] += diag * gradient2;
                        bloodTiles[trow, tcol + 1] += amt * gradient2;
                        bloodTiles[trow + 1, tcol + 1] += diag * gradient2;
                        bloodTiles[trow, tcol] -= 3f * (diag * gradient2);
                    }
                }
            }
        }

        public void Generate()
        {
            // E.g. LiquidAmount 1024 gives canvas 102, half 51, particles 34, totalSize 30 and
            // maxRadius 30.
            canvasSize = LiquidAmount / 10;
            int half = canvasSize / 2;
            //Number of particles, this is all particles, but they will split at some points
            //  untill all liquid has turned into droplets.
            int particles = Math.Max(1, liquidAmount / 30);
            //Amount of liquid per particle
            int totalSize = (int)((float)LiquidAmount / (float)particles);
            //Radius of circle
            int maxRadius = (int)(half * 0.6f);

            // Smallest power of two at least canvasSize, and never below 4 since it doubles before
            // the first test; 102 gives 128.
            realTextureSize = 2;
            do
            {
                realTextureSize *= 2;
            } while (realTextureSize < canvasSize);
            texture = new Texture2D(gd, realTextureSize, realTextureSize, true, SurfaceFormat.Color);
            bloodTiles = new float[canvasSize, canvasSize];
            for (int i = 0; i < particles; i++)
            {
                double theta = Util.Random.NextDouble() * MathHelper.TwoPi;
                // The radius grows linearly with i toward maxRadius at a random angle; maxRadius
                // is 0.6 × half, so offset indices stay within the grid.
                double radius = ((double)i / (double)particles) * maxRadius;
                int x = (int)Math.Ceiling(radius * Math.Cos(theta));
                int y = (int)Math.Ceiling(radius * Math.Sin(theta));
                bloodTiles[x + half, y + half] += totalSize;
            }

            // Passes equal particles / 4, e.g. 34 particles give 8 passes; fewer than 4 particles
            // give none.
            for (int i = 0; i < particles / 4; i++)
            {
                Iterate();
            }
        }

        public Texture2D GetTexture()
        {
            // Generation happens only when no texture exists yet, so later calls reuse the same
            // grid and texture.
            if (texture == null)
                Generate();
            // Looks for the peak value but stops as soon as one exceeds 5, the ceiling the values
            // are clamped to below.
            float max = 0f;
            for (int i = 0; i < canvasSize; i++)
            {
                for (int j = 0; j < canvasSize; j++)
                {
                    max = bloodTiles[i, j] > max ? bloodTiles[i, j] : max;
                    if (max > 5f)
                        break;
                }
                if (max > 5f)
                    break;
            }

            Color[] values = new Color[realTextureSize * realTextureSize];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Color.TransparentBlack;
            }
            // Offset that centers the canvas in the texture, e.g. (128 − 102) / 2 = 13.
            int extent = (realTextureSize - canvasSize) / 2;
            for (int row = 0; row < canvasSize; row++)
            {
                for (int col = 0; col < canvasSize; col++)
                {
                    double val = MathHelper.Clamp(bloodTiles[row, col], 0f, 5f);
                    // Dividing by max rescales values relative to the peak found above before
                    // PaintDot multiplies by five.
                    double transparency = val / max;
                    PaintDot(row + extent, col + extent, transparency, realTextureSize, values);
                }
            }

            texture.SetData<Color>(values);
            // Mipmaps are rebuilt after every upload so they match the new pixel data.
            texture.GenerateMipMaps(TextureFilter.Anisotropic);
            return texture;
        }
    }
}
