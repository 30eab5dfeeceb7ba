using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System;

/// <summary>
/// Works out the RTSP port and media path for a stream. Fast-connect mode is fixed once at
/// construction from the stream's additional parameters. Resolve must be called before GetRtspPort
/// or GetMediaPath; until then they return 0 and null. Resolve uses fixed paths in fast-connect
/// mode. Otherwise it queries the device's RTSP parameter page over CGI and overrides the defaults
/// with any port and media path it finds there.
/// </summary>
public class RtspSettingsReader
    {
        private const string FastConnectMainPath = "/video.pro1";
        private const string FastConnectSubPath = "/video.pro2";
        private const string FastConnectParam = "fastconnect=true";
        private readonly ConnectionParameters _conParameters;
        private readonly SubStreamParameters _subStreamParameters;
        private int _rtspPort;
        private string _mediaPath;
        private readonly Boolean _fastConnect;

        private readonly CgiCommandExecutor2 _commandExecutor =
            new CgiCommandExecutor2(false);

        public RtspSettingsReader(
            ConnectionParameters connectionParameters,
            SubStreamParameters subStreamParameters)
        {
            _conParameters = connectionParameters;
            _subStreamParameters = subStreamParameters;

            _fastConnect = IsFastConnect();
        }

        public Boolean FastConnect
        {
            get { return _fastConnect; }
        }

        private string GetStreamPath()
        {
            // Only H.264, MP4, MJPEG and H.265 are mapped; any other format throws.
            if (_subStreamParameters.StreamFormat == VideoStreamFormats.H264) return "/video.h264";
            if (_subStreamParameters.StreamFormat == VideoStreamFormats.MP4) return "/video.mp4";
            if (_subStreamParameters.StreamFormat == VideoStreamFormats.MJpeg) return "/video.mjpg";
            if (_subStreamParameters.StreamFormat == VideoStreamFormats.H265) return "/video.h265";
            else throw new NotSupportedException("Not supported codec");
        }

        public Int32 GetRtspPort()
        {
            return _rtspPort;
        }

        public string GetMediaPath()
        {
            return _mediaPath;
        }

        private Int32 GetStreamIndex()
        {
            // Only Main maps to 0; every other stream type maps to 1. This index picks the
            // fast-connect path and the R0 or R1 keys.
            return _subStreamParameters.StreamType == StreamTypes.Main
                ? 0
                : 1;
        }

        public void Resolve()
        {
            // The port is reset to 554 on every call, so it is the result whenever the device
            // gives no port.
            _rtspPort = 554;
            if (FastConnect)
            {
                // Fast connect makes no network request.
                _mediaPath = GetStreamIndex() == 0
                    ? FastConnectMainPath
                    : FastConnectSubPath;
            }
            else
            {
                // The codec path is chosen before the request, so an unsupported format throws
                // even if the device would have supplied a path.
                _mediaPath = GetStreamPath();

                var request = WebRequestFactory._jMAyqXQ1Ni5sZxDGD6AS9HqIAHc(new RequestSettings(_conParameters, "/cgi-bin/operator/param?action=list&group=General.Network.RTSP"));
                var response = _commandExecutor._2jH0ug0FMWhKlp5a27LQ3jlkioo(request, null, null, null);

                // With no response, the 554 port and the codec path stay in place.
                if (response == null)
                {
                    Logger._wWXmY75gy2eKB6fbw8zqRPnYXgK("Failed to get a page with RTSP settings." +
                                                                              "The default parameters will be used.", "{9R7E7A15-0D06-5D8B-BZF1-C8D604E4HF46}");
                    return;
                }

                string sPort;
                // A general port key wins over the per-stream key; for example, the sub stream
                // falls back to "root.General.Network.RTSP.R1.Port". The current port is passed to
                // the parser as its second argument.
                if (response.TryGetValue("root.General.Network.RTSP.Port", out sPort) ||
                    response.TryGetValue(
                        string.Format("root.General.Network.RTSP.R{0}.Port", GetStreamIndex()), out sPort))
                {
                    _rtspPort = NumberParser._Bhi4zY3buUbHsP7k5QQbQOYgbYB(sPort,
                        _rtspPort);
                }

                string strUmedia;
                if (response.TryGetValue(
                    string.Format("root.General.Network.RTSP.R{0}.UMEDIA", GetStreamIndex()),
                    out strUmedia))
                {
                    // The device value has no leading slash, so one is added; for example, "live"
                    // becomes "/live".
                    _mediaPath = "/" + strUmedia;
                }
            }
        }

        //Additional Params
        private bool IsFastConnect()
        {
            // Null parameters mean fast connect is off.
            var additionalParams = _subStreamParameters.AdditionalParams;
            if (additionalParams == null) return false;
            // Spaces are removed first, so "fastconnect = true" is compared as "fastconnect=true".
            additionalParams = additionalParams.Replace(" ", string.Empty);
            return NumberParser._2vsSmiFwk9ShIiTkxsxM0vsAjvf(additionalParams, FastConnectParam);
        }
    }
