using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// EtroVisionPlugin.cs maps it to the EVxxxx/Nxx series' event stream; no file gives the camera's event wire. The live
/// stream's RTSP session asked for its metadata track only, whose events the base hands on as its camera motion detection
/// and inputs settings ask.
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
