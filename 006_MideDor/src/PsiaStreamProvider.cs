using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// RTSP stream whose channel number and label come from the PSIA channel lookup instead of
/// connection settings.
/// </summary>
public class PsiaStreamProvider : RtspStreamBase2
{
    protected PsiaChannelProvider StreamClient;
    protected ChannelReference ChannelInfo;
    public PsiaStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    protected override bool TryResolveChannel(CancellationToken ct)
    {
        StreamClient = CreateStreamClient();
        // Fills ChannelInfo, which GetChannelNumber and GetChannelLabel read afterwards.
        var suppStreamImfo = StreamClient.TryGetStreamingChannel(SubParams.StreamType, out ChannelInfo);


        if (suppStreamImfo)
        {
            // The base resolution runs only after the HTTPS check succeeds, as && short-circuits.
            return StreamClient.CheckIsServerHttps(ChannelInfo) && base.TryResolveChannel(ct);
        }
        var strType = subParams.StreamType.ToString();
        ErrorReporter.LogError("Error of searching channel. {CB2885F5-337A-4D5B-9478-2BDDFC506870}",
            string.Format("Couldn't find the required streaming channel for channel number {0} and for stream type \"{1}\"", conParams.ChannelNum, strType),
            false);
        // No matching channel is logged and reported as failure, not thrown.
        return false;
    }

    protected override int GetChannelNumber()
    {
        return ChannelInfo.ChannelNumber;
    }

    protected override string GetChannelLabel()
    {
        return ChannelInfo.ChannelLabel;
    }

    protected virtual PsiaChannelProvider CreateStreamClient()
    {
        return new PsiaChannelProvider(conParams, CgiCommandExecutorFactory.Create());
    }

}
