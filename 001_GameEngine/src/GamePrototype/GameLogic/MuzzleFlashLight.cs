/*
 * Holds a point light's position, radius, intensity and color as plain settable properties that
 * satisfy IPointLight, with no behavior of its own.
 */
using GameEngine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GamePrototype.GameLogic
{
    public class MuzzleFlashLight : IPointLight
    {
        public Vector3 LightPosition
        {
            get;
            set;
        }

        public float LightRadius
        {
            get;
            set;
        }

        public float LightIntensity
        {
            get;
            set;
        }

        public Color Color
        {
            get;
            set;
        }
    }
}
