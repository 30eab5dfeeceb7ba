namespace MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core
{
    /// <summary>
    /// Media type
    /// </summary>
    public enum SurveonMediaType
    {
        /// <summary>
        /// Video frame.
        /// </summary>
        Video = 0,

        /// <summary>
        /// Audio frame.
        /// </summary>
        Audio = 1,

        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 10
    }

    /// <summary>
    /// Frame type
    /// </summary>
    internal enum SurveonFrameType
    {
        /// <summary>
        /// MJPEG frames carry the same code as I-frames, so this code alone cannot tell them apart.
        /// The codes go up in steps of 0x10.
        /// </summary>
        IFrameOrMjpeg = 0x10,
        PFrame = 0x20,
        Audio = 0x30
    }
}
