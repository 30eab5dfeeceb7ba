/// <summary>
/// Chooses the stream client by channel number. Channels beyond the count taken from the device
/// model go to DynamicStreamingSubStream with a rebased channelIndex, and the others go to
/// PsiaChannelProvider. Every CreateStreamClient call fetches the count from the device again.
/// </summary>
internal class ChannelCountAwareProvider : ChannelSubStreamProviderBase {
    public ChannelCountAwareProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    private int GetChannelsCount() {
        System.Text.RegularExpressions.Regex channelsCountRegex = new System.Text.RegularExpressions.Regex("-(?<channelsCount>\\d{2})");
        string response = HttpRequestExecutor.ExecuteGetRequest((ICgiCommandExecutor)new CgiWebClient(), base.ConParams, "/PSIA/System/deviceInfo");
        System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Parse(response);
        System.Xml.Linq.XNamespace ns = document.Root.GetDefaultNamespace();
        string model = document.Root.Element(ns + "model").Value;
        // The first hyphen followed by two digits gives the count, so model "AB-16XY" yields 16.
        // Without such a match the count is 0, and every channel takes the dynamic path.
        System.Text.RegularExpressions.Match match = channelsCountRegex.Match(model);
        if (match.Success) {
            return int.Parse(match.Groups["channelsCount"].Value);
        }
        return 0;
    }
    protected override PsiaChannelProvider CreateStreamClient() {
        int channelsCount = GetChannelsCount();
        if (base.ConParams.ChannelNum > channelsCount) {
            // Rebases the channel to a zero-based index past the counted channels: count 16 and
            // ChannelNum 18 give 1.
            channelIndex = base.ConParams.ChannelNum - 1 - channelsCount;
        }
        if (base.ConParams.ChannelNum > channelsCount) {
            return new DynamicStreamingSubStream(base.ConParams, null);
        }
        return new PsiaChannelProvider(base.ConParams, null);
    }
}
