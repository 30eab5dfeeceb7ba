/*
 * Picks one video stream from the list the PsiaClient returns, then lets the base provider open it
 * using the selected entry's Id and Url.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

public class PsiaFrameProvider : BaseFrameProvider2
{
    public PsiaFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool SelectStream()
    {
        Client = CreateClient();

        Streams = Client.GetChannels();

        // Each channel owns two adjacent entries, with the substream first. ChannelNum 2 with a
        // main stream gives index 2*2+1 = 5. An index past the list, or a failed RTP check,
        // returns false.
        var n = SubParams.StreamType == Gardalor.StreamTypes.Substream ? 0 : 1;
        var nProfIndex = ConParams.ChannelNum * 2 + n;
        if (nProfIndex >= Streams.Count) return false;

        SelectedStream = Streams[nProfIndex];

        if (!Client.EnsureRtpTransport(SelectedStream)) return false;

        return base.SelectStream();
    }

    protected override int GetStreamId()
    {
        return SelectedStream.Id;
    }

    protected override string GetStreamPath()
    {
        return SelectedStream.Url;
    }

    protected virtual PsiaClient CreateClient()
    {
        return new PsiaClient(conParams);
    }

    protected PsiaClient Client;
    protected InputProxyChannel SelectedStream;
    protected List<InputProxyChannel> Streams;
}
