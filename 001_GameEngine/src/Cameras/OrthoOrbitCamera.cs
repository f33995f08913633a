/*
 * A camera that can switch between orthographic and perspective projection, and that moves by
 * panning, zooming and orbiting around a point. The movement methods change only Position and
 * Target. UpdateCamera then rebuilds the view, projection and frustum from them, so it must run
 * after any movement before the change is seen. In orthographic mode the visible area grows with
 * the camera-to-target distance, so Zoom shrinks or enlarges the view in both modes. Orbit works
 * in spherical coordinates around a center and applies vertical steps only while the polar angle
 * is between 0.1 and 3.1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Cameras
{
    public class OrthoOrbitCamera : Camera
    {
        private CameraMode mode;
        public CameraMode Mode
        {
            get { return this.mode; } 
        }

        public OrthoOrbitCamera(CameraMode mode)
            : base()
        {
            this.mode = mode;
        }

        public OrthoOrbitCamera(float fieldOfView,
            Vector3 position, Vector3 target, Vector3 up,
            Viewport viewPortp, float nearPlane, float farPlane, CameraMode mode)
            : base(fieldOfView, position, target, up, viewPortp, nearPlane, farPlane)
        {
            this.mode = mode;
        }

        public void SetMode(CameraMode mode)
        {
            this.mode = mode;
        }

        /// <summary>
        /// Moves camera and target by the same vector along camera-relative axes: direction.Z along
        /// the view, X along the strafe axis and Y along the camera's own up. The view direction
        /// therefore does not change. Position must differ from Target, and the view must not be
        /// parallel to Up, or the normalized axes are undefined.
        /// </summary>
        public void PushInDirection(Vector3 direction)
        {
                    Vector3 viewVector = Target - Position;
                    viewVector.Normalize();

                    Vector3 strafeVector = Vector3.Cross(viewVector, Up);
                    strafeVector.Normalize();

                    // The cross product of two perpendicular unit vectors is already unit length,
                    // so this axis needs no Normalize.
                    Vector3 verticalVec = Vector3.Cross(strafeVector, viewVector);
                
                    Vector3 transVec = viewVector * direction.Z + strafeVector * direction.X + verticalVec * direction.Y;
                    Position += transVec;
                    Target += transVec;
        }

        /// <summary>
        /// Moves only Position along the view direction by f units, so a positive f brings the
        /// camera toward the target. In orthographic mode this also shrinks the visible area,
        /// because that area scales with the distance.
        /// </summary>
        public void Zoom(float f)
        {
            Vector3 viewVector = Target - Position;
            viewVector.Normalize();

            Position += viewVector * f;
        }

        /// <summary>
        /// Rebuilds the view and projection from the current Position, Target, Up and viewport on
        /// each call. The frustum is built afterwards, so culling uses this frame's matrices.
        /// </summary>
        public override void UpdateCamera(GameTime gameTime)
        {
            switch (this.mode)
            { 
                case CameraMode.Orthographic :
                    Matrix.CreateLookAt(ref Position, ref Target, ref Up, out view);
                    // Calc the viewheight according to the distance between the cam position and the target.
                    float vh = Vector3.Distance(Position, Target);
                    // Example: an 800x600 viewport at distance 10 gives an 80x60 world-unit view
                    // volume; at distance 5 it gives 40x30.
                    Matrix.CreateOrthographic(Viewport.Width * 0.01f * vh, this.Viewport.Height * 0.01f * vh, this.nearPlane, this.farPlane, out projection);
                    break;
                case CameraMode.Perspective :
                    Matrix.CreateLookAt(ref Position, ref Target, ref Up, out view);

                    Matrix.CreatePerspectiveFieldOfView(this.FieldOfView, viewPort.AspectRatio, this.nearPlane, this.farPlane, out projection);
                    break;
            }
            // Create this frames boundingfrustum
            this.frustrum = new BoundingFrustum(this.View * this.Projection);
        }

        public void Orbit(float horizontalOffSet, float verticalOffSet)
        {
            this.Orbit(horizontalOffSet, verticalOffSet, Target);
        }

        /// <summary>
        /// Converts the offset from orbitTarget into spherical form: teta is the angle around Y
        /// measured from +Z toward +X, and fi is the angle down from +Y. It adds the offsets,
        /// rebuilds the offset at the same radius and moves Position by the difference. Target
        /// itself is not moved.
        /// </summary>
        public void Orbit(float horizontalOffSet, float verticalOffSet, Vector3 orbitTarget)
        {
            Vector3 distVec = Vector3.Subtract(Position, orbitTarget);

            float r = distVec.Length();

            float teta = (float)Math.Atan2(distVec.X, distVec.Z);
            // When r is zero the division yields NaN, so Position must not coincide with
            // orbitTarget.
            float fi = (float)Math.Acos(distVec.Y / r);

            teta += horizontalOffSet;
            // The vertical step is only added while fi is still below 3.1 (going down) or above
            // 0.1 (going up). One large step can pass the limit: fi 3.05 plus 0.2 gives 3.25, and
            // after that further positive steps are ignored.
            fi = (verticalOffSet > 0 && fi < 3.1f) ? fi + verticalOffSet : fi;
            fi = (verticalOffSet < 0 && fi > 0.1f) ? fi + verticalOffSet : fi;
            
            // Adding the new offset minus the old one places Position at orbitTarget plus the new
            // offset. Example: an offset of (0,0,10) has teta 0 and fi π/2; a horizontal step of
            // π/2 gives (10,0,0).
            Position += Vector3.Subtract(new Vector3((float)(r * Math.Sin(teta) * Math.Sin(fi)), (float)(r * Math.Cos(fi)), (float)(r * Math.Cos(teta) * Math.Sin(fi))), distVec);
        }

        /// <summary>
        /// Performs the same spherical step as the instance Orbit, but returns the moved point and
        /// leaves the camera untouched. The order of the teta and fi updates does not matter,
        /// because they are independent.
        /// </summary>
        public static Vector3 Orbit(Vector3 input, Vector3 center, float horizontalOffSet, float verticalOffSet)
        {
            Vector3 distVec = Vector3.Subtract(input, center);

            float r = distVec.Length();

            float teta = (float)Math.Atan2(distVec.X, distVec.Z);
            float fi = (float)Math.Acos(distVec.Y / r);
            fi = (verticalOffSet > 0f && fi < 3.1f) ? fi + verticalOffSet : fi;
            fi = (verticalOffSet < 0f && fi > 0.1f) ? fi + verticalOffSet : fi;
            teta += horizontalOffSet;


            Vector3 next = new Vector3((float)(r * Math.Sin(teta) * Math.Sin(fi)), (float)(r * Math.Cos(fi)), (float)(r * Math.Cos(teta) * Math.Sin(fi)));
            return input + (next - distVec);
        }
    }
}
