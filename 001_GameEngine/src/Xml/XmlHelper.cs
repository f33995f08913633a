/*
 * Converts XNA vectors and quaternions to and from number text in XML attributes or element text.
 * Parse splits the text, checks the count and parses each part in the invariant culture. Format
 * writes the numbers with round-trip formatting, joined by single spaces. Each public method only
 * fixes the count (2, 3 or 4) and the order of the components.
 */
using System;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;

namespace GameEngine.Xml
{
    /// <summary>
    /// Reads and writes vectors in level XML as numbers split by spaces ("x y z"), in the invariant culture.
    /// </summary>
    public static class XmlHelper
    {
        private static float[] Parse(XmlNode node, int count)
        {
            // Commas, semicolons, tabs and line breaks also count as separators, and runs of them
            // collapse, so "1, 2 ,3" gives three parts. Text that is empty or only whitespace
            // gives zero parts and fails the count check.
            string[] parts = node.InnerText.Split(new char[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // A wrong count throws FormatException with the node name and its text. float.Parse
            // can also throw FormatException later, for a part that is not a number.
            if (parts.Length != count)
                throw new FormatException(node.Name + " needs " + count + " numbers: '" + node.InnerText + "'");
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
            return values;
        }

        private static string Format(params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                parts[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Parses an attribute, or an element such as &lt;Point&gt;x y&lt;/Point&gt;.
        /// </summary>
        public static Vector2 ParseVector2(XmlNode node)
        {
            float[] v = Parse(node, 2);
            return new Vector2(v[0], v[1]);
        }

        public static Vector3 ParseVector3(XmlAttribute attribute)
        {
            float[] v = Parse(attribute, 3);
            return new Vector3(v[0], v[1], v[2]);
        }

        public static Vector4 ParseVector4(XmlAttribute attribute)
        {
            float[] v = Parse(attribute, 4);
            return new Vector4(v[0], v[1], v[2], v[3]);
        }

        public static Quaternion ParseQuaternion(XmlAttribute attribute)
        {
            // Components are read in X Y Z W order, the same order SetAttribute(Quaternion)
            // writes, so W is the fourth number and not the first.
            float[] v = Parse(attribute, 4);
            return new Quaternion(v[0], v[1], v[2], v[3]);
        }

        public static void SetAttribute(XmlElement element, string name, Vector2 value)
        {
            element.SetAttribute(name, Format(value.X, value.Y));
        }

        public static void SetAttribute(XmlElement element, string name, Vector3 value)
        {
            element.SetAttribute(name, Format(value.X, value.Y, value.Z));
        }

        public static void SetAttribute(XmlElement element, string name, Vector4 value)
        {
            element.SetAttribute(name, Format(value.X, value.Y, value.Z, value.W));
        }

        public static void SetAttribute(XmlElement element, string name, Quaternion value)
        {
            element.SetAttribute(name, Format(value.X, value.Y, value.Z, value.W));
        }

        /// <summary>
        /// Writes the value as element text, which is the element form that ParseVector2 accepts.
        /// </summary>
        public static XmlElement CreateElement(string name, Vector2 value, XmlDocument document)
        {
            XmlElement element = document.CreateElement(name);
            element.InnerText = Format(value.X, value.Y);
            return element;
        }
    }
}
