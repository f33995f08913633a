/*
 * Collects the content paths of the engine's effect assets and an editor flag in one static class,
 * so loaders such as LevelTileNode call content.Load with these constants instead of literal
 * paths.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace GameEngine
{
    public static class EngineFX
    {
        public const string PolyWall = "enginefx\\PolyWall";
        public const string Primitives = "enginefx\\Primitives";
        public const string PointLight = "enginefx\\PointLight";
        public const string PointLightSphere = "enginefx\\sphere2";
        public const string RenderGBuffer = "enginefx\\RenderGBuffer";
        public const string DirectionalLight = "enginefx\\DirectionalLight";
        public const string ClearGBuffer = "enginefx\\ClearGBuffer";
        public const string CombineFinal = "enginefx\\CombineFinal";

        public static bool InEditor;

        /// <summary>
        /// The order of these values matters: DrawWall casts them to index effect.Techniques, so
        /// Attenuation selects technique 0 and Black selects technique 1.
        /// </summary>
        public enum PolyWallTechniques { Attenuation, Black };
    }
}
