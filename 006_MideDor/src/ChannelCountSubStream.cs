/*
 * Treats channels beyond the device's analog channel count as dynamic channels. The count comes
 * from the model name in /PSIA/System/deviceInfo: the first hyphen followed by two digits.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Gardalor.RealTimeFrameProviding;

internal class ChannelCountSubStream : AnalogCameraStream
{
    public ChannelCountSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    private int GetChannelCount()
    {
        var channelsCountRegex = new Regex("-(?<channelsCount>\\d{2})");
        var deviceInfo = CgiRequestExecutor.ExecuteGetRequest(new HttpResponseReader(), ConParams, "/PSIA/System/deviceInfo");
        var document = XDocument.Parse(deviceInfo);
        var ns = document.Root.GetDefaultNamespace();
        var model = document.Root.Element(ns + "model").Value;
        var match = channelsCountRegex.Match(model);
        if (match.Success)
        {
            return int.Parse(match.Groups["channelsCount"].Value);
        }
        // With no such digits the count is 0, so every channel number above zero goes to the
        // dynamic provider.
        return 0;
    }

    protected override StreamingChannelProvider CreateFrameProvider()
    {
        var channelsCount = GetChannelCount();
        if (ConParams.ChannelNum > channelsCount)
        {
            // Example: a model containing -08 with channel 10 gives index 1; channel 9 gives index
            // 0.
            channelIndex = ConParams.ChannelNum - 1 - channelsCount;
        }
        if (ConParams.ChannelNum > channelsCount)
        {
            return new DynamicChannelService(ConParams, null);
        }
        return new StreamingChannelProvider(ConParams, null);
    }
}
