using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Cameras
{
    /// <summary>
    /// The base of all cameras. Contains State for Projection and View matrix as well as all the vectors being used
    /// to setup the view matrix.
    /// Implementing classes also needs to implement how to update the cameras.
    /// </summary>
    public abstract class Camera
    {
		protected BoundingFrustum frustrum = new BoundingFrustum(Matrix.Identity);
		
        /// <summary>
        /// The Field of view for this camera in radians
        /// </summary>
        public float FieldOfView { get; set; }
        /// <summary>
        /// Position in the world
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// The view matrix that is generated from the view/target/up combination
        /// </summary>
        protected Matrix view;
        /// <summary>
        /// The current projection matrix used
        /// </summary>
        protected Matrix projection;
        /// <summary>
        /// The Target of the view matrix
        /// </summary>
        public Vector3 Target;
        /// <summary>
        /// The up direction of the view matrix
        /// </summary>
        public Vector3 Up;
        /// <summary>
        /// The View port used by the camera when having different width and height compared to the backbuffer
        /// </summary>
        protected Viewport viewPort;
        /// <summary>
        /// the near plane. Defines the closest point something can be positioned to the camera without being invisible.
        /// </summary>
        protected float nearPlane;
        /// <summary>
        /// The far plane. Defines the furthest away point something can be positioned from the camera without being invisible.
        /// </summary>
        protected float farPlane;

        /// <summary>
        /// The viewing frustrum of the camera.
        /// </summary>
        public BoundingFrustum Frustrum { get { return frustrum; } }

        public Camera()
        {
            this.FieldOfView = MathHelper.PiOver4;
            this.Target = Vector3.Zero;
            this.Up = Vector3.Up;
            this.Position = Vector3.UnitZ;
            this.FarPlane = 1000.0f;
            this.NearPlane = 1.0f;
        }
        public Camera(float fieldOfView, Vector3 position, Vector3 target, Vector3 up, Viewport viewPort, float nearPlane, float farPlane)
        {
            this.FieldOfView = fieldOfView;
            this.Position = position;
            this.Target = target;
            this.Up = up;
            this.viewPort = viewPort;
            this.nearPlane = nearPlane;
            this.farPlane = farPlane;
        }
        /// <summary>
        /// Updates the camera. 
        /// </summary>
        /// <param name="gameTime">The current game time</param>
        public abstract void UpdateCamera(GameTime gameTime);

        /// <summary>
        /// Gets a ray from the camera through the given screen position
        /// </summary>
        /// <param name="screenPosition">The position on the screen</param>
        /// <returns>The picking ray in world space</returns>
        public Ray GetPickingRay(Vector2 screenPosition)
        {
            Vector3 nearPoint = new Vector3(screenPosition, 0);
            Vector3 farPoint = new Vector3(screenPosition, 1);
            Vector3 nearVert = this.viewPort.Unproject(nearPoint, this.projection, this.view, Matrix.Identity);
            Vector3 farVert = this.viewPort.Unproject(farPoint, this.projection, this.view, Matrix.Identity);
            Vector3 direction = farVert - nearVert;
            direction.Normalize();

            return new Ray(nearVert, direction);
        }

        /// <summary>
        /// The current view matrix
        /// </summary>
        public Matrix View { get { return this.view; } }
        /// <summary>
        /// The current projection matrix
        /// </summary>
        public Matrix Projection { get { return this.projection; } }
        /// <summary>
        /// The current Viewport (in case the coordinate system in world space is different than the one in the back buffer)
        /// </summary>
        public Viewport Viewport {
            get { return viewPort; }
            set
            {
                viewPort = value;
            }
        }
        /// <summary>
        /// The near plane, defining the closest point to the camera
        /// </summary>
        public float NearPlane
        {
            get { return nearPlane; }
            set { nearPlane = value; }
        }
        /// <summary>
        /// The far plane, defining the furthest point to the camera
        /// </summary>
        public float FarPlane
        {
            get { return farPlane; }
            set { farPlane = value; }
        }

    }
}
