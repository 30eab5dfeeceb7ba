using System;

namespace MideDor.DevCon.Samsung.Cameras.SNP3120.Video
{
    /// <summary>
    /// Type of media payload
    /// </summary>
    public enum Mediatype : byte
    {
        /// <summary>
        /// The video.
        /// </summary>
        Video = 0x10,
        /// <summary>
        /// The audio.
        /// </summary>
        Audio = 0x20
    }
}
