/*
 * Two providers for one device family use the same DynamicStreamingSubStream client, built from
 * the connection parameters. The live provider fetches the device's streaming channels while
 * opening. The base then calls GetMediaPath, which picks the matching channel and takes its number
 * as the port. It returns the channel's label as the path only when the channel uses TCP
 * transport. The archive provider only supplies this client type to ForwardArchiveStream.
 */
#region [ 0840 архив ]

internal class ChannelStreamProvider: PsiaStreamProvider
{
    private System.Collections.Generic.List<ChannelReference> channels;

    public ChannelStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams): base(conParams, subParams)
    {

    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        // The channel list is loaded before the base opens: the built base (RtspFrameProvider) reads GetMediaPath there.
        StreamClient = CreateStreamClient();
        this.channels = StreamClient.GetStreamingChannels();

        return base.OpenStream(b);
    }

    protected override PsiaChannelProvider CreateStreamClient()
    {
        return new DynamicStreamingSubStream(this.conParams, null);
    }

    protected override string GetMediaPath()
    {
        // The id is the channel number, a literal 0, then 1 for Main or 2 for any other stream
        // type: channel 3 main gives "301", and channel 12 sub gives "1202".
        var strChannelId = string.Format("{0}0{1}", base.ConParams.ChannelNum, this.subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2);

        // This needs channels filled by OpenStream. When no id matches, ChannelInfo is null and no
        // path is returned.
        this.ChannelInfo = this.channels.Find((b) => b.ChannelId == strChannelId);

        if (this.ChannelInfo == null)
        {
            return null;
        }

        this.port = this.ChannelInfo.ChannelNumber;

        if (StreamClient.IsChannelUsingTcpTransportType(this.ChannelInfo))
        {
            return this.ChannelInfo.ChannelLabel;
        }

        // A non-TCP channel still leaves ChannelInfo and port set, but yields no path.
        return null;
    }
}

#endregion

#region [ 0840 архив, через пакет ]

internal class ArchiveChannelStreamProvider: ForwardArchiveStream
{
    public ArchiveChannelStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams): base(conParams, archiveSubParams)
    {

    }

    protected override PsiaChannelProvider CreateStreamInfo()
    {
        return new DynamicStreamingSubStream(this.conParams, null);
    }
}

#endregion
