using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.Cameras;
using GameEngine.Helpers;
using GameEngine.Xml;

namespace GameEngine
{
    /// <summary>
    /// The render context handed down the scene graph each frame: the device, the camera(s) and the lists
    /// that nodes fill for the renderers. The lists are reused from frame to frame; their users clear them.
    /// </summary>
    public class DrawInfo
    {
        public GraphicsDevice GraphicsDevice { get; set; }
        /// <summary>
        /// The camera the current view is drawn with.
        /// </summary>
        public Camera Camera { get; set; }
        /// <summary>
        /// Every camera of this frame (one per player), or null.
        /// </summary>
        public Camera[] AllCameras { get; set; }
        public List<ModelNode> Models { get; private set; }
        public List<GeometryDrawInfo> Gdis { get; private set; }
        /// <summary>
        /// The lights of the current view.
        /// </summary>
        public List<IPointLight> PointLights { get; private set; }
        /// <summary>
        /// Lights that live for the current frame only (muzzle flashes).
        /// </summary>
        public List<IPointLight> UpdatePointLights { get; private set; }
        public bool UpdateOBBs { get; set; }

        public DrawInfo()
        {
            Models = new List<ModelNode>();
            Gdis = new List<GeometryDrawInfo>();
            PointLights = new List<IPointLight>();
            UpdatePointLights = new List<IPointLight>();
        }
    }
}
