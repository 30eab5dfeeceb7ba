using System;

namespace MideDor.DevCon.Vidigi.Basic.Video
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
        /// The _8 k.
        /// </summary>
        _8K = 0,
        /// <summary>
        /// The _1 6 k.
        /// </summary>
        _16K = 1,
        /// <summary>
        /// The _2 2_5 k.
        /// </summary>
        _22_5K = 2,
        /// <summary>
        /// The _3 2 k.
        /// </summary>
        _32K = 3,
        /// <summary>
        /// The _4 4_1 k.
        /// </summary>
        _44_1K = 4,
        /// <summary>
        /// The _4 8 k.
        /// </summary>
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
        IMA_ADPCM = 5,
        /// <summary>
        /// The g 726 k 24.
        /// </summary>
        G72624K = 7,
        /// <summary>
        /// The g 726 k 32.
        /// </summary>
        G72632K = 8
    }

    /// <summary>
    /// The uc data type.
    /// </summary>
    public enum ucDataType : byte
    {
        /// <summary>
        /// The system.
        /// </summary>
        System = 0,
        /// <summary>
        /// The mpeg 4_i frame.
        /// </summary>
        Mpeg4_IFrame = 1,
        /// <summary>
        /// The mpeg 4_p frame.
        /// </summary>
        Mpeg4_PFrame = 2,
        /// <summary>
        /// The mpeg 4_b frame.
        /// </summary>
        Mpeg4_BFrame = 3,
        /// <summary>
        /// The mjpeg.
        /// </summary>
        Mjpeg = 4,
        /// <summary>
        /// The audio.
        /// </summary>
        Audio = 5,
        /// <summary>
        /// The motion.
        /// </summary>
        Motion = 6,
        /// <summary>
        /// The alarm.
        /// </summary>
        Alarm = 7,
        /// <summary>
        /// The videoloss.
        /// </summary>
        Videoloss = 8,
        /// <summary>
        /// The online.
        /// </summary>
        Online = 9,
        /// <summary>
        /// The dvr.
        /// </summary>
        Dvr = 10,
        /// <summary>
        /// The chatting.
        /// </summary>
        Chatting = 11,
        /// <summary>
        /// The backup.
        /// </summary>
        Backup = 12,
        /// <summary>
        /// The command.
        /// </summary>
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
