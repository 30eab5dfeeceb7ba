using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The SNP AF series' main and sub video with their sound (DevTypeRegistrar2): the SNP RTSP stream, its base path for
/// the main stream and "/1" for the sub stream, port 554 unless the channel maps it.
/// </summary>
internal class SeeComSnpAfSeekingSubStream : SeeComSnpRtspStream
{
    public SeeComSnpAfSeekingSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
}
