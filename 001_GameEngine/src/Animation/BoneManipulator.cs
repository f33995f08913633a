using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Animation
{
    /// <summary>
    /// Defines a struct that allows manipulation of a specific bone.
    /// </summary>
    public struct BoneManipulator
    {
        public string BoneName;
        public Matrix Transform;
        public bool Replace;

        /// <summary>
        /// Applies a transformation to the bone with the input name.
        /// </summary>
        /// <param name="boneName"></param>
        /// <param name="transform"></param>
        public BoneManipulator(string boneName, Matrix transform)
            : this(boneName, transform, false) { }

        /// <summary>
        /// Applies a transformation to the bone with the input name.
        /// </summary>
        /// <param name="boneName"></param>
        /// <param name="transform"></param>
        public BoneManipulator(string boneName, Matrix transform, bool replace)
        {
            BoneName = boneName;
            Transform = transform;
            Replace = replace;
        }
    }
}
