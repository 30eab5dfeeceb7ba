using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The metadata stream of an ISAPI channel (the event slot of 006 CameraRegistrar.2.cs, which names only its type): the
/// channel's RTSP stream taken through the ISAPI channel provider with its metadata track alone, whose motion alerts the
/// built RTSP provider passes on while the camera's motion detection is on. No file gives another wire format.
/// </summary>
internal class VeldeDorMetadataChannel : PsiaStreamProvider
{
    public VeldeDorMetadataChannel(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override PsiaChannelProvider CreateStreamClient()
    {
        return new IsapiBaseProvider(ConParams, null);
    }

    protected override NetworkStreamType GetStreamType()
    {
        return NetworkStreamType.MetadataOnly;
    }
}
