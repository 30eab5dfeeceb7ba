/*
 * Downloads the device's channel list over HTTP on each call, picks a bidirectional stream path
 * for the requested stream type, and reads that channel's height and width out of the returned
 * text. TryGetStreamPath makes the request and chooses the channel, then hands the text to
 * TryParseResolution, which uses lookbehind regexes keyed on the channel prefix. The only state is
 * the connection parameters and a web client that lives as long as the instance.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Exceptions;
using StreamHelpers;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;
using StreamTypes = Gardalor.StreamTypes;


namespace CameraStreaming
{
    /// <summary>
    /// Reads the device channel list to choose a stream path and its resolution.
    /// </summary>
    internal class ChannelInfoProvider
    {
        private readonly ConnectionParameters _connectionParameters;
        private readonly CgiWebClient _httpSession = new(false);

        public ChannelInfoProvider(ConnectionParameters connectionParameters)
        {
            _connectionParameters = connectionParameters;
        }

        private bool TryParseResolution(
                 string myresult,
                 int channel,
                 out int height,
                 out int width)
        {
            // The channel number becomes the key prefix, so channel 3 searches for keys starting
            // with CH3.
            var channelName = $"CH{channel}";
            // Example: channel 2 matches text after CH2.video.format.resolutionHeight=. The dots
            // are regex wildcards.
            var heightMatch = Regex.Match(myresult, $"(?<={channelName}.video.format.resolutionHeight=)(\\d+)");
            var widthMatch = Regex.Match(myresult, $"(?<={channelName}.video.format.resolutionWidth=)(\\d+)");
            // Both values must be found; if only one matches, both outputs are still zeroed and
            // the method returns false.
            if (!heightMatch.Success || !widthMatch.Success)
            {
                height = 0;
                width = 0;
                return false;
            }

            // int.Parse throws on digit runs too large for an int.
            height = int.Parse(heightMatch.Value);
            width = int.Parse(widthMatch.Value);
            return true;
        }

        public bool TryGetStreamPath(
                 StreamTypes streamType,
                 out string query,
                 out int height,
                 out int width)
        {
            var httpWebRequest = WebRequestFactory.CreateGetRequest(
                                 new RequestSettings(
                                          _connectionParameters,
                                          "/cgi-bin/channels.cgi?action=get"));
            var text = _httpSession.DownloadString(
                       httpWebRequest);
            // A null or empty reply yields false with a null path and zero size; exceptions from
            // the download are not caught here.
            if (string.IsNullOrEmpty(text))
            {
                query = null;
                height = 0;
                width = 0;
                return false;
            }

            if (streamType == StreamTypes.Extra)
            {
                // The extra stream prefers channel 2 when it is enabled and otherwise falls back
                // to channel 3.
                if (Regex.IsMatch(text, "CH2.enabled=1"))
                {
                    // The path is set before parsing, so a false result can still carry the
                    // channel path that was chosen.
                    query = "/stream/bidirect/channel2";
                    return TryParseResolution(text, 2, out height, out width);
                }

                query = "/stream/bidirect/channel3";
                return TryParseResolution(text, 3, out height, out width);
            }

            // Every stream type other than Extra, including Main, uses channel 1.
            query = "/stream/bidirect/channel1";
            return TryParseResolution(text, 1, out height, out width);
        }
    }
}
