/*
 * Opens an RTSP stream for a PSIA camera. OpenStream first looks up the streaming channel that
 * matches the requested stream type and stores the result in ChannelInfo. GetTcpPort and
 * GetMediaPath then answer from that stored channel. When no channel matches, a throttled error is
 * logged and opening fails.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

public class PsiaStreamProvider : RtspFrameProvider
{
    protected PsiaChannelProvider StreamClient;
    protected ChannelReference ChannelInfo;
    public PsiaStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        StreamClient = CreateStreamClient();
        // Fills ChannelInfo, which GetTcpPort and GetMediaPath read afterwards.
        var suppStreamImfo = StreamClient.TryGetStreamingChannel(subParams.StreamType, out ChannelInfo);


        if (suppStreamImfo)
        {
            // The base resolution runs only after the RTP/TCP check succeeds, as && short-circuits.
            return StreamClient.IsChannelUsingTcpTransportType(ChannelInfo) && base.OpenStream(ct);
        }
        var strType = subParams.StreamType.ToString();
        authenticationLog.ThrottledError("Error of searching channel. {CB2885F5-337A-4D5B-9478-2BDDFC506870}",
            string.Format("Couldn't find the required streaming channel for channel number {0} and for stream type \"{1}\"", conParams.ChannelNum, strType),
            false);
        return false;
    }

    protected override int GetTcpPort()
    {
        // The port handed to the base is the ChannelNumber of the matched channel.
        return ChannelInfo.ChannelNumber;
    }

    protected override string GetMediaPath()
    {
        return ChannelInfo.ChannelLabel;
    }

    /// <summary>
    /// Virtual so that a subclass can supply its own channel provider; each OpenStream creates a
    /// new one.
    /// </summary>
    protected virtual PsiaChannelProvider CreateStreamClient()
    {
        return new PsiaChannelProvider(conParams, CgiCommandExecutorFactory.Create());
    }

}
