namespace MideDor.DevCon.Beward.Models.B_Series.Video
{
    public enum BSeriesType
    {
        /// <summary>Протокол 2.0.1 начальной версии.</summary>
        B9Series = 0,
        /// <summary>
        /// Any model other than B9 uses this protocol value.
        /// </summary>
        B10_29_Series = 1,
        /// <summary>The K&D cameras' (006 FrameStreamClient.2.cs) later protocols: the B9's login bytes, and with
        /// B2_9xx_New the B10/29 framing (its frame descriptor).</summary>
        B9xx_New = 2,
        B2_9xx_New = 3
    }

    internal enum BewardAudioCodecType
    {
        None = 0,
        G726 = 1,
        G722 = 2,
        G711A = 3,
        ADPCM = 4,
        MP3 = 5,
        PCM = 6,
        G711U = 7,
        AAC = 8
    }

    internal enum BewardFrameType
    {
        /// <summary>
        /// These are raw frame-type codes, not a sequence. I=14, P=11, A=13.
        /// </summary>
        FrameTypeA = 0xd, // 13

        FrameTypeI = 0xe, // 14

        FrameTypeP = 0xb, // 11
    }

    /// <summary>
    /// Values 1 is skipped on purpose in the shown set. Casting 1 gives an unnamed value.
    /// </summary>
    public enum Beward_BSeries_ChannelStreamType
    {
        VideoAndAudio = 0,
        Alarm = 2,
        OutputSound = 3,
        Archive = 4,
    }
}
