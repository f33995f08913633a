/*
 * Read-only description of a point light: position, color, radius and intensity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Xml
{
    public interface IPointLight
    {
        Vector3 LightPosition { get; }

        Color Color { get; }

        float LightRadius { get; }

        float LightIntensity { get; }
    }
}
