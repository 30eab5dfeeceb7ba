/*
 * Reads a network camera's capabilities and current encoder settings over HTTP, picks a video mode
 * for either the main stream or the sub stream, and writes it back to the camera.
 * ApplyStreamSettings drives the whole flow. It parses the capability XML into capture modes or
 * sub-stream resolutions, then reads the two current encoder modes and, for the main stream, the
 * current capture mode. When the main stream's chosen mode does not fit the current capture mode,
 * the capture mode is set first. Only after that is the encoder configuration for both streams
 * posted. All requests go through one static client shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml.Linq;
using Gardalor;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using StreamHelpers;

namespace CameraStreaming
{
    public class CameraResolutionConfigurator
    {
        /// <summary>
        /// Supplies the device address for every request; only read, never replaced after
        /// construction.
        /// </summary>
        private readonly ConnectionParameters connectionPars;
        /// <summary>
        /// Decides which stream is configured and whether the resolution and frame rate come from
        /// the camera or from these settings.
        /// </summary>
        private readonly SubStreamParameters subStreamPars;

        private static readonly CgiWebClient httpSession = new CgiWebClient();
        /// <summary>
        /// Matches JSON text with an optional IsEnable digit, then Width, Height and FrameRate
        /// numbers in that order, each taken after the quoted key, colon and whitespace; Singleline
        /// lets the lazy gaps cross line breaks.
        /// </summary>
        private static readonly Regex GetResolutionRegex = new Regex("((?<enabled>(?<=IsEnable\":\\s)\\d(?=,)).*?)?(?<width>(?<=Width\":\\s)\\d+(?=,)).*?(?<height>(?<=Height\":\\s)\\d+).*?(?<fps>(?<=FrameRate\":\\s)\\d+)", RegexOptions.Singleline);
        /// <summary>
        /// Parses tokens such as 1920*1080*25 into width, height and fps; a token such as 1280*720
        /// leaves the fps group empty.
        /// </summary>
        private static readonly Regex CalibRegex = new Regex("(?<width>\\d+)\\*(?<height>\\d+)(\\*(?<fps>\\d+))?");

        /// <summary>
        /// Pairs a resolution with a frame rate; frameRate stays writable so ApplyStreamSettings
        /// can lower it before retrying an update.
        /// </summary>
        private class VideoMode
        {
            public readonly Resolution resolution;
            public int frameRate;
            public VideoMode(int widht, int height, int frameRate)
            {
                resolution = new Resolution(widht, height);
                this.frameRate = frameRate;
            }

            public VideoMode(Resolution resolution, int frameRate)
            {
                this.resolution = resolution;
                this.frameRate = frameRate;
            }

            /// <summary>
            /// Used in log and exception text, for example 1920x1080x25.
            /// </summary>
            public override string ToString()
            {
                return resolution.Width + "x" + resolution.Height + "x" + frameRate;
            }
        }

        public CameraResolutionConfigurator(ConnectionParameters a, SubStreamParameters b)
        {
            connectionPars = a;
            subStreamPars = b;
        }

        /// <summary>
        /// Order matters: the capture mode must be set before the encoder update, because the
        /// encoder modes are chosen to fit inside it.
        /// </summary>
        public void ApplyStreamSettings()
        {
            //Каапабилитис
            var document = GetCapabilitiesDocument();

            //список параметров всех разрешений
            var allCapabilities = GetCapabilities(document);

            // Index 0 is encoder stream 0, written as the main stream; index 1 is stream 1, the
            // sub stream.
            var currentParameters = GetBestResolutionsAndFrameRates();
            var bestCameraParameters = currentParameters[0];
            var bestSubstreamParameters = currentParameters[1];

            VideoMode selectedMode;
            // Only the configured stream's mode is recomputed, and the other keeps the camera's
            // current value. Sub-stream candidates carry frame rate 0, but SelectVideoMode never
            // takes a rate from the list.
            if (subStreamPars.StreamType == StreamTypes.Main)
            {
                selectedMode = SelectVideoMode(allCapabilities, bestCameraParameters);
                bestCameraParameters = selectedMode;
            }
            else
            {
                var resolutionList = GetReslutionList(document);
                selectedMode = SelectVideoMode(resolutionList, bestSubstreamParameters);
                bestSubstreamParameters = selectedMode;
            }

            var needForceCameraResolution = false;
            //Если работаем с камерой
            if (subStreamPars.StreamType == StreamTypes.Main)
            {
                var captureMode = GetBestResolutionAndFrameRate();
                var captureResolution = captureMode.resolution;
                var minResolution = selectedMode.resolution;

                // A forced change happens when the resolution differs or the chosen rate is not
                // below the capture rate; for example, chosen 1920x1080x25 against capture
                // 1920x1080x25 still forces, since 25 >= 25.
                needForceCameraResolution =
                    minResolution.Width != captureResolution.Width
                    || minResolution.Height != captureResolution.Height
                    || selectedMode.frameRate >= captureMode.frameRate;

                if (needForceCameraResolution)
                {
                    // Candidates must be at least as wide as the chosen mode and offer at least
                    // its frame rate. If none qualify, GetClosestResultion reads index 0 of an
                    // empty list and throws.
                    var compatibleModes = allCapabilities.Where(x => x.resolution.Width >= minResolution.Width && x.frameRate >= selectedMode.frameRate).ToList();
                    var cameraCapResolutionAndFrameRate = GetClosestResultion(compatibleModes, minResolution);

                    //Ставим разрешение для камеры
                    SetCameraResolution(cameraCapResolutionAndFrameRate);
                }
            }

            // Returns false both on an exception and on a reply without the success marker.
            var modified = UpdateVideoEncoding(bestCameraParameters, bestSubstreamParameters);

            // After a forced capture change, a failed update is retried once with the sub-stream
            // rate lowered to 12; the retry's result is ignored.
            if (needForceCameraResolution && !modified)
            {
                bestSubstreamParameters.frameRate = 12;
                UpdateVideoEncoding(bestCameraParameters, bestSubstreamParameters);
            }
        }

        /// <summary>
        /// Starts from the camera's current mode. The configured resolution replaces it, snapped to
        /// the closest listed mode, and the configured live rate replaces the frame rate, each only
        /// when its use-camera flag is off.
        /// </summary>
        private VideoMode SelectVideoMode(List<VideoMode> modes, VideoMode currentMode)
        {
            var resolution = currentMode.resolution;
            var frameRate = currentMode.frameRate;
            if (!subStreamPars.IsUsingCamResolutionSetting)
            {
                resolution = GetClosestResultion(modes, new Resolution(subStreamPars.VideoResolution.Width, subStreamPars.VideoResolution.Height)).resolution;
            }
            if (!subStreamPars.IsUsingCamFrameRateSetting)
            {
                frameRate = subStreamPars.LiveFrameRate;
            }
            return new VideoMode(resolution, frameRate);
        }

        private XDocument GetCapabilitiesDocument()
        {
            var getCapabilitiesUrl = "/device_cap.xml";
            var response = HttpRequestExecutor.ExecuteGetRequest((CgiWebClient)httpSession, connectionPars, getCapabilitiesUrl);
            // Parse throws on malformed XML before the null-root check is reached.
            var document = XDocument.Parse(response);
            if (document.Root == null)
            {
                throw new ParsingException(@"Cannot get camera's capabilities");
            }
            return document;
        }

        private List<VideoMode> GetCapabilities(XDocument document)
        {
            var list = new List<VideoMode>();
            XNamespace xNamespace = document.Root.GetDefaultNamespace();
            // Only the first VinMode element in the root's default namespace is read, and First
            // throws if there is none.
            var resolutionString = document.Root.Descendants(xNamespace + "VinMode").First().Value;
            var matches = CalibRegex.Matches(resolutionString);
            foreach (Match match in matches)
            {
                var width = Int32.Parse(match.Groups["width"].Value);
                var height = Int32.Parse(match.Groups["height"].Value);
                var frameRate = Int32.Parse(match.Groups["fps"].Value);
                VideoMode tmp = new VideoMode(width, height, frameRate);
                list.Add(tmp);
            }
            return list;
        }

        private List<VideoMode> GetReslutionList(XDocument document)
        {
            var list = new List<VideoMode>();
            XNamespace xNamespace = document.Root.GetDefaultNamespace();
            // Prefers Resolution1 elements and falls back to Resolution when there are none; First
            // below throws if neither exists.
            var elementList = document.Root.Descendants(xNamespace + "Resolution1").ToList();
            if (elementList.Count == 0)
            {
                elementList = document.Root.Descendants(xNamespace + "Resolution").ToList();
            }
            var resolutionString = elementList.First().Value;
            var matches = CalibRegex.Matches(resolutionString);
            foreach (Match match in matches)
            {
                var width = Int32.Parse(match.Groups["width"].Value);
                var height = Int32.Parse(match.Groups["height"].Value);
                // Frame rate is left at 0 because only resolutions are used from this list.
                var frameRateEmpty = 0;
                VideoMode tmp = new VideoMode(width, height, frameRateEmpty);
                list.Add(tmp);
            }
            return list;
        }

        private VideoMode[] GetBestResolutionsAndFrameRates()
        {
            VideoMode[] result = new VideoMode[2];
            var response = HttpRequestExecutor.ExecuteGetRequest((CgiWebClient)httpSession, connectionPars, "/LAPI/V1.0/Channel/0/Media/VideoEncode");
            var matches = GetResolutionRegex.Matches(response);
            // Takes the first two matches as streams 0 and 1; with fewer than two matches, the
            // indexer throws.
            for (int i = 0; i < 2; i++)
            {
                var match = matches[i];
                var width = Int32.Parse(match.Groups["width"].Value);
                var height = Int32.Parse(match.Groups["height"].Value);
                var frameRate = Int32.Parse(match.Groups["fps"].Value);
                VideoMode tmp = new VideoMode(width, height, frameRate);
                result[i] = tmp;
            }

            return result;
        }

        private VideoMode GetBestResolutionAndFrameRate()
        {
            var response = HttpRequestExecutor.ExecuteGetRequest((CgiWebClient)httpSession, connectionPars, "/LAPI/V1.0/Channel/0/Media/VideoInMode");
            // Only the first match in the capture-mode reply is used.
            var match = GetResolutionRegex.Match(response);
            var width = Int32.Parse(match.Groups["width"].Value);
            var height = Int32.Parse(match.Groups["height"].Value);
            var frameRate = Int32.Parse(match.Groups["fps"].Value);
            return new VideoMode(width, height, frameRate);
        }

        private bool UpdateVideoEncoding(VideoMode a, VideoMode b)
        {
            // Builds a Json= form body with three encoder streams: stream 0 from a, stream 1 from
            // b, and stream 2 disabled with fixed values. Doubled braces are literal braces in
            // String.Format.
            var jsonString = String.Format(
     "Json={{\"StreamNum\":3,\"VideoEncoderCfg\":[{{\"StreamID\":0,\"VideoStreamCfg\":{{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{{\"Width\":{0},\"Height\":{1}}},\"BitRate\":5120,\"FrameRate\":{2},\"GopType\":0,\"IInterval\":60,\"Quality\":5,\"EncMode\":1,\"SmoothValue\":5}}}}," +
                "{{\"StreamID\":1,\"VideoStreamCfg\":{{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{{\"Width\":{3},\"Height\":{4}}},\"BitRate\":2048,\"FrameRate\":{5},\"GopType\":0,\"IInterval\":50,\"Quality\":5,\"EncMode\":1,\"SmoothValue\":5}}}}," +
                "{{\"StreamID\":2,\"VideoStreamCfg\":{{\"IsEnable\":0,\"EncodeFmt\":6,\"Resolution\":{{\"Width\":352,\"Height\":288}},\"BitRate\":512,\"FrameRate\":15,\"GopType\":0,\"IInterval\":50,\"Quality\":5,\"EncMode\":1,\"SmoothValue\":5}}}}]}}",
     a.resolution.Width, a.resolution.Height, a.frameRate, b.resolution.Width, b.resolution.Height, b.frameRate);
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionPars, "/LAPI/V1.0/Channel/0/Media/VideoEncode"));
            var body = new WebRequestData(jsonString);
            try
            {
                var response = httpSession.DownloadString(request, body, (Dictionary<string, string>)null, (List<Cookie>)null);
                // Success is judged only by the text succeed appearing in the reply.
                if (IntParser.Contains(response, "succeed"))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Cannot change video parameters to " + a + " | " + b);
            }
            return false;
        }

        /// <summary>
        /// Unlike UpdateVideoEncoding, a rejected reply throws here and request errors propagate,
        /// which stops ApplyStreamSettings before any encoder update.
        /// </summary>
        private void SetCameraResolution(VideoMode a)
        {
            var jsonString = String.Format(
                "Json={{ \"Resolution\": {{ \"Width\": {0}, \"Height\": {1} }}, \"FrameRate\": {2} }}"
                , a.resolution.Width, a.resolution.Height, a.frameRate);

            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionPars, "/LAPI/V1.0/Channel/0/Media/VideoInMode"));
            var body = new WebRequestData(jsonString);

            var response = httpSession.DownloadString(request, body, (Dictionary<string, string>)null, (List<Cookie>)null);
            if (!IntParser.Contains(response, "succeed"))
            {
                throw new Exception("Cannot change capture mode of camera to " + a);
            }
        }

        /// <summary>
        /// Picks the first mode with the smallest sum of width and height differences, and ties
        /// keep the earlier entry. For target 1280x720, 1920x1080 scores 640+360=1000 and 1280x960
        /// scores 0+240=240, so 1280x960 wins.
        /// </summary>
        private static VideoMode GetClosestResultion(IList<VideoMode> listOfResolutions, Resolution targetResolution)
        {
            var result = 0;
            var minDiffFromTarget = double.MaxValue;

            for (var i = 0; i < listOfResolutions.Count; i++)
            {
                var currentResolution = listOfResolutions[i].resolution;

                // Returns values in a such way,
                // that lower values mean smaller difference
                // between target resolution and current resolution
                double diffFromTarget =
                      Math.Abs(currentResolution.Width - targetResolution.Width)
                    + Math.Abs(currentResolution.Height - targetResolution.Height);

                if (diffFromTarget < minDiffFromTarget)
                {
                    minDiffFromTarget = diffFromTarget;
                    result = i;
                }
            }

            return listOfResolutions[result];
        }

    }
}
