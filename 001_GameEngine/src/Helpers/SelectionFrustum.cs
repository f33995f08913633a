/*
 * Builds a six-plane selection volume from six corner points and tests points or oriented boxes
 * against it. Each plane's normal direction comes from the winding of its three corners, so the
 * constructor's argument order decides which side counts as inside.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameEngine.Helpers
{
	public class SelectionFrustum
	{
		Plane near;
		Plane far;
		Plane top;
		Plane bottom;
		Plane left;
		Plane right;

		public SelectionFrustum(
			Vector3 nearTopRight,
			Vector3 nearTopLeft,
			Vector3 nearBottomRight,
			Vector3 farBottomLeft,
			Vector3 farBottomRight,
			Vector3 farTopLeft
		)
		{
			// Each plane takes three corners in a fixed order; swapping any two flips that plane's
			// normal and turns its inside test around.
			this.near = new Plane(nearTopRight, nearBottomRight, nearTopLeft);
			this.far = new Plane(farBottomLeft, farBottomRight, farTopLeft);
			this.top = new Plane(nearTopRight, nearTopLeft, farTopLeft);
			this.bottom = new Plane(farBottomLeft, nearBottomRight, farBottomRight);
			this.left = new Plane(farTopLeft, nearTopLeft, farBottomLeft);
			this.right = new Plane(nearBottomRight, nearTopRight, farBottomRight);

		}
		public static float DistanceFromPointToPlane(ref Vector3 point, ref Plane plane)
		{
			// Signed distance: positive on the side the normal faces, negative behind it; e.g.
			// normal (0,1,0), D = -2 and point y = 5 give 3.
			return Vector3.Dot(Vector3.Normalize(plane.Normal), point) + plane.D;
		}
		public bool Contains(Vector3 point)
		{
			// A point is inside only when it lies on or in front of all six planes; the first
			// plane it is behind ends the test.
			if (DistanceFromPointToPlane(ref point, ref near) < 0) return false;
			if (DistanceFromPointToPlane(ref point, ref far) < 0) return false;
			if (DistanceFromPointToPlane(ref point, ref top) < 0) return false;
			if (DistanceFromPointToPlane(ref point, ref bottom) < 0) return false;
			if (DistanceFromPointToPlane(ref point, ref left) < 0) return false;
			if (DistanceFromPointToPlane(ref point, ref right) < 0) return false;
			return true;
		}

		public bool Intersects(OrientedBoundingBox obox)
		{
			// The box is rejected as soon as any plane reports a negative result; a box that
			// passes all six counts as touching the volume.
			if (obox.Intersects(near) < 0) return false;
			if (obox.Intersects(far) < 0) return false;
			if (obox.Intersects(top) < 0) return false;
			if (obox.Intersects(bottom) < 0) return false;
			if (obox.Intersects(left) < 0) return false;
			if (obox.Intersects(right) < 0) return false;
			return true;
		}
	}
}
