/*
 * Holds a perspective camera's placement and lens settings and turns them into XNA view and
 * projection matrices. Orbit moves Position around the world origin, not around Target: it
 * converts Position to spherical coordinates, shifts the two angles and converts back.
 * UpdateMatrices must then be called before View and Projection reflect any change.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameEngine.Cameras
{
    public class PerspectiveCamera
    {
        float fieldOfView;
        public Vector3 Target;
        public Vector3 Position;
        public Matrix View;
        public Matrix Projection;
        Viewport viewPort;
        float nearPlane;
        float farPlane;
        public Vector3 Up = Vector3.Up;

        /// <summary>
        /// Spherical coordinates of Position, refreshed from it on each Orbit call. r is the
        /// distance from the origin, theta the angle around Y measured from +Z toward +X, and phi
        /// the angle down from +Y.
        /// </summary>
        public float r;
        public double theta;
        public double phi;
        public double newX;
        public double newY;
        public double newZ;

        public float FieldOfView
        {
            get { return fieldOfView; }
            set { fieldOfView = value; }
        }

        public Viewport Viewport
        {
            get { return viewPort; }
            set { viewPort = value; }
        }

        public float NearPlane
        {
            get { return nearPlane; }
            set { nearPlane = value; }
        }

        public float FarPlane
        {
            get { return farPlane; }
            set { farPlane = value; }
        }

        public PerspectiveCamera()
        {
        }

        public PerspectiveCamera(float fieldOfView, Vector3 position, Vector3 target, Vector3 up, Viewport vp, float nearPlane, float farPlane)
        {
            this.fieldOfView = fieldOfView;
            Position = position;
            Target = target;
            Up = up;
            viewPort = vp;
            this.nearPlane = nearPlane;
            this.farPlane = farPlane;
        }

        public void Orbit(float horizontalOffSet, float verticalOffSet)
        {
            UpdateSphericalCoordinates();
            // Example: Position (0, 0, 10) gives r = 10, theta = 0 and phi = π/2, so Orbit(π/2, 0)
            // makes theta π/2 and lands at about (10, 0, 0).
            theta += horizontalOffSet;
            phi += verticalOffSet;
            newZ = r * Math.Cos(theta) * Math.Sin(phi);
            newX = r * Math.Sin(theta) * Math.Sin(phi);
            newY = r * Math.Cos(phi);

            Position = new Vector3((float)newX, (float)newY, (float)newZ);
        }

        public void UpdateSphericalCoordinates()
        {
            r = Position.Length();
            theta = Math.Atan2(Position.X, Position.Z);
            phi = Math.Acos(Position.Y / r);

            newZ = r * Math.Cos(theta) * Math.Sin(phi);
            newX = r * Math.Sin(theta) * Math.Sin(phi);
            newY = r * Math.Cos(phi);
        }

        public void UpdateMatrices()
        {
            Matrix.CreateLookAt(ref Position, ref Target, ref Up, out View);
            // fieldOfView goes straight to CreatePerspectiveFieldOfView, so it is in radians, and
            // the aspect ratio comes from the stored Viewport.
            Matrix.CreatePerspectiveFieldOfView(fieldOfView, Viewport.AspectRatio, nearPlane, farPlane, out Projection);
        }
    }
}
