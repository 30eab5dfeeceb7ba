namespace MideDor.DevCon.SimpleIP.Models.Simpleip.Video
{
    /// <summary>
    /// Media type magic.
    /// </summary>
    public enum Simpleip_SPC600SMediaType : int
    {
        /// <summary>
        /// MJPEG magic.
        /// </summary>
        MJPEG = 0x47504A4D,
        /// <summary>
        /// H264 magic.
        /// </summary>
        H264 = 0x34363248
    }



    /// <summary>
    /// The stream types.
    /// </summary>
    public enum Simpleip_SPC600SStreamType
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
