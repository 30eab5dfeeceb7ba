using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Gardalor;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Extensions;

/// <summary>
/// "MideDor" cameras stream configurator.
/// </summary>
public class CameraVideoConfigurator
{
    #region Nested types

    /// <summary>
    /// Resolution and frame rate.
    /// </summary>
    class VideoMode
    {
        #region Properties

        #region Resolution

        /// <summary>
        /// Resolution.
        /// </summary>
        public readonly Resolution Resolution;

        #endregion

        /// <summary>
        /// Frame rate.
        /// </summary>
        public int FrameRate;

        #endregion

        #region Constructor

        /// <summary>
        /// VideoMode constructor.
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="frameRate">Frame rate</param>
        public VideoMode(int width, int height, int frameRate)
        {
            Resolution = new Resolution(width, height);
            FrameRate = frameRate;
        }

        /// <summary>
        /// VideoMode constructor.
        /// </summary>
        /// <param name="resolution">Resolution</param>
        /// <param name="frameRate">Frame rate</param>
        public VideoMode(Resolution resolution, int frameRate)
        {
            Resolution = resolution;
            FrameRate = frameRate;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return Resolution.Width + "x" + Resolution.Height + "x" +
                   FrameRate;
        }

        #endregion
    }

    #endregion

    #region Consts

    /// <summary>
    /// Frame rate written to the secondary stream when the first encode update after a capture mode
    /// change reports no success, before that update is retried once.
    /// </summary>
    private const int FallbackSecondaryFrameRate = 12;

    /// <summary>
    /// Video resolution GET/POST API method.
    /// </summary>
    private const string VideoInModeMethod = "/LAPI/V1.0/Channel/0/Media/VideoInMode";

    /// <summary>
    /// Video resolution POST request body.
    /// </summary>
    private const string VideoInModeBody =
        "Json={{ \"Resolution\": {{ \"Width\": {0}, \"Height\": {1} }}, \"FrameRate\": {2} }}";

    /// <summary>
    /// Video encoding GET/POST API method.
    /// </summary>
    private const string VideoEncodeMethod = "/LAPI/V1.0/Channel/0/Media/VideoEncode";

    /// <summary>
    /// Video encoding POST request body.
    /// </summary>
    private const string VideoEncodeBody =
        "Json={{\"StreamNum\":3,\"VideoEncoderCfg\":[{{\"StreamID\":0,\"VideoStreamCfg\":{{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{{\"Width\":{0},\"Height\":{1}}},\"BitRate\":5120,\"FrameRate\":{2},\"GopType\":0,\"IInterval\":60,\"Quality\":5,\"EncMode\":1,\"SmoothValue\":5}}}},{{\"StreamID\":1,\"VideoStreamCfg\":{{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{{\"Width\":{3},\"Height\":{4}}},\"BitRate\":2048,\"FrameRate\":{5},\"GopType\":0,\"IInterval\":50,\"Quality\":5,\"EncMode\":1,\"SmoothValue\":5}}}},{{\"StreamID\":2,\"VideoStreamCfg\":{{\"IsEnable\":0,\"EncodeFmt\":6,\"Resolution\":{{\"Width\":352,\"Height\":288}},\"BitRate\":512,\"FrameRate\":15,\"GopType\":0,\"IInterval\":50,\"Quality\":5,\"EncMode\":1,\"SmoothValue\":5}}}}]}}";

    #endregion

    #region Regular expressions (static)

    /// <summary>
    /// Video stream parameters regular expression.
    /// </summary>
    private static readonly Regex VideoStreamRegex =
        new Regex(
            "((?<enabled>(?<=IsEnable\":\\s)\\d(?=,)).*?)?(?<width>(?<=Width\":\\s)\\d+(?=,)).*?(?<height>(?<=Height\":\\s)\\d+).*?(?<fps>(?<=FrameRate\":\\s)\\d+)",
            RegexOptions.Singleline);

    /// <summary>
    /// Stream resolution regular expression.
    /// </summary>
    private static readonly Regex ResolutionRegex = new Regex(@"(?<width>\d+)\*(?<height>\d+)(\*(?<fps>\d+))?");

    #endregion

    #region Fields (readonly)

