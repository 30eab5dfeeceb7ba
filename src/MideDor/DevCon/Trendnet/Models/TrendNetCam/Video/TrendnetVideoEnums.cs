namespace MideDor.DevCon.Trendnet.Models.TrendNetCam.Video
{
    /// <summary>
    /// Описывает возможные типы аудио потоков.
    /// </summary>
    public enum AudioType : byte
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The pcm.
        /// </summary>
        PCM = 2,
        /// <summary>
        /// The u law.
        /// </summary>
        uLaw = 3,
        /// <summary>
        /// The amr.
        /// </summary>
        AMR = 0x4
    }

    /// <summary>
    /// The media types.
    /// </summary>
    public enum MediaType : byte
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The mjpeg.
        /// </summary>
        Mjpeg = 1,
        /// <summary>
        /// The mpeg 4 _ i frame.
        /// </summary>
        Mpeg4_IFrame = 2,
        /// <summary>
        /// The mpeg 4 _ p frame.
        /// </summary>
        MPeg4_PFrame = 3,
        /// <summary>
        /// The audio.
        /// </summary>
        Audio = 4
    }
}
