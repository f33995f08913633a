/*
 * Tracks the mouse as a static cursor and turns screen points into positions on two world planes
 * through the camera's picking ray. Initialize must run first, because drawing, picking and
 * snapping all dereference the texture, grids and camera it stores. Screen-point overloads build a
 * ray from the camera, and ray overloads intersect it with the XY or XZ plane through the origin.
 * Snap variants then round the hit through the matching grid, and every picking call returns null
 * when the ray misses.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameEngine.Cameras;

namespace GameEngine.Helpers
{
    public static class Cursor
    {
        static Texture2D cursorTexture;
        static Vector2 position;

        static Grid xyGrid;
        static Grid xzGrid;

        static float cursorSpeed = 250f;
        /// <summary>
        /// Plane through three points: the origin and the X and Y unit points, which is the plane z
        /// = 0.
        /// </summary>
        static Plane xyPlane = new Plane(new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f),
            new Vector3(0, 1f, 0f));

        /// <summary>
        /// The plane y = 0, through the origin and the X and Z unit points.
        /// </summary>
        static Plane xzPlane = new Plane(new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f),
            new Vector3(0, 0f, 1f));

        static Camera camera;

        public static float CursorSpeed
        {
            get { return cursorSpeed; }
            set { cursorSpeed = value; }
        }

        public static Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public static Grid XyGrid
        {
            get
            {
                return xyGrid;
            }
        }

        public static Grid XzGrid
        {
            get
            {
                return xzGrid;
            }
        }

        public static void Initialize(Texture2D texture, Grid xyGrid_in, Grid xzGrid_in, Camera camera_in)
        {
            cursorTexture = texture;
            position = Vector2.Zero;

            xyGrid = xyGrid_in;
            xzGrid = xzGrid_in;

            camera = camera_in;
        }

        /// <summary>
        /// Copies the mouse's window-pixel coordinates, replacing any value set through Position.
        /// </summary>
        public static void Update()
        {
            MouseState mouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();
            position.X = mouseState.X;
            position.Y = mouseState.Y;
        }

        public static void Draw2D(SpriteBatch spriteBatch)
        {
            // Draws the texture untinted, with its top-left corner at the cursor position.
            spriteBatch.Draw(cursorTexture, Position, Color.White);
        }

        public static Vector2? GetXYPlanePosition()
        {
            return GetXYPlanePosition(position);
        }
        public static Vector2? GetXYPlanePosition(Vector2 fromPosition)
        {
            return GetXYPlanePosition(camera.GetPickingRay(fromPosition));
        }

        /// <summary>
        /// Keeps X and Y of the hit point and drops Z, which is zero on this plane.
        /// </summary>
        public static Vector2? GetXYPlanePosition(Ray ray)
        {
            Vector3? worldCoord = PlaneRayIntersectionPoint(ray, xyPlane);
            if (!worldCoord.HasValue)
                return null;
            else
                return new Vector2(worldCoord.Value.X, worldCoord.Value.Y);
        }

        /// <summary>
        /// Snapping applies only when there is a hit, so a miss still returns null; the same holds
        /// for every snap overload.
        /// </summary>
        public static Vector2? GetXYPlanePosition(Vector2 fromPosition, bool snap)
        {
            Vector2? planePosition = GetXYPlanePosition(fromPosition);
            if (snap && planePosition.HasValue)
                return xyGrid.Snap(planePosition.Value);
            else
                return planePosition;
        }

        public static Vector2? GetXYPlanePosition(Ray ray, bool snap)
        {
            Vector2? planePosition = GetXYPlanePosition(ray);
            if (snap && planePosition.HasValue)
                return xyGrid.Snap(planePosition.Value);
            else
                return planePosition;
        }

        public static Vector2? GetXYPlanePosition(bool snap)
        {
            Vector2? planePosition = GetXYPlanePosition();
            if (snap && planePosition.HasValue)
                return xyGrid.Snap(planePosition.Value);
            else
                return planePosition;
        }

        /// <summary>
        /// The hit point is position plus direction times distance. For example, a ray from
        /// (0,10,0) pointing along (0,-1,0) meets y = 0 at distance 10, giving the origin. The
        /// result is null when the ray is parallel to the plane or points away from it.
        /// </summary>
        public static Vector3? PlaneRayIntersectionPoint(Ray ray, Plane p)
        {
            //Perform the intersection check.
            float? distance = ray.Intersects(p);

            // Return the intersection point
            if (distance.HasValue)
                return ray.Position + ray.Direction * distance.Value;
            else
                return null;

        }

        public static Vector2? GetXZPlanePosition()
        {
            return GetXZPlanePosition(position);
        }
        public static Vector2? GetXZPlanePosition(Vector2 fromPosition)
        {
            return GetXZPlanePosition(camera.GetPickingRay(fromPosition));
        }

        /// <summary>
        /// Returns the hit's X and Z as the Vector2's X and Y; world Y is zero on this plane.
        /// </summary>
        public static Vector2? GetXZPlanePosition(Ray ray)
        {
            Vector3? worldCoord = PlaneRayIntersectionPoint(ray, xzPlane);
            if (!worldCoord.HasValue)
                return null;
            else
                return new Vector2(worldCoord.Value.X, worldCoord.Value.Z);
        }

        public static Vector2? GetXZPlanePosition(Ray ray, bool snap)
        {
            Vector2? planePosition = GetXZPlanePosition(ray);
            if (snap && planePosition.HasValue)
                return xzGrid.Snap(planePosition.Value);
            else
                return planePosition;
        }

        public static Vector2? GetXZPlanePosition(Vector2 fromPosition, bool snap)
        {
            Vector2? planePosition = GetXZPlanePosition(fromPosition);
            if (snap && planePosition.HasValue)
                return xzGrid.Snap(planePosition.Value);
            else
                return planePosition;
        }


        public static Vector2? GetXZPlanePosition(bool snap)
        {
            Vector2? planePosition = GetXZPlanePosition();
            if (snap && planePosition.HasValue)
                return xzGrid.Snap(planePosition.Value);
            else
                return planePosition;
        }
    }
}
