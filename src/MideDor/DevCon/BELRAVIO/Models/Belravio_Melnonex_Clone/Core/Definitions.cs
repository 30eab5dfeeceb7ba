namespace MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Core
{
    /// <summary>
    /// Data type: video or audio stream
    /// </summary>
    public enum BelravioDataType
    {
        /// <summary>
        /// Video data.
        /// </summary>
        VideoData = 0,
        /// <summary>
        /// Audio data.
        /// </summary>
        AudioData = 1
    }

    
    /// <summary>
    /// The stream types.
    /// </summary>
    public enum BelravioStreamType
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
