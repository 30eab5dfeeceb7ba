/// <summary>
/// Lists streaming channels from the ISAPI InputProxy channel list and turns each channel id into a
/// main and a sub stream reference. When the request returns nothing or yields no ids, the
/// inherited listing is used instead. ParseChannels and CreateChannelReference are static helpers
/// that work only on the response text and the streaming URL.
/// </summary>
internal class IsapiChannelProvider : IsapiBaseProvider {
    public IsapiChannelProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, CgiWebClient cgiCommandExecutor = null) : base(conParams, cgiCommandExecutor) {
    }
    public override System.Collections.Generic.List<ChannelReference> GetStreamingChannels() {
        string response;
        // The request runs inside a HashLock keyed on the device address, and the lock is released
        // before parsing.
        using (new Basic.Utils.Threading.HashLock<string>(ConParams.Address)) {
            response = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, "/ISAPI/ContentMgmt/InputProxy/channels");
        }
        if (string.IsNullOrEmpty(response)) {
            return base.GetStreamingChannels();
        }
        System.Collections.Generic.List<ChannelReference> channels = ParseChannels(response, StreamingChannelsUrl);
        if (channels.Count == 0) {
            return base.GetStreamingChannels();
        }
        return channels;
    }
    private static System.Collections.Generic.List<ChannelReference> ParseChannels(string response, string streamingUrl) {
        System.Collections.Generic.List<ChannelReference> channels = new System.Collections.Generic.List<ChannelReference>();
        // Every <id>digits</id> element anywhere in the response counts, matched without regard to
        // case.
        System.Text.RegularExpressions.MatchCollection matches = ChannelIdRegex.Matches(response);
        foreach (System.Text.RegularExpressions.Match match in matches) {
            string channelIdText = match.Groups["channelId"].Value;
            int channelId = int.Parse(channelIdText);
            // Stream ids append "01" and "02" to the id text, so id 3 gives "301" and "302". The
            // list holds two references per id, in response order.
            string mainStreamId = channelIdText + "01";
            string subStreamId = channelIdText + "02";
            ChannelReference mainStream = CreateChannelReference(mainStreamId, channelId, streamingUrl);
            ChannelReference subStream = CreateChannelReference(subStreamId, channelId, streamingUrl);
            channels.Add(mainStream);
            channels.Add(subStream);
        }
        return channels;
    }
    private static ChannelReference CreateChannelReference(string streamId, int channelId, string streamingUrl) {
        string url = streamingUrl + "/" + streamId;
        // Each reference uses port 554, the URL StreamingChannelsUrl/streamId, the RtpTcpTransport
        // token and the parsed id as its channel number.
        return new ChannelReference(554, streamId, url, new System.Nullable<int>(channelId)){Token = RtpTcpTransport};
    }
    private static readonly System.Text.RegularExpressions.Regex ChannelIdRegex = new System.Text.RegularExpressions.Regex("<id>(?<channelId>\\d+)</id>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
}
