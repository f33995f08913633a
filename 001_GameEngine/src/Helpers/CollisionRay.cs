/*
 * Implements a 2D ray as a position plus a direction, with tests against a line segment, another
 * ray and a circle, and a way to turn the ray by an angle. The three Intersects overloads all set
 * collisionDistance to 0 first, and then to a value only when they return true. That value is the
 * ray parameter t, so the hit point is Position + t * Direction. DotPerp, the 2D cross product,
 * does the work in the segment and ray tests. A quadratic solves the circle test.
 */
using System;
using Microsoft.Xna.Framework;

//This class is basically a duplicate of the XNA collision ray to make easier porting the game to 
//Windows Phone and Reach profile. 
//Some BoundingObjects classes such as BoundingSphere or BoundingBox map directly into 
//XNA math classes.

namespace GameEngine.Helpers
{
	public struct CollisionRay
	{
		/// <summary>
		/// Every collisionDistance is measured in multiples of this vector's length, so it is a
		/// true distance only when Direction has unit length.
		/// </summary>
		Vector2 position;
		Vector2 direction;

		#region Properties
		public Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}

		public Vector2 Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		public float AngleFromXAxis
		{
			// Y is negated so that this getter returns the same angle that SetAngleFromXAxis
			// takes. For a direction of (0, -1) it gives Atan2(1, 0), which is pi/2.
			get { return (float)Math.Atan2(-Direction.Y, Direction.X); }
			private set { }
		}

		#endregion

		#region Method

		public void SetAngleFromXAxis(float angle)
		{
			// Rotating UnitX about the Y axis by angle a gives (cos a, 0, -sin a). Keeping X and Z
			// gives the unit vector (cos a, -sin a), and AngleFromXAxis reads that back as a. For
			// a = pi/2 the result is (0, -1).
			Matrix matrix = Matrix.CreateFromAxisAngle(Vector3.UnitY, angle);
			Vector3 result = Vector3.Transform(Vector3.UnitX, matrix);
			Direction = new Vector2(result.X, result.Z);
		}
		#endregion

		#region Constructor
		public CollisionRay(Vector2 position, Vector2 direction)
		{
			this.position = position;
			this.direction = direction;
		}

		public CollisionRay(CollisionRay ray)
		{
			position = ray.Position;
			direction = ray.Direction;
		}

		/// <summary>
		/// This version of the constructor creates a 2D collision ray from a game object 
		/// position and orientation, so that you can transform the position 
		/// from 3D to 2D dimensional coordinates and use the Forward vector from the 
		/// object orientation as the direction of the collision ray. Since the orientation
		/// is quaternion, you need to use it to obtain the orientation in the theorical direction 
		/// to use the correct vector as target for the ray.
		/// </summary>
		/// <param name="position">Object position</param>
		/// <param name="orientation">Object orientation</param>
		public static CollisionRay CreateFromModelInfo(Vector3 position, Quaternion orientation)
		{
			// The ray lies in the XZ plane. The height of position is dropped, and the direction
			// is +X turned by the orientation, with its Y part thrown away.
			Vector3 noTransPos = Vector3.Transform(Vector3.UnitX, orientation);

			return new CollisionRay(new Vector2(position.X, position.Z), 
									new Vector2(noTransPos.X,noTransPos.Z));
		}

		public CollisionRay(Vector2 position, Vector2 direction, bool normalizeDirection)
		{
			this.position = position;
			// A struct constructor must assign every field before it calls an instance method, so
			// direction gets a placeholder here before SetAndNormalizeDirection runs.
			this.direction = Vector2.UnitX;
            
			if (normalizeDirection)
				SetAndNormalizeDirection(direction);
			else
				this.direction = direction;
		}
		#endregion

		#region Method /SetAndNormalizeDirection/

		public void SetAndNormalizeDirection(Vector2 direction)
		{
			this.direction = Vector2.Normalize(direction);
		}

        /// <summary>
        /// Rotate the ray by an angle.
        /// </summary>
        /// <param name="radians"></param>
        public void Rotate(float radians)
        {
	        // The direction is rebuilt through SetAngleFromXAxis, so after a rotation it always
	        // has unit length, whatever its length was before.
	        SetAngleFromXAxis(AngleFromXAxis + radians); 	
        }

