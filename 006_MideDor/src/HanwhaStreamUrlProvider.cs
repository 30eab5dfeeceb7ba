/*
 * Supplies the RTSP port and media path for a camera stream by asking the camera itself. The port
 * comes from the camera's network settings, and the path from its video profile list, chosen by
 * VideoProfileUriBuilder for the requested sub-stream.
 */
using Gardalor.RealTimeFrameProviding;

internal class HanwhaStreamUrlProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        private readonly VideoProfileUriBuilder _rtspUrlBuilder;
        private readonly HanwhaCgiClient _profileInspector;


public HanwhaStreamUrlProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
            _rtspUrlBuilder = new VideoProfileUriBuilder(subParams);
            _profileInspector = new HanwhaCgiClient(conParams);
        }

        /// <summary>
        /// Each call makes a fresh CGI request, and a failed request or unparsable reply yields
        /// port 554.
        /// </summary>
        protected override int GetTcpPort()
        {
            var rtspPort = _profileInspector.GetRtspPort();
            return rtspPort;
        }

        protected override string GetMediaPath()
        {
            var profiles = _profileInspector.GetVideoProfiles();
            // Multi-channel servers use a zero-based channel number in a channel-prefixed path,
            // while single cameras always use channel 0.
            var rtspPath = conParams.IsMultiChannelServer ? _rtspUrlBuilder.GetProfileUriForChannel(profiles, ConnectionHelper.GetChannelNumberThatStartsFromZero(conParams)) : _rtspUrlBuilder.GetProfileUri(profiles);
            return rtspPath;
        }
    }
