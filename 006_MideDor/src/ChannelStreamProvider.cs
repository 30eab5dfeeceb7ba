/*
 * Resolves the RTSP URL for a recording channel. _GetParams first loads the catalog of streaming
 * channels. ResolveUrlPath then finds the entry for the configured channel number and stream type.
 * The URL is returned only if the catalog agrees to use RTP transport for that entry, and null is
 * returned otherwise.
 */
using System;
using System.Collections.Generic;

using System.Threading;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class ChannelStreamProvider : RecordingStreamHandler {

    private List<StreamKey3> fCamerasData;

    public ChannelStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {

    }

    protected override Boolean _GetParams(CancellationToken token) {
        if (!base._GetParams(token))
            return false;
        
        // ResolveUrlPath searches this list, so it depends on _GetParams having succeeded first.
        fCamerasData = ChannelCatalog.GetStreamingChannels();

        return true;
    }

    protected override PsiaChannelClient CreateStreamConnection() {
        return new LiveStreamConnection(conParams, null);
    }

    protected override string ResolveUrlPath() {

        // Channel 3 becomes "301" for the main stream and "302" for any other stream type.
        string channelId = String.Format("{0}0{1}", base.ConParams.ChannelNum, subParams.StreamType == StreamTypes.MainStream ? 1 : 2);

        currentStream = fCamerasData.Find(item => item.ChannelId == channelId);
        if (currentStream == null) {
            return null;
        }

        controlPort = currentStream.StreamType;

        if (ChannelCatalog.EnsureRtpTransport(currentStream)) {
            return currentStream.Url;
        }

        return null;
    }
}
