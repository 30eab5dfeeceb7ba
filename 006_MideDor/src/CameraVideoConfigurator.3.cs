/*
 * Brings a camera's video settings in line with the requested stream parameters through its LAPI
 * endpoints. ApplyVideoSettings reads the supported capture modes from device_cap.xml and the
 * current encoder modes of streams 0 and 1. It then picks a new mode for whichever stream is being
 * configured. For the primary stream it may first switch the capture mode, so that the chosen
 * resolution and frame rate are available. It then posts the encoder settings of both streams
 * together, and after a capture change it retries a rejected post once with a lower secondary
 * frame rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Gardalor;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Environment;
using Basic.Exceptions;
using Basic.Device.RealTime.ErrorCompensation;
using Basic.Device.RealTime.IpDevice;
using Basic.Device.RealTime.IpDevice.Cameras;

public class CameraVideoConfigurator
{
    /// <summary>
    /// Size is fixed, but FrameRate can be changed so the fallback in ApplyVideoSettings can lower
    /// it in place. ToString gives text such as 1920x1080x25 for log and exception messages.
    /// </summary>
    private class VideoModeEntry
    {
        public readonly Resolution Size;
        public int FrameRate;

        public VideoModeEntry(int width, int height, int fps)
        {
            Size = new Resolution(width, height);
            FrameRate = fps;
        }

        public VideoModeEntry(Resolution res, int fps)
        {
            Size = res;
            FrameRate = fps;
        }

        public override string ToString()
        {
            return Size.Width + "x" + Size.Height + "x" + FrameRate;
        }
    }

    private const int FallbackSecondaryFrameRate = 12;
    private const string VideoInModeApiPath = @"/LAPI/V1.0/Channel/0/Media/VideoInMode";
    /// <summary>
    /// Doubled braces become literal braces in String.Format, so 1920, 1080 and 25 give Json={
    /// "Resolution": { "Width": 1920, "Height": 1080 }, "FrameRate": 25 }.
    /// </summary>
    private const string VideoInModeBodyFormat =
        @"Json={{ ""Resolution"": {{ ""Width"": {0}, ""Height"": {1} }}, ""FrameRate"": {2} }}";

    private const string VideoEncodeApiPath = @"/LAPI/V1.0/Channel/0/Media/VideoEncode";
    /// <summary>
    /// Rewrites all three encoder streams at once: {0}-{2} fill stream 0 and {3}-{5} fill stream 1.
    /// Bit rates, intervals and the disabled stream 2 are fixed in the text.
    /// </summary>
    private const string VideoEncodeBodyFormat = @"Json={{""StreamNum"":3,""VideoEncoderCfg"":[{{""StreamID"":0,""VideoStreamCfg"":{{""IsEnable"":1,""EncodeFmt"":6,""Resolution"":{{""Width"":{0},""Height"":{1}}},""BitRate"":5120,""FrameRate"":{2},""GopType"":0,""IInterval"":60,""Quality"":5,""EncMode"":1,""SmoothValue"":5}}}},{{""StreamID"":1,""VideoStreamCfg"":{{""IsEnable"":1,""EncodeFmt"":6,""Resolution"":{{""Width"":{3},""Height"":{4}}},""BitRate"":2048,""FrameRate"":{5},""GopType"":0,""IInterval"":50,""Quality"":5,""EncMode"":1,""SmoothValue"":5}}}},{{""StreamID"":2,""VideoStreamCfg"":{{""IsEnable"":0,""EncodeFmt"":6,""Resolution"":{{""Width"":352,""Height"":288}},""BitRate"":512,""FrameRate"":15,""GopType"":0,""IInterval"":50,""Quality"":5,""EncMode"":1,""SmoothValue"":5}}}}]}}";

    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;

    private static readonly HttpRequester _httpRequester = new HttpRequester();

    /// <summary>
    /// Each match reads one stream's width, height and frame rate in that order, each found by a
    /// lookbehind on its key followed by one whitespace character. The IsEnable capture is optional
    /// and never read. Singleline lets the lazy gaps cross line breaks, so successive matches step
    /// through successive streams.
    /// </summary>
    private static readonly Regex EncodeParamsRegex = new Regex(@"((?<enabled>(?<=IsEnable"":\s)\d(?=,)).*?)?(?<width>(?<=Width"":\s)\d+(?=,)).*?(?<height>(?<=Height"":\s)\d+).*?(?<fps>(?<=FrameRate"":\s)\d+)", RegexOptions.Singleline);
    private static readonly Regex ModeListRegex = new Regex(@"(?<width>\d+)\*(?<height>\d+)(\*(?<fps>\d+))?");
    public CameraVideoConfigurator(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _conParams = conParams;
        _subParams = subParams;
    }

    public void ApplyVideoSettings()
    {
        VideoModeEntry selectedMode;

        // Current params:
        var curDeviceCaps = GetDeviceCapabilities();
        var devParams = ParseCaptureModes(curDeviceCaps);
        var videoInParams = GetCurrentEncodeModes();

        // Index 0 is the first stream in the encoder response and index 1 is the second.
        var curLiveDev = videoInParams[0];
        var curPostDev = videoInParams[1];

        if (_subParams.StreamType == StreamTypes.Primary)
        {
            selectedMode = SelectMode(devParams, curLiveDev);
            curLiveDev = selectedMode;
        }
        else
        {
            var secondaryParams = ParseSecondaryResolutions(curDeviceCaps);

            selectedMode = SelectMode(secondaryParams, curPostDev);
            curPostDev = selectedMode;
        }

        bool needChangeLiveDev = false;
        if (_subParams.StreamType == StreamTypes.Primary)
        {
            var captureMode = GetCaptureMode();
            var targetResolution = selectedMode.Size;

            // The capture mode is changed when the resolution differs or when the chosen rate is
            // not below the capture rate. Choosing 25 against a 1920x1080 capture at 30 keeps it;
            // choosing 30 against the same capture changes it.
            needChangeLiveDev = targetResolution.Width != captureMode.Size.Width
                                || targetResolution.Height != captureMode.Size.Height
                                || selectedMode.FrameRate >= captureMode.FrameRate;

            if (needChangeLiveDev)
            {
                // Keeps only capture modes at least as wide and at least as fast as the target,
                // then takes the closest resolution among them. If none is left, FindNearest
                // throws.
                var resParams = devParams.Where(t => t.Size.Width >= targetResolution.Width && t.FrameRate >= selectedMode.FrameRate).ToList();

                var p = FindNearest(resParams, targetResolution);

                SetCaptureMode(p);
            }
        }

        var isChanged = SetEncodeModes(curLiveDev, curPostDev);

        // After a capture change, a rejected encoder post is retried once with the secondary
        // stream at 12 fps. The result of the retry is ignored.
        if (needChangeLiveDev && !isChanged)
        {
            curPostDev.FrameRate = FallbackSecondaryFrameRate;
            SetEncodeModes(curLiveDev, curPostDev);
        }

    }




    /// <summary>
    /// Starts from the camera's current mode and replaces only what the settings do not leave to
    /// the camera. The resolution becomes the supported size nearest to VideoResolution, and the
    /// frame rate becomes LiveFrameRate. Only Size is taken from the list, so the list's frame
    /// rates do not matter here.
    /// </summary>
    private VideoModeEntry SelectMode(List<VideoModeEntry> availableDevParams, VideoModeEntry initialVideoParams)
    {
        var resolution = initialVideoParams.Size;
        var fps = initialVideoParams.FrameRate;
        if (!_subParams.IsUsingCamResolutionSetting)
        {
            var nearestRes = FindNearest(availableDevParams, _subParams.VideoResolution);
            resolution = nearestRes.Size;
        }
        if (!_subParams.IsUsingCamFrameRateSetting)
        {
            fps = _subParams.LiveFrameRate;
        }
        var live = new VideoModeEntry(resolution, fps);
        return live;
    }

    private XDocument GetDeviceCapabilities()
    {
        var uri = "/device_cap.xml";
        var device_cap_xml = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, uri);
        var device_cap = XDocument.Parse(device_cap_xml);
        if (device_cap.Root == null)
        {
            throw new ParsingException("Cannot get camera's capabilities");
        }
        return device_cap;
    }

    private List<VideoModeEntry> ParseCaptureModes(XDocument device_cap)
    {
        var supportedParams = new List<VideoModeEntry>();

        var ns = device_cap.Root.GetDefaultNamespace();
        // Only the first VinMode element is read. Each of its entries must include a frame rate,
        // because Int32.Parse throws on an empty fps group.
        var devParamsXml = device_cap.Root.Descendants(ns + "VinMode").First().Value;
        var matches = ModeListRegex.Matches(devParamsXml);
        foreach (Match match in matches)
        {
            var width = Int32.Parse(match.Groups["width"].Value);
            var height = Int32.Parse(match.Groups["height"].Value);
            var fps = Int32.Parse(match.Groups["fps"].Value);
            var devParam = new VideoModeEntry(width, height, fps);
            supportedParams.Add(devParam);
        }
        return supportedParams;
    }

    private List<VideoModeEntry> ParseSecondaryResolutions(XDocument device_cap)
    {
        var supportedParams = new List<VideoModeEntry>();

        var ns = device_cap.Root.GetDefaultNamespace();
        // Resolution1 is preferred and Resolution is the fallback; if neither exists, First
        // throws. Frame rates stay 0, because SelectMode takes only sizes from these entries.
        var resList = device_cap.Root.Descendants(ns + "Resolution1").ToList();
        if (resList.Count == 0)
        {
            resList = device_cap.Root.Descendants(ns + "Resolution").ToList();
        }
        var devParamsXml = resList.First().Value;

        var matches = ModeListRegex.Matches(devParamsXml);
        foreach (Match match in matches)
        {
            var width = Int32.Parse(match.Groups["width"].Value);
            var height = Int32.Parse(match.Groups["height"].Value);
            var fps = 0;
            var devParam = new VideoModeEntry(width, height, fps);
            supportedParams.Add(devParam);
        }
        return supportedParams;
    }



    /// <summary>
    /// The encoder response needs at least two regex matches, or the indexer throws. Any later
    /// streams are ignored.
    /// </summary>
    private VideoModeEntry[] GetCurrentEncodeModes()
    {
        var videoInMode = new VideoModeEntry[2];
        var modeXml = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, VideoEncodeApiPath);
        var matches = EncodeParamsRegex.Matches(modeXml);

        for (var i = 0; i < 2; ++i)
        {
            var match = matches[i];
            var width = Int32.Parse(match.Groups["width"].Value);
            var height = Int32.Parse(match.Groups["height"].Value);
            var fps = Int32.Parse(match.Groups["fps"].Value);
            var curMode = new VideoModeEntry(width, height, fps);
            videoInMode[i] = curMode;
        }

        return videoInMode;
    }

    /// <summary>
    /// Uses the encoder regex on the capture mode response and takes its first match. If nothing
    /// matches, the groups are empty and Int32.Parse throws.
    /// </summary>
    private VideoModeEntry GetCaptureMode()
    {
        var modeXml = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, VideoInModeApiPath);
        var match = EncodeParamsRegex.Match(modeXml);

        var width = Int32.Parse(match.Groups["width"].Value);
        var height = Int32.Parse(match.Groups["height"].Value);
        var fps = Int32.Parse(match.Groups["fps"].Value);
        var videoInMode = new VideoModeEntry(width, height, fps);

        return videoInMode;
    }

    /// <summary>
    /// Returns true only when IntParser.Contains finds succeed in the response. Exceptions are
    /// logged and also give false, which lets ApplyVideoSettings retry instead of failing.
    /// </summary>
    private bool SetEncodeModes(VideoModeEntry curLiveDev, VideoModeEntry curPostDev)
    {
        var vidParams = string.Format(VideoEncodeBodyFormat,
            curLiveDev.Size.Width, curLiveDev.Size.Height, curLiveDev.FrameRate,
            curPostDev.Size.Width, curPostDev.Size.Height, curPostDev.FrameRate);
        var requester = new RequestSettings(_conParams, VideoEncodeApiPath);
        var webRequest = WebRequestFactory.CreateGetRequest(requester);
        var postDataBytes = new RequestBody(vidParams);
        try
        {
            var res = RequestExecutor.ExecutePost(webRequest, postDataBytes);
            if (IntParser.Contains(res, "succeed"))
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Cannot change video parameters to " + curLiveDev + " | " + curPostDev);
        }
        return false;
    }

    /// <summary>
    /// Unlike SetEncodeModes, a response without succeed throws here. That ends ApplyVideoSettings
    /// before any encoder settings are posted.
    /// </summary>
    private void SetCaptureMode(VideoModeEntry res)
    {
        var vidParams = string.Format(VideoInModeBodyFormat, res.Size.Width, res.Size.Height, res.FrameRate);
        var requester = new RequestSettings(_conParams, VideoInModeApiPath);
        var webRequest = WebRequestFactory.CreateGetRequest(requester);
        var postDataBytes = new RequestBody(vidParams);
        var res2 = RequestExecutor.ExecutePost(webRequest, postDataBytes);
        if (!IntParser.Contains(res2, "succeed"))
            throw new Exception("Cannot change capture mode of camera to " + res);
    }

    /// <summary>
    /// Picks the entry with the smallest Manhattan distance to the target. For a 1280x720 target,
    /// 1920x1080 scores 1000 and 1280x960 scores 240, so 1280x960 wins. Because the comparison is
    /// strict, ties keep the earlier entry. An empty list throws at the final index.
    /// </summary>
    private static VideoModeEntry FindNearest(IList<VideoModeEntry> availableParams, Resolution target)
    {
        var resIndex = 0;
        var minDifference = Double.MaxValue;
        for (var i = 0; i < availableParams.Count; i++)
        {
            var res = availableParams[i].Size;
            //манхэттенское расстояние
            var added = Math.Abs(res.Width - target.Width) + Math.Abs(res.Height - target.Height);
            if (added < minDifference)
            {
                minDifference = added;
                resIndex = i;
            }
        }
        var nearestRes = availableParams[resIndex];
        return nearestRes;
    }
}
