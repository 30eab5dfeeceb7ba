namespace MideDor.DevCon.IPc.Basic.RTP.Core
{
    /// <summary>
    /// Which media an RTSP session asks for, numbered as in the other drivers' RTP cores.
    /// </summary>
    public enum RtspStreamType
    {
        None = 0,
        VideoOnly = 1,
        AudioOnly = 2,
        MetadataOnly = 0x6,
        VideoAndAudio = 3,
        VideoAndMetadata = 4,
        VideoaAndAudioAndMetadata = 5
    }
}
