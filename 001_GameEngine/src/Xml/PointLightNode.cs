/*
 * Defines a point light scene node that exposes its world position, radius, intensity and color as
 * a light. During Draw it renders nothing; when visible it adds itself to drawInfo.PointLights.
 * Saving to XML writes only values that differ from the constructor defaults, and loading leaves
 * those defaults in place when an attribute is missing.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Xml
{
    public class PointLightNode : ObjectNode, IPointLight, INodeRenderable, INodeUpdateable
    {
        #region static stuff

        /// <summary>
        /// These defaults are both the constructor values and the baseline PopulateXml compares
        /// against, so changing them changes which values get saved.
        /// </summary>
        public const float DefaultRadius = 100f;
        public const float DefaultIntensity = 1f;

        #endregion

        #region creation

        public PointLightNode(string name)
            : base(name)
        {
            // initialize things here
            LightIntensity = DefaultIntensity;
            LightRadius = DefaultRadius;
            Color = Color.White;
            IsVisible = true;
        }

        #endregion

        #region properties

        public Color Color { get; set; }

        #endregion

        #region IPointLight Members

        [Browsable(false)]
        public Vector3 LightPosition { get { return WorldPosition; } }

        public float LightRadius { get; set; }

        public float LightIntensity { get; set; }

        #endregion

        #region save and restore

        public override void PopulateXml(XmlElement element, XmlDocument document)
        {
            if (Color != Color.White)
                XmlHelper.SetAttribute(element, "Color", Color.ToVector4());
            if (LightRadius != DefaultRadius)
                element.SetAttribute("LightRadius", LightRadius.ToString(CultureInfo.InvariantCulture));
            if (LightIntensity != DefaultIntensity)
                element.SetAttribute("LightIntensity", LightIntensity.ToString(CultureInfo.InvariantCulture));

            // Base attributes are written after this light's own ones.
            base.PopulateXml(element, document);
        }

        public override void SetFromXml(XmlElement element)
        {
            if (element.HasAttribute("LightRadius"))
                LightRadius = float.Parse(element.Attributes["LightRadius"].Value, CultureInfo.InvariantCulture);
            if (element.HasAttribute("LightIntensity"))
                LightIntensity = float.Parse(element.Attributes["LightIntensity"].Value, CultureInfo.InvariantCulture);
            if (element.HasAttribute("Color"))
                Color = new Color(XmlHelper.ParseVector4(element.Attributes["Color"]));

            // Attributes that are absent keep their current values, which are the constructor
            // defaults on a fresh node.
            base.SetFromXml(element);
        }

        #endregion

        #region update and draw

        public override void Update(GameTime dt, DrawInfo drawInfo)
        {
            base.Update(dt, drawInfo);
        }

        public bool IsVisible { get; set; }
        public void Draw(GameTime dt, DrawInfo drawInfo)
        {
            // Nothing is rendered here; a visible light is only added to the frame's point light
            // list.
            if (IsVisible)
                drawInfo.PointLights.Add(this);
        }

        #endregion
    }
}
