namespace GameEngine.Cameras
{
    /// <summary>
    /// Specifies what rendering method the camera will use
    /// </summary>
    public enum CameraMode
    {
        /// <summary>
        /// Uses an orthographic projection
        /// </summary>
        Orthographic,
        /// <summary>
        /// Uses a regular perspective projection
        /// </summary>
        Perspective,
    }
}
