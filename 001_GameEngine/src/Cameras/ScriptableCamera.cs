using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Cameras
{
    public class ScriptableCamera : Camera
    {
        Dictionary<string,Object[]> tracks;
        bool inMovement;
        Vector3[] positions;
        Vector3[] targets;
        float speed;
        int index;
        float t;

        public ScriptableCamera(float fieldOfView, Vector3 position, Vector3 target, Vector3 up, Viewport viewPortp, float nearPlane, float farPlane)
            : base(fieldOfView, position, target, up, viewPortp, nearPlane, farPlane)
        {
            tracks = new Dictionary<string, object[]>();
            inMovement=false;
            speed = 0.0f;
            index=0;
            t= 0.0f;
        }

        /// <summary>
        /// Advances a running track and updates the view and projection matrices
        /// </summary>
        /// <param name="gameTime">The current game time</param>
        public override void UpdateCamera(GameTime gameTime)
        {
            if (inMovement)
            {
                t += Util.ElapsedMillis(gameTime) * speed * 0.001f;
                ProgressCamera();
            }

            Matrix.CreateLookAt(ref this.Position, ref this.Target, ref this.Up, out this.view);
            Matrix.CreatePerspectiveFieldOfView(this.FieldOfView, this.viewPort.AspectRatio, this.nearPlane, this.farPlane, out this.projection);
        }

        private void ProgressCamera()
        {            
            if (t >= 0.5f)
            {
                if (index >= positions.Length - 3)
                {
                    inMovement = false;
                    return;
                }
                t = 0.0f;
                index++;
            }
            else
            {
                Position = Interpolate(positions[index], positions[index + 1], positions[index + 2], t);
                Target = Interpolate(targets[index], targets[index + 1], targets[index + 2], t);
            }
        }

        public void AddTrack(string id, Vector3[] positions, Vector3[] targets)
        {
            tracks.Add(id, new Object[]{positions, targets});
        }

        /// <summary>
        /// Starts moving the camera along a preset track
        /// </summary>
        /// <param name="id">the name of the track</param>
        /// <param name="speed">the speed to move along the track</param>
        /// <returns>true if the track was found and started</returns>
        public bool RunTrack(string id, float speed)
        {
            Object[] objects;
            if (!tracks.TryGetValue(id, out objects))
                return false;
            positions = (Vector3[]) objects[0];
            targets = (Vector3[]) objects[1];
            if (positions.Length != targets.Length || positions.Length < 4)
                return false;
            inMovement = true;
            this.speed=speed;
            t = 0.0f;
            index = 0;
            return true;
        }

        /// <summary>
        /// Interpolates along the quadratic curve given by three control points
        /// </summary>
        /// <param name="p1">first control point</param>
        /// <param name="p2">second control point</param>
        /// <param name="p3">third control point</param>
        /// <param name="t">position on the curve</param>
        /// <returns>the interpolated point</returns>
        private Vector3 Interpolate(Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            return Vector3.Lerp(Vector3.Lerp(p1, p2, t), Vector3.Lerp(p2, p3, t), t);
        }

        /// <summary>
        /// Removes a preset camera track
        /// </summary>
        /// <param name="id">the name of the track</param>
        public void RemoveTrack(string id)
        {
            tracks.Remove(id);
        }

        public void Stop()
        {
            inMovement = false;
        }

        public bool InMovement { get { return inMovement; } }
    }
}
