    /// <summary>
    /// Works out the RTSP media path and port for a camera stream by querying the camera's ini.htm
    /// page. Firmware detection runs at most once, lazily and thread-safely, on the first call to
    /// GetStreamPath or GetRtspPort. Its result chooses both the path layout and whether the port
    /// query names the stream. Lookup failures are logged and fall back to the old-firmware layout
    /// or to port 554.
    /// </summary>
    internal class CameraPortResolver
    {
        private readonly System.Lazy<bool> isNewFirmware;
        private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
        private readonly Gardalor.RealTimeFrameProviding.SubStreamParameters _subParams;
        private readonly CgiCommandExecutor2 commandExecutor = new CgiCommandExecutor2();
        /// <summary>
        /// Matches "rtspport", an optional single digit, "=" and a number, so "rtspport1=8554"
        /// yields 8554.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex rtspPortRegex =
            new System.Text.RegularExpressions.Regex(
                "rtspport\\d?=(?<rtspPort>\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        public CameraPortResolver(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            _conParams = conParams;
            _subParams = subParams;
            isNewFirmware = new System.Lazy<bool>(
                new System.Func<bool>(DetectNewFirmware), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }
        public string GetStreamPath()
        {
            string format = isNewFirmware.Value ? "/Streaming/channels/{0}" : "/Stream{0}";
            // Primary streams use number 1 and all others use 2, so a secondary stream gives
            // "/Streaming/channels/2" on new firmware and "/Stream2" on old.
            string path = string.Format(format, (object)(_subParams.StreamType == Gardalor.StreamTypes.Primary ? 1 : 2));
            return path;
        }
        public int GetRtspPort()
        {
            int port = 554;
            try
            {
                string request = "/ini.htm?rtspport";
                if (!isNewFirmware.Value)
                {
                    // Old firmware is asked for the port of one stream, for example
                    // "/ini.htm?rtspport1" for the primary stream.
                    request += (_subParams.StreamType == Gardalor.StreamTypes.Primary ? 1 : 2).ToString();
                }
                string response = HttpRequestExecutor.ExecuteGetRequest(commandExecutor, _conParams, request);
                port = ParseRtspPort(response);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Cannot get RTSP port of camera");
            }
            return port;
        }
        internal int ParseRtspPort(string response)
        {
            System.Text.RegularExpressions.Match match = rtspPortRegex.Match(response);
            // Without a match the group value is empty and int.Parse throws, which GetRtspPort
            // catches, leaving 554.
            int port = int.Parse(match.Groups["rtspPort"].Value);
            return port;
        }
        private static readonly System.Version MinNewFirmwareVersion = new System.Version("4.2.4");
        /// <summary>
        /// The greedy prefix makes the last "_v" followed by digits count, so "model_v4.3.1" yields
        /// "4.3.1".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex firmwareVersionRegex =
            new System.Text.RegularExpressions.Regex(
                ".*_v(?<version>(\\d+\\.?)+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        private bool DetectNewFirmware()
        {
            try
            {
                System.Version version = GetFirmwareVersion();
                // Firmware 4.2.4 or newer counts as new; any failure to read or parse the version
                // counts as old.
                if (version >= MinNewFirmwareVersion)
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Cannot get firmware version of camera");
            }
            return false;
        }
        private System.Version GetFirmwareVersion()
        {
            string request = "/ini.htm?softwareversion";
            string response = HttpRequestExecutor.ExecuteGetRequest(commandExecutor, _conParams, request);
            string versionText = firmwareVersionRegex.Match(response).Groups["version"].Value;
            System.Version version = new System.Version(versionText);
            return version;
        }
    }
