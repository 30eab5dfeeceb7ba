/*
 * Opens an RTSP camera stream whose path and port come from PSIA streaming channels. PrepareStream
 * creates a streaming client and loads its channel list. GetStreamPath picks channel 0 for the
 * main stream or channel 1 for the sub stream, stores it and turns on RTP over TCP for it. GetPort
 * reads the port from that stored channel. ReleaseResources clears the client's cache.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class PsiaStreamProvider : CameraStreamBase
{
    protected PsiaStreamingClient channelHelper;
    /// <summary>
    /// Set by GetStreamPath; GetPort dereferences it, so it must be chosen before the port is asked
    /// for.
    /// </summary>
    protected PsiaStreamingChannel streamingChannel;

    public PsiaStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override int GetPort()
    {
        return streamingChannel.RtspPort;
    }

    protected override string GetStreamPath()
    {
        // Main takes the first channel and returns null if none exist. Sub with fewer
        // than two channels returns null.
        if (subParams.StreamType == StreamTypes.Main)
        {
            if (channelHelper.Channels.Count > 0)
            {
                streamingChannel = channelHelper.Channels[0];
            }
            else
            {
                return null;
            }
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            if (channelHelper.Channels.Count > 1)
            {
                streamingChannel = channelHelper.Channels[1];
            }
            else
            {
                return null;
            }
        }

        // A path is returned only if RTP over TCP is enabled for the chosen channel; otherwise
        // null is returned.
        if (channelHelper.EnableRtpOverTcp(streamingChannel))
        {
            return streamingChannel.StreamPath;
        }
        return null;
    }

    protected override bool PrepareStream()
    {
        channelHelper = CreateChannelHelper();
        // If the channel list cannot be loaded, false is returned and the base preparation never
        // runs.
        if (!channelHelper.LoadChannels())
        {
            return false;
        }
        return base.PrepareStream();
    }

    /// <summary>
    /// Virtual, so a derived provider can supply a different streaming client.
    /// </summary>
    protected virtual PsiaStreamingClient CreateChannelHelper()
    {
        return new PsiaStreamingClient(conParams);
    }

    protected override void ReleaseResources()
    {
        if (channelHelper != null)
        {
            channelHelper.ClearCache();
            channelHelper = null;
        }
        base.ReleaseResources();
    }
}
