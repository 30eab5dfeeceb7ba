namespace MideDor.DevCon.SimpleIP.Models.Simpleip_SPC.Video
{
    /// <summary>
    /// The media types.
    /// </summary>
    public enum SpcMediaType : int
    {
        /// <summary>
        /// The mjpeg.
        /// </summary>
        MJPEG = 0x47504A4D,
        /// <summary>
        /// The h 2 64.
        /// </summary>
        H264 = 0x34363248
    }


    /// <summary>
    /// The stream types.
    /// </summary>
    public enum SpcStreamType
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The video only.
        /// </summary>
        VideoOnly = 1,
        /// <summary>
        /// The video and audio.
        /// </summary>
        VideoAndAudio = 2,
        /// <summary>
        /// The audio only.
        /// </summary>
        AudioOnly = 3
    }
}
