namespace MideDor.DevCon.Surveon.Models
{
    /// <summary>
    /// The surveon port types.
    /// </summary>
    public enum SurveonPortType
    {
        /// <summary>
        /// The tcp.
        /// </summary>
        TCP = 0,
        /// <summary>
        /// The rtsp.
        /// </summary>
        RTSP = 1
    }
}
