namespace MideDor.DevCon.Samsung.Cameras.SNC550.Video
{
    /// <summary>
    /// The sdvg header type.
    /// </summary>
    public enum SdvgHeaderType
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The video.
        /// </summary>
        Video = 1,
        /// <summary>
        /// The audio.
        /// </summary>
        Audio = 2
    }

    /// <summary>
    /// The stream types.
    /// </summary>
    public enum SdvrStreamType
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
        /// The audio only.
        /// </summary>
        AudioOnly = 2,
        /// <summary>
        /// The video and audio.
        /// </summary>
        VideoAndAudio = 3
    }
}
