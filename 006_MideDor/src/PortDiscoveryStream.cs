/*
 * Provides RTSP frames after discovering the camera's RTSP port. OpenStream sets host and port
 * with 80 passed as the default, queries PortDiscovery over HTTP, replaces port with the
 * discovered RTSP port and picks the channel path from the stream type. It then hands over to the
 * base open. The receiver it creates is a SequenceStepComparer bound to the frame source.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.CameraService;
using Basic.Utils;

public class PortDiscoveryStream : RtspFrameProvider
{
    public PortDiscoveryStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        SetServerAndPort(80);

        PortDiscovery lpPortObtainer = new PortDiscovery(credentials,
                                                         ipAddress,
                                                         port);
        lpPortObtainer.LoadNetworkPorts();

        // From here port holds the RTSP port, not the HTTP port used for the query; when discovery
        // failed it is 554.
        port = lpPortObtainer.RtspPort;

        // Only video types choose a channel path; audio types leave auxiliaryText as it is.
        switch (subParams.StreamType)
        {
            case Gardalor.StreamTypes.Main:
                {
                    auxiliaryText = PortDiscovery.Channel1Path;
                    break;
                }
            case Gardalor.StreamTypes.Extra:
                {
                    auxiliaryText = PortDiscovery.Channel2Path;
                    break;
                }
        }

        return base.OpenStream(cancelToken);
    }

    protected override RtspRtpStreamBase CreateEventSource()
    {
        var session = new SequenceStepComparer();
        session.InitializeParameters(frameSource);
        return session;
    }
}
