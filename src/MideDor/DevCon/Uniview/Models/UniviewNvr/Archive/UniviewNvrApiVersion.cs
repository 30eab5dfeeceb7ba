namespace MideDor.DevCon.Uniview.Models.UniviewNvr.Archive
{
    /// <summary>
    /// NVR API version.
    /// </summary>
    internal enum UniviewNvrApiVersion
    {
        /// <summary>
        /// API version is unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// NVR includes old web interface with old API version.
        /// </summary>
        OldWeb = 1,
        /// <summary>
        /// NVR includes new web interface (Lapi) with old API version.
        /// </summary>
        Lapi = 2
    }
}
