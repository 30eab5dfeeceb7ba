namespace MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video
{
    /// <summary>
    /// The stream types.
    /// </summary>
    public enum B2StreamType
    {
        /// <summary>
        /// The video only.
        /// </summary>
        VideoOnly,
        /// <summary>
        /// The audio only.
        /// </summary>
        AudioOnly,
        /// <summary>
        /// The video and audio.
        /// </summary>
        VideoAndAudio,
        /// <summary>
        /// The none.
        /// </summary>
        None
    }

    /// <summary>
    /// The b 2 types.
    /// </summary>
    public enum B2type
    {
        /// <summary>
        /// The m peg 4_part 2.
        /// </summary>
        MPEG4_part2 = 1,             
        /// <summary>
        /// The audio pc m_nostamps.
        /// </summary>
        AudioPCM_nostamps = 2,          
        /// <summary>
        /// The audio pc m_withstamps.
        /// </summary>
        AudioPCM_withstamps = 3,     
        /// <summary>
        /// The mjpeg.
        /// </summary>
        MJPEG,                     
        /// <summary>
        /// The h 2 64.
        /// </summary>
        H264
    }
}
