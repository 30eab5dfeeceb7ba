/// <summary>
/// The H.264 stream of a FLIR AX camera (006 FlirPlugin.cs gives it the AX type's only, primary, stream) over RTSP/RTP:
/// as the D-Series' RtspStream, on the standard RTSP port 554 (the channel's port 554 when set). Nothing gives the
/// camera's media path; the plainest one its use implies is taken: /avc, the H.264 (AVC) stream, the one format the
/// type registers.
/// </summary>
internal class AltRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public AltRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/avc";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
