/*
 * Small extension helpers shared by the engine. The recursive walkers apply one operation to every
 * node in a NodeList tree that implements the relevant interface or type, handling each node
 * before its children. The remaining helpers wrap content loading, vector math and frame time.
 */
using System;

using GameEngine.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine
{
    public static class Util
    {
        /// <summary>
        /// One shared generator; MersenneTwister is used through the System.Random base type, so
        /// callers see the standard Random API.
        /// </summary>
        public static Random Random = new NPack.MersenneTwister();

        public static void NullDispose<T>(ref T t) where T : IDisposable
        {
            if (t != null) t.Dispose();
            // Clearing the reference after disposing makes a second call do nothing instead of
            // disposing twice.
            t = default(T);
        }

        public static void Load<T>(this ContentManager content, string asset, out T resource)
        {
            resource = content.Load<T>(asset);
        }

        public static bool TryLoad<T>(this ContentManager content, string asset, out T resource)
        {
            try
            {
                // Any exception from the content pipeline, such as a missing asset, becomes false
                // with resource set to its default.
                resource = content.Load<T>(asset);
            }
            catch
            {
                resource = default(T);
                return false;
            }
            return true;
        }

        public static Vector2 GetPerpendicular(this Vector2 v)
        {
            // Rotates 90° counter-clockwise in standard axes: (1, 0) becomes (0, 1).
            return new Vector2(-v.Y, v.X);
        }
        public static Vector2 GetNormalizedPerpendicular(this Vector2 v)
        {
            return Vector2.Normalize(new Vector2(-v.Y, v.X));
        }

        public static void UpdateRecursive(this NodeList nl, GameTime dt, DrawInfo di)
        {
            // Runs from last to first so that a node which removes itself from nl during its
            // Update does not make the loop skip a sibling.
            for (int i = nl.Count - 1; i >= 0; i--)
            {
                SceneNode child = nl[i];
                INodeUpdateable upd = child as INodeUpdateable;
                if (upd != null)
                    upd.Update(dt, di);
                UpdateRecursive(child.ChildNodes, dt, di);
            }
        }

        public static void DrawRecursive(this NodeList nl, GameTime dt, DrawInfo drawInfo)
        {
            for (int i = 0; i < nl.Count; i++)
            {
                INodeRenderable r = nl[i] as INodeRenderable;
                if (r != null)
                    r.Draw(dt, drawInfo);
                DrawRecursive(nl[i].ChildNodes, dt, drawInfo);
            }
        }

        public static void LoadRecursive(this NodeList nl, ContentManager content, GraphicsDevice device)
        {
            for (int i = 0; i < nl.Count; i++)
            {
                INodeLoadable l = nl[i] as INodeLoadable;
                if (l != null)
                    l.LoadContent(content, device);
                LoadRecursive(nl[i].ChildNodes, content, device);
            }
        }
        public static void UpdateBoundingBoxes(this NodeList nl)
        {
            for (int i = 0; i < nl.Count; i++)
            {
                ObjectNode o = nl[i] as ObjectNode;
                if (o != null)
                    o.UpdateBoundingBox();
                UpdateBoundingBoxes(nl[i].ChildNodes);
            }
        }

        public static void UnloadRecursive(this NodeList nl)
        {
            for (int i = 0; i < nl.Count; i++)
            {
                INodeLoadable l = nl[i] as INodeLoadable;
                if (l != null)
                    l.UnloadContent();
                UnloadRecursive(nl[i].ChildNodes);
            }
        }

        public static float ElapsedSeconds(this GameTime dt)
        {
            // Frame time of the last update as float seconds; for example, 16.7 ms gives about
            // 0.0167.
            return (float)dt.ElapsedGameTime.TotalSeconds;
        }
        public static float ElapsedMillis(this GameTime dt)
        {
            return (float)dt.ElapsedGameTime.TotalMilliseconds;
        }

        public static Vector2 ToVector2XZ(this Vector3 v)
        {
            // Drops Y to project onto the ground plane: (1, 2, 3) becomes (1, 3).
            return new Vector2(v.X, v.Z);
        }
    }
}
