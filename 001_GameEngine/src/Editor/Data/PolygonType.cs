using Microsoft.Xna.Framework;

namespace Editor.Data
{
    /// <summary>
    /// The polygon type
    /// </summary>
    public enum PolygonType
    {
        /// <summary>
        /// Physic polygon type
        /// </summary>
        Physics,        
    }
}