    private static readonly CgiWebClient _requestSender = new CgiWebClient();

    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;

    #endregion

    #region Constructor

    /// <summary>
    /// CameraVideoConfigurator constructor.
    /// </summary>
    /// <param name="conParams">Connection parameters.</param>
    /// <param name="subParams">Sub-stream parameters.</param>
    public CameraVideoConfigurator(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _conParams = conParams;
        _subParams = subParams;
    }

    #endregion

    #region Methods (public)

    /// <summary>
    /// Configures video stream.
    /// </summary>
    public void ApplyVideoSettings()
    {
        XDocument caps = GetCapabilities();
        var encBySource = ParseSourceModes(caps);
        var encByProfile = GetEncodeModes();

        // Only the first two parsed profiles are used; the third stream is always written back
        // disabled at a fixed resolution by VideoEncodeBody.
        VideoMode firstEnc = encByProfile[0];
        VideoMode secondEnc = encByProfile[1];

        VideoMode foundMode;
        // The primary stream picks from the capture modes in VinMode, while the secondary picks
        // from the encoder resolution list, whose frame rates are all 0.
        if (_subParams.StreamType == StreamTypes.Primary)
        {
            foundMode = GetPreferredMode(encBySource, firstEnc);
            firstEnc = foundMode;
        }
        else
        {
            var resByCamCmd = ParseStreamResolutions(caps);
            foundMode = GetPreferredMode(resByCamCmd, secondEnc);
            secondEnc = foundMode;
        }

        bool changeCaptureMode = false;
        if (_subParams.StreamType == StreamTypes.Primary)
        {
            VideoMode camVideoMode = GetVideoInMode();
            Resolution camVideoResolution = camVideoMode.Resolution;

            Resolution newCamVideoResolution = foundMode.Resolution;
            // The capture mode is rewritten when the resolution differs or the requested frame
            // rate is equal to or above the current one. An equal frame rate at the same
            // resolution still triggers a write.
            changeCaptureMode = newCamVideoResolution.Width != camVideoResolution.Width ||
                                newCamVideoResolution.Height != camVideoResolution.Height ||
                                foundMode.FrameRate >= camVideoMode.FrameRate;

            if (changeCaptureMode)
            {
                // Only capture modes at least as wide as the target and at least as fast as the
                // requested frame rate are candidates. If none qualify, FindClosest indexes an
                // empty list and throws.
                VideoMode possibleMode1 = FindClosest(
                    (from x in encBySource
                     where x.Resolution.Width >= newCamVideoResolution.Width &&
                           x.FrameRate >= foundMode.FrameRate
                     select x).ToList(), newCamVideoResolution);
                // Throws when the camera does not answer with "succeed", so the encode settings
                // are not sent after a failed capture change.
                SetVideoInMode(possibleMode1);
            }
        }

        // Both streams are always sent together because the request body carries every stream. The
        // stream that was not selected keeps the values read from the camera.
        bool somethingChanged = SetEncodeModes(firstEnc, secondEnc);

        // A capture change can leave the secondary frame rate above what the new mode allows. The
        // retry lowers it to FallbackSecondaryFrameRate, and its result is not checked.
        if (changeCaptureMode && !somethingChanged)
        {
            secondEnc.FrameRate = FallbackSecondaryFrameRate;
            SetEncodeModes(firstEnc, secondEnc);
        }
    }

    #endregion

    #region Methods (private)

    /// <summary>
    /// Gets new preferred resolution using sub-stream parameters.
    /// </summary>
    /// <param name="availableResolutions">Available stream's resolutions.</param>
    /// <param name="oldEnc">Old resolution.</param>
    /// <returns>Found mode.</returns>
    private VideoMode GetPreferredMode(List<VideoMode> availableResolutions,
        VideoMode oldEnc)
    {
        Resolution newResolution = oldEnc.Resolution;
        int newFrameRate = oldEnc.FrameRate;
        // The resolution is snapped to a supported one only when the user overrides it. Otherwise
        // the camera's current resolution is kept unchanged.
        if (!_subParams.IsUsingCamResolutionSetting)
        {
            VideoMode possibleMode =
                FindClosest(availableResolutions, new Resolution(_subParams.VideoResolution.Width, _subParams.VideoResolution.Height));
            newResolution = possibleMode.Resolution;
        }
        if (!_subParams.IsUsingCamFrameRateSetting)
            newFrameRate = _subParams.LiveFrameRate;
        var possibleMode1 = new VideoMode(newResolution, newFrameRate);
        return possibleMode1;
    }

