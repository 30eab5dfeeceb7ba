/*
 * Reads the camera's channel configuration over HTTP and picks a streaming path and video
 * resolution for a stream type. TryGetChannelResolution downloads the settings once per call. It
 * picks channel 1 for non-extra streams and channel 2 or 3 for extra streams, then passes the text
 * to TryParseResolution. That method pulls the channel's width and height out with regular
 * expressions.
 */
using System.Text.RegularExpressions;
using Gardalor;

class StreamChannelResolver
{
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
    private readonly CgiWebClient _requestSender = new CgiWebClient(false);
    public StreamChannelResolver(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    /// <summary>
    /// Both values must be found, or both outputs are 0 and false is returned. For channel 2, text
    /// containing CH2.video.format.resolutionHeight=720 gives height 720. A digit run too long for
    /// int makes int.Parse throw OverflowException.
    /// </summary>
    private bool TryParseResolution(string rawConfig, int channel, out int height, out int width)
    {
        string channelName = string.Format("CH{0}", channel);
        Match heightMatch = Regex.Match(rawConfig, string.Format("(?<={0}.video.format.resolutionHeight=)(\\d+)", channelName));
        Match widthMatch = Regex.Match(rawConfig, string.Format("(?<={0}.video.format.resolutionWidth=)(\\d+)", channelName));
        if (!heightMatch.Success || !widthMatch.Success)
        {
            height = 0;
            width = 0;
            return false;
        }

        height = int.Parse(heightMatch.Value);
        width = int.Parse(widthMatch.Value);
        return true;
    }

    /// <summary>
    /// Gets stream info of the camera.
    /// </summary>
    /// <param name="streamType">The stream type.</param>
    /// <param name="mediaStreamInfo">The media stream info.</param>
    /// <param name="height">The video resolution height.</param>
    /// <param name="width">The video resolution width.</param>
    /// <returns>
    /// True when the resolution of the chosen channel was read; otherwise false.
    /// </returns>
    public bool TryGetChannelResolution(StreamTypes streamType, out string mediaStreamInfo, out int height, out int width)
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/cgi-bin/channels.cgi?action=get"));
        string response = _requestSender.DownloadString(request, null, null, null);

        // A null or empty reply returns false with a null path and zero size, before any channel
        // is chosen.
        if (string.IsNullOrEmpty(response))
        {
            mediaStreamInfo = null;
            height = 0;
            width = 0;
            return false;
        }

        // Extra uses channel 2 when the text contains CH2.enabled=1 and falls back to channel 3
        // otherwise; any other stream type uses channel 1.
        if (streamType == StreamTypes.Extra)
        {
            if (Regex.IsMatch(response, "CH2.enabled=1"))
            {
                mediaStreamInfo = "/stream/bidirect/channel2";
                return TryParseResolution(response, 2, out height, out width);
            }
            else
            {
                mediaStreamInfo = "/stream/bidirect/channel3";
                return TryParseResolution(response, 3, out height, out width);
            }
        }
        else
        {
            // The path is set even when parsing the resolution then fails, so callers must check
            // the return value before using the size.
            mediaStreamInfo = "/stream/bidirect/channel1";
            return TryParseResolution(response, 1, out height, out width);
        }
    }
}
