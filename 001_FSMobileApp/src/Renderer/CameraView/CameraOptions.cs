namespace FSMobileApp.Renderer.CameraView
{
    /// <summary>
    /// Enumeration of available device camera type.
    /// </summary>
    public enum CameraOptions
    {
        /// <summary>
        /// Device rear camera type.
        /// </summary>
        Rear,
        /// <summary>
        /// Device front camera type.
        /// </summary>
        Front
    }
}
