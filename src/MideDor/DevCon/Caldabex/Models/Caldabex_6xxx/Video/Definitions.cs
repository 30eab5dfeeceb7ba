namespace MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Video
{
    /// <summary>
    /// The media types.
    /// </summary>
    public enum v6MediaType : byte
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// The i frame.
        /// </summary>
        IFrame = 0xFC,
        /// <summary>
        /// The p frame.
        /// </summary>
        PFrame = 0xFD,
        /// <summary>
        /// The audio.
        /// </summary>
        Audio = 0xFA
    }


    /// <summary>
    /// The stream types.
    /// </summary>
    public enum v6StreamType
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