    /// <summary>
    /// Gets camera capabilities.
    /// </summary>
    /// <returns>Device capabilities desription file data.</returns>
    private XDocument GetCapabilities()
    {
        const string method = "/device_cap.xml";
        string responseContent = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, method);
        XDocument xDoc = XDocument.Parse(responseContent);
        // Parse already throws on malformed XML. This check covers a document that parses but has
        // no root.
        if (xDoc.Root == null)
        {
            throw new ParsingException("Cannot get camera's capabilities");
        }
        return xDoc;
    }

    /// <summary>
    /// Parses camera's capabilities for supported resolutions and FPSs.
    /// </summary>
    /// <param name="doc">Capabilities description file.</param>
    /// <returns>Supported resolutions and FPSs.</returns>
    private List<VideoMode> ParseSourceModes(XDocument doc)
    {
        var encBySource = new List<VideoMode>();
        XNamespace nameSpace = doc.Root.GetDefaultNamespace();
        // Only the first VinMode element is read. It is expected to hold entries such as
        // "1920*1080*30", so a missing element throws from First().
        string configs = doc.Root.Descendants(nameSpace + "VinMode").First().Value;
        MatchCollection matches = ResolutionRegex.Matches(configs);
        foreach (Match m in matches)
        {
            int w = int.Parse(m.Groups["width"].Value);
            int h = int.Parse(m.Groups["height"].Value);
            // Here fps is parsed unconditionally although the regex makes it optional. An entry
            // such as "1280*720" without a frame rate makes int.Parse throw.
            int fps = int.Parse(m.Groups["fps"].Value);
            var enc = new VideoMode(w, h, fps);
            encBySource.Add(enc);
        }
        return encBySource;
    }

    /// <summary>
    /// Parses camera's capabilities for supported resolutions.
    /// </summary>
    /// <param name="doc">Capabilities description file.</param>
    /// <returns>Supported resolutions.</returns>
    private List<VideoMode> ParseStreamResolutions(XDocument doc)
    {
        var encByCmd = new List<VideoMode>();

        XNamespace nameSpace = doc.Root.GetDefaultNamespace();
        // Resolution1 is preferred; the plain Resolution element is the fallback when no
        // Resolution1 exists. If neither exists, First() throws.
        var resElements = doc.Root.Descendants(nameSpace + "Resolution1").ToList();
        if (resElements.Count == 0)
        {
            resElements = doc.Root.Descendants(nameSpace + "Resolution").ToList();
        }
        string configs = resElements.First().Value;
        MatchCollection matches = ResolutionRegex.Matches(configs);
        foreach (Match m in matches)
        {
            int w = int.Parse(m.Groups["width"].Value);
            int h = int.Parse(m.Groups["height"].Value);
            // These entries carry no frame rate, which is why GetPreferredMode takes the frame
            // rate from the current profile or the user setting instead.
            int fps = 0;
            var enc = new VideoMode(w, h, fps);
            encByCmd.Add(enc);
        }
        return encByCmd;
    }

    /// <summary>
    /// Gets resolution and frame rate of sub-stream.
    /// </summary>
    /// <returns>Array  with size of 2.
    /// First element is primary sub-stream resolution and frame rate, second element is secondary.</returns>
    private VideoMode[] GetEncodeModes()
    {
        var encs = new VideoMode[2];

        string response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, VideoEncodeMethod);
        // VideoStreamRegex expects a space after each colon, as in "Width": 1920, so a compact
        // JSON reply would not match.
        MatchCollection matches = VideoStreamRegex.Matches(response);

        for (int i = 0; i < 2; i++)
        {
            // Throws when the reply holds fewer than two stream entries.
            Match profile = matches[i];
            int w = int.Parse(profile.Groups["width"].Value);
            int h = int.Parse(profile.Groups["height"].Value);
            int fps = int.Parse(profile.Groups["fps"].Value);
            var enc = new VideoMode(w, h, fps);
            encs[i] = enc;
        }

        return encs;
    }

    /// <summary>
    /// Gets resolution and frame rate of video stream.
    /// </summary>
    /// <returns>Resolution and frame rate of video stream.</returns>
    private VideoMode GetVideoInMode()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, VideoInModeMethod);
        // This reply has no IsEnable field, so the optional enabled group stays empty and only
        // width, height and fps are used.
        Match m = VideoStreamRegex.Match(response);
        int w = int.Parse(m.Groups["width"].Value);
        int h = int.Parse(m.Groups["height"].Value);
        int fps = int.Parse(m.Groups["fps"].Value);

        var enc = new VideoMode(w, h, fps);
        return enc;
    }

    /// <summary>
    /// Sets resolution and frame rate for stream.
    /// </summary>
    /// <param name="command">Resolution and frame rate for first sub-stream.</param>
    /// <param name="profile">Resolution and frame rate for second sub-stream.</param>
    /// <returns>true, when stream resolution and frame rate changed.</returns>
    private bool SetEncodeModes(VideoMode command,
        VideoMode profile)
    {
        string data =
            string.Format(VideoEncodeBody, command.Resolution.Width, command.Resolution.Height, command.FrameRate,
            profile.Resolution.Width, profile.Resolution.Height, profile.FrameRate);
        // Exceptions from building the request are not caught, unlike failures while sending it.
        var srv = new CgiRequest2(_conParams, VideoEncodeMethod);
        WebRequest sendRequest = WebRequestFactory.CreatePostRequest(srv);
        var requestBody = new RequestBody(data);
        try
        {
            string response = _requestSender.SendRequest(sendRequest, requestBody, null, null);
            // Success is detected by a case-insensitive "succeed" anywhere in the reply.
            // Exceptions are logged and reported as false so the caller can retry.
            if (IntParser.ContainsIgnoreCase(response, "succeed"))
                return true;
        }
        catch (Exception x)
        {
            Logger.WriteExceptionInfo(x, "Cannot change video parameters to " + command + " | " + profile);
        }
        return false;
    }

    /// <summary>
    /// Sets video stream resolution and frame rate.
    /// </summary>
    /// <param name="res">Sub-stream resolution and frame rate.</param>
    /// <exception cref="Exception">Throws if cannot change camera resolution.</exception>
    private void SetVideoInMode(VideoMode res)
    {
        string data = string.Format(VideoInModeBody, res.Resolution.Width,
                                    res.Resolution.Height, res.FrameRate);
        var serv = new CgiRequest2(_conParams, VideoInModeMethod);
        WebRequest request = WebRequestFactory.CreatePostRequest(serv);
        var reqBody = new RequestBody(data);
        string response = _requestSender.SendRequest(request, reqBody, null, null);
        if (!IntParser.ContainsIgnoreCase(response, "succeed"))
            throw new Exception("Cannot change capture mode of camera to " + res);
    }

    /// <summary>
    /// Find alternative values.
    /// </summary>
    /// <param name="resolutions">Available resolutions.</param>
    /// <param name="preferred">Preferred resolution.</param>
    /// <returns>Closest available mode.</returns>
    static VideoMode FindClosest(IList<VideoMode> resolutions, Resolution preferred)
    {
        // Distance is |dw| + |dh|. For a preferred 1280x720, 1280x960 scores 240 and 1920x1080
        // scores 1000. On ties the earlier entry wins because the comparison is strict.
        int foundIndex = 0;
        double foundDiff = double.MaxValue;
        for (int i = 0; i < resolutions.Count; i++)
        {
            Resolution resolution = resolutions[i].Resolution;
            double currentDiff = Math.Abs(resolution.Width - preferred.Width) +
                                 Math.Abs(resolution.Height - preferred.Height);
            if (currentDiff < foundDiff)
            {
                foundDiff = currentDiff;
                foundIndex = i;
            }
        }

        // An empty list makes this index throw, because foundIndex stays 0.
        var foundMode = resolutions[foundIndex];
        return foundMode;
    }

    #endregion
}