		/// <summary>
		/// Checks for collision between a ray and a target defined by two points in the space.
		/// </summary>
		/// <param name="edgeStart"></param>
		/// <param name="edgeEnd"></param>
		/// <param name="collisionDistance"></param>
		/// <returns></returns>
		public bool Intersects(Vector2 edgeStart, Vector2 edgeEnd, out float collisionDistance)
		{
			collisionDistance = 0.0f;
			Vector2 v1 = Position - edgeStart; //position vector of point we are checking collision with
			Vector2 v2 = edgeEnd - edgeStart; //line vector for the edge

			// The code solves Position + t1 * Direction = edgeStart + t2 * v2. Taking 2D cross
			// products of both sides with v2 and then with Direction gives the two ratios below,
			// and both share this denominator. A near-zero denominator means the ray and the edge
			// are parallel.
			float dot = DotPerp(v2, Direction);

			if (Math.Abs(dot) < (float)0.00001) // Using a threshold for dot product.
				return false;

			float t1 = DotPerp(v1, v2) / dot;
			const float threshold = 0.00001f;

			// The hit may lie slightly behind the origin, down to -0.00001, so that a ray starting
			// exactly on the edge still counts.
			if (t1 < -threshold)
				return false;

			float t2 = DotPerp(v1, Direction) / dot;

			// t2 is the position along the edge, from 0 at edgeStart to 1 at edgeEnd. For a ray
			// from (0,0) along (1,0) and an edge from (2,-1) to (2,1), dot is -2, t1 = -4 / -2 = 2
			// and t2 = -1 / -2 = 0.5, so the reported distance is 2.
			if (t2 < 0.0f || t2 > 1.0f)
				return false;

			collisionDistance = t1;
			return true; 
		}

		/// <summary>
		/// Checks for collision between the current instance
		/// </summary>
		/// <param name="ray">second collision ray</param>
		/// <param name="collisionDistance"></param>
		/// <returns></returns>
		public bool Intersects(CollisionRay ray, out float collisionDistance)
		{
			collisionDistance = 0.0f;

			// The same cross-product solution as the segment test: Position + ta * Direction =
			// ray.Position + tb * ray.Direction.
			float dot = DotPerp(ray.Direction, Direction);
			// If dot is 0 or near 0 it means that the angle between the rays is near
			// 0º or 180º. It acts as a threshold where we assume that the rays are
			// parallel to each other and thus no collision is generated since the
			// angle is equal to 0º between both.

			if (Math.Abs(dot) < (float)0.00001) 
				return false;
   
			Vector2 diff = Position - ray.Position;
			float ta = DotPerp(diff, ray.Direction) / dot;
			const float threshold = 0.00001f;

			if (ta < -threshold)
				return false;

			float tb = DotPerp(diff, Direction) / dot;

			// Unlike the segment test, tb has no upper bound, because both lines go on without end
			// in front of their origins. A hit behind either origin is rejected.
			if (tb < -threshold)
				return false;

			collisionDistance = ta;
			return true;	
		}

		/// <summary>
		/// Checks for collision between the current instance
		/// </summary>
		/// <param name="circle">circle to check collision</param>
		/// <param name="collisionDistance">distance where collision will occur</param>
		/// <returns></returns>
		public bool Intersects(BoundingCircle circle, out float collisionDistance)
		{
			// This version uses a more computationally efficient way of determining
			// the collision. It relies mostly in the quadratic ecuation to determine
			// if the ray has two points in the circumference of the circle (so it 
			// crosses the circumference), has only one point (the ray is tangent 
			// to the circumference) or none.
			// This allows to obtain the collision distance also since we need only
			// to substract or add the point which is nearest to the ray origin, 
			// that is the smaller distance, with the ray origin.

			collisionDistance = 0.0f;
			// With |Direction| = 1, the points on the circle solve t^2 + 2bt + (|v|^2 - r^2) = 0,
			// where v = Position - Center. That gives t = -b plus or minus sqrt(det). The
			// quadratic term is dropped, so the result is right only for a unit-length direction.
			Vector2 vectorDiff = Position - circle.Center;
			float b = Vector2.Dot(Direction, vectorDiff);

			float det = b * b - Vector2.Dot(vectorDiff, vectorDiff) +
									circle.Radius * circle.Radius;

			if (det < -(float)0.00001)
				return false;
			
			// A near-zero discriminant means the ray touches the circle at one point, t = -b. The
			// hit counts only if that point lies ahead of the origin.
			if (det < (float)0.00001) 
			{
				float t = -b; // - sqrt(b*b - c + r*r) = -b
				
				if (t < (float)0.00001) 
					return false;
			   
				collisionDistance = t;
				return true;
			}
			else
			{
				float a = -Vector2.Dot(Direction, vectorDiff);
				float tFar = a + (float)Math.Sqrt(det);
				float tNear = a - (float)Math.Sqrt(det);

				// Both roots negative means the circle is wholly behind the ray. One negative root
				// means the origin is inside the circle, so the exit point is returned.
				if (tFar < 0) 
				{
					if (tNear < 0) 
						return false;
					
					collisionDistance = tNear;
					return true;
				}
				else 
				{
					if (tNear < 0) 
					{
						collisionDistance = tFar;
						return true;
					}
					else 
					{
						// For a ray from (0,0) along (1,0) and a circle at (5,0) with radius 2: b
						// = -5, det = 25 - 25 + 4 = 4, and the roots are 7 and 3, so the distance
						// is 3.
						collisionDistance = Math.Min(tFar, tNear);
						return true;
					}
				}
			}
		}

		/// <summary>
		/// Perpendicular Dot Product to check collision with a line defined by
		/// two points.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		float DotPerp (Vector2 v1, Vector2 v2)
		{
			// The z part of the 3D cross product of (v1, 0) and (v2, 0). It is zero when the
			// vectors are parallel.
			return v1.X * v2.Y - v2.X * v1.Y;
		}
		#endregion
	}
}
