using System;

namespace MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video
{
    /// <summary>
    /// The vdg stream types.
    /// </summary>
    public enum VdgStreamType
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

    /// <summary>
    /// The uc audio rate.
    /// </summary>
    public enum ucAudioRate : byte
    {
        /// <summary>
        /// The byte holds an index, not a sample rate. For example, _44_1K is stored as 4, and _48K
        /// as 5. Convert the index to hertz before using it as a rate. Keep the order, because the
        /// numbers are fixed.
        /// </summary>
        _8K = 0,
        _16K = 1,
        _22_5K = 2,
        _32K = 3,
        _44_1K = 4,
        _48K = 5
    }

    /// <summary>
    /// Type of audio codec.
    /// </summary>
    public enum ucAudioType : byte
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The pcm.
        /// </summary>
        PCM = 1,
        /// <summary>
        /// The g 711u.
        /// </summary>
        G711U = 2,
        /// <summary>
        /// The m s_ adpcm.
        /// </summary>
        MS_ADPCM = 4,
        /// <summary>
        /// The im a_ adpcm.
        /// </summary>
        IMA_ADPCM = 5
    }

    /// <summary>
    /// The uc data type.
    /// </summary>
    public enum ucDataType : byte
    {
        /// <summary>
        /// This byte says what kind of payload follows. Codes 1 to 5 name video frames and audio.
        /// Codes 0 and 6 to 13 name system, event and control packets. Do not change these values,
        /// because they must match the data stream.
        /// </summary>
        System = 0,
        Mpeg4_IFrame = 1,
        Mpeg4_PFrame = 2,
        Mpeg4_BFrame = 3,
        Mjpeg = 4,
        Audio = 5,
        Motion = 6,
        Alarm = 7,
        Videoloss = 8,
        Online = 9,
        Dvr = 10,
        Chatting = 11,
        Backup = 12,
        Command = 13
    }

    /// <summary>
    /// Type of video codec.
    /// </summary>
    public enum ucVideoType : byte
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The mpeg 4.
        /// </summary>
        Mpeg4 = 1,
        /// <summary>
        /// The mjpeg.
        /// </summary>
        Mjpeg = 2,
        /// <summary>
        /// The h 2 64.
        /// </summary>
        H264 = 3
    }
}
