using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Cameras
{
    /// <summary>
    /// A camera that follows a moving object. Its position is pulled towards a point given relative to the
    /// object's position and direction by a damped spring, so sudden changes are smoothed out.
    /// </summary>
    public class ChaseCamera : Camera
    {
        private const float Mass = 50f;
        private const float Damping = 600f;

        private Vector3 velocity;

        /// <summary>
        /// The position of the chased object.
        /// </summary>
        public Vector3 ChasePosition { get; set; }
        /// <summary>
        /// The direction the chased object is facing.
        /// </summary>
        public Vector3 ChaseDirection { get; set; }
        /// <summary>
        /// Where the camera wants to be, relative to the chased object: X to the right, Y up and Z behind it.
        /// </summary>
        public Vector3 DesiredPositionOffset { get; set; }
        /// <summary>
        /// The strength of the spring that pulls the camera to its desired position.
        /// </summary>
        public float Stiffness { get; set; }

        public ChaseCamera(float fieldOfView, Vector3 position, Vector3 target, Vector3 up, Viewport viewPort,
            float nearPlane, float farPlane, Vector3 chasePosition, Vector3 chaseDirection)
            : base(fieldOfView, position, target, up, viewPort, nearPlane, farPlane)
        {
            ChasePosition = chasePosition;
            ChaseDirection = chaseDirection;
            Stiffness = 1800f;
        }

        /// <summary>
        /// The position the spring pulls the camera to.
        /// </summary>
        public Vector3 DesiredPosition
        {
            get
            {
                Vector3 forward = ChaseDirection;
                if (forward.LengthSquared() < 1e-6f)
                    forward = Vector3.Forward;
                forward.Normalize();
                Vector3 right = Vector3.Normalize(Vector3.Cross(forward, Up));
                Vector3 up = Vector3.Cross(right, forward);
                return ChasePosition + right * DesiredPositionOffset.X + up * DesiredPositionOffset.Y - forward * DesiredPositionOffset.Z;
            }
        }

        /// <summary>
        /// Puts the camera at its desired position at rest.
        /// </summary>
        public void Reset()
        {
            velocity = Vector3.Zero;
            Position = DesiredPosition;
            UpdateMatrices();
        }

        public override void UpdateCamera(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector3 stretch = Position - DesiredPosition;
            Vector3 force = -Stiffness * stretch - Damping * velocity;
            velocity += force / Mass * elapsed;
            Position += velocity * elapsed;
            UpdateMatrices();
        }

        private void UpdateMatrices()
        {
            Target = ChasePosition;
            view = Matrix.CreateLookAt(Position, Target, Up);
            projection = Matrix.CreatePerspectiveFieldOfView(FieldOfView, viewPort.AspectRatio, nearPlane, farPlane);
            frustrum = new BoundingFrustum(view * projection);
        }
    }
}
