/*
 * Queries a camera over its HTTP CGI interface for the RTSP port and the list of video profiles,
 * and parses the text responses with regular expressions. Each public call issues one GET request
 * through the stored command executor and connection parameters; nothing is cached between calls.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor.Config;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;

internal class HanwhaCgiClient
    {
        /// <summary>
        /// Takes the first "Port=" followed by digits found anywhere in the response.
        /// </summary>
        private static readonly Regex _rtspPortRegex = new Regex(@"Port=(?<port>\d+)");

        /// <summary>
        /// Singleline lets the lazy .*? gaps run across line breaks, so one match spans a profile's
        /// Name, EncodingType and Resolution lines. For example, Channel.0.Profile.2.Name=P2 ...
        /// EncodingType=H264 ... Resolution=1920x1080 yields channel 0, profile 2, name P2, format
        /// H264 and a 1920 by 1080 resolution.
        /// </summary>
        private static readonly Regex _videoProfileRegex = new Regex(@"Channel.(?<channel>\d+).Profile.(?<number>\d+).Name=(?<name>\S+).*?EncodingType=(?<format>\S*).*?Resolution=(?<width>\d*)x(?<height>\d*)", RegexOptions.Singleline);

        private readonly CgiCommandExecutor _cgiCommandExecutor;
        private readonly ConnectionParameters _conParams;

/// <summary>
/// A caller may pass its own executor; otherwise one is created by CgiCommandExecutorFactory.
/// </summary>
public HanwhaCgiClient(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
        {
            _cgiCommandExecutor = cgiCommandExecutor ?? CgiCommandExecutorFactory.Create();
            _conParams = conParams;
        }

        public int GetRtspPort()
        {
            var responseData = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, _conParams, "/stw-cgi/network.cgi?msubmenu=rtsp&action=view");

            // A null or empty response and a response without a port both log an error and return
            // 554 rather than throwing.
            if (string.IsNullOrEmpty(responseData)) {
                Logger.LogError("Failed to request RTSP-port", "{CC19E606-6A5E-48B9-8DF9-8A893F782100}");
                return 554;
            }

            var match = _rtspPortRegex.Match(responseData);
            if (!match.Success) {
                Logger.LogError("Failed to parse RTSP-port", "{4B48B0B3-5125-4B81-8824-2ABA96E4576E}");
                return 554;
            }

            // A digit run too long for an int makes int.Parse throw an OverflowException here.
            var port = int.Parse(match.Groups["port"].Value);
            return port;
        }

        public List<VideoProfile> GetVideoProfiles()
        {
            var responseData = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, _conParams, "/stw-cgi/media.cgi?msubmenu=videoprofile&action=view");
            var profilesList = ParseVideoProfiles(responseData);
            return profilesList;
        }

        private List<VideoProfile> ParseVideoProfiles(string b)
        {
            var vp_List = new List<VideoProfile>();

            // A null or empty response yields an empty list. VideoProfileUriBuilder later turns
            // that empty list into a channel-not-found exception.
            if (string.IsNullOrEmpty(b)) {
                return vp_List;
            }

            var matches = _videoProfileRegex.Matches(b);

            foreach (Match cur_match in matches) {
                if (cur_match.Success) {
                    var chanNum = int.Parse(cur_match.Groups["channel"].Value);
                    var profNum = int.Parse(cur_match.Groups["number"].Value);
                    var profName = cur_match.Groups["name"].Value;
                    var videoFormat = ParseVideoFormat(cur_match.Groups["format"].Value);

                    // Width and height are matched with \d*, so an empty value can reach int.Parse
                    // and throw a FormatException.
                    var width = int.Parse(cur_match.Groups["width"].Value);
                    var height = int.Parse(cur_match.Groups["height"].Value);
                    var resolution = new Resolution(width, height);

                    var cur_vp = new VideoProfile(chanNum, profNum, profName, videoFormat, resolution);
                    vp_List.Add(cur_vp);
                }
            }

            return vp_List;
        }

        static VideoStreamFormats ParseVideoFormat(string format)
        {
            // Matching is case-insensitive, so "h264" maps to H264. Any other encoding, including
            // an empty one, becomes None, and such profiles drop out when profiles are later
            // filtered by format.
            switch (format.ToUpperInvariant()) {
                case "MJPEG":
                    return VideoStreamFormats.MJpeg;
                case "H264":
                    return VideoStreamFormats.H264;
                case "H265":
                    return VideoStreamFormats.H265;
                default:
                    return VideoStreamFormats.None;
            }
        }
    }
