using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Written (EtroVisionPlugin.cs maps it to the EVxxxx/Nxx series' event stream, declared nowhere; no file
/// gives the camera's event wire): the live stream's RTSP session asked for its metadata track only, whose events the
/// base hands on as its camera motion detection and inputs settings ask.
/// </summary>
internal class ArchiveSubStream2 : LiveSubStream
{
    public ArchiveSubStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override NetworkStreamType GetStreamType()
    {
        return NetworkStreamType.MetadataOnly;
    }
}
