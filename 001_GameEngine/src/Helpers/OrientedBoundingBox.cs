using System;
using Microsoft.Xna.Framework;

namespace GameEngine.Helpers
{
    /// <summary>
    /// A box given by its center, its half sizes along its own axes and a rotation.
    /// </summary>
    public class OrientedBoundingBox
    {
        public Vector3 Center { get; set; }
        /// <summary>
        /// Half the size of the box along each of its axes.
        /// </summary>
        public Vector3 Extent { get; set; }
        /// <summary>
        /// The rotation of the box (rotation only).
        /// </summary>
        public Matrix Rotation { get; set; }

        public OrientedBoundingBox()
        {
            Rotation = Matrix.Identity;
        }

        /// <summary>
        /// The half sizes of the axis aligned box that holds this box.
        /// </summary>
        public Vector3 MaxAAExtent()
        {
            Matrix r = Rotation;
            Vector3 e = Extent;
            return new Vector3(
                Math.Abs(r.M11) * e.X + Math.Abs(r.M21) * e.Y + Math.Abs(r.M31) * e.Z,
                Math.Abs(r.M12) * e.X + Math.Abs(r.M22) * e.Y + Math.Abs(r.M32) * e.Z,
                Math.Abs(r.M13) * e.X + Math.Abs(r.M23) * e.Y + Math.Abs(r.M33) * e.Z);
        }

        /// <summary>
        /// The distance from the plane to the side of the box furthest in front of it:
        /// negative when the whole box lies behind the plane.
        /// </summary>
        public float Intersects(Plane plane)
        {
            Matrix r = Rotation;
            float radius = Math.Abs(Vector3.Dot(plane.Normal, r.Right)) * Extent.X
                + Math.Abs(Vector3.Dot(plane.Normal, r.Up)) * Extent.Y
                + Math.Abs(Vector3.Dot(plane.Normal, r.Backward)) * Extent.Z;
            return plane.DotCoordinate(Center) + radius;
        }
    }
}
