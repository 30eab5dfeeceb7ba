/*
 * Provides RTSP over TCP port 554 and picks the media path from stream type and format. H264 main
 * uses "/h264", H264 extra uses "/h264-2" and every other combination uses "/mjpeg". Each path
 * ends in "&basic_auth=" followed by a token computed from the login and password.
 */
namespace CameraStreaming
{
    using Gardalor.RealTimeFrameProviding;
    using StreamHelpers;

    internal class RtspStreamDriver : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        public RtspStreamDriver(ConnectionParameters param, SubStreamParameters subParam) : base(param, subParam)
        {
        }
        protected override string GetMediaPath()
        {
            var pass = AuthenticationHelper.ComputeBasicAuthToken(conParams.Login, conParams.Password);
            string cmd;
            if (subParams.StreamType == Gardalor.StreamTypes.Main && subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                cmd = "/h264&basic_auth=";
            else if (subParams.StreamType == Gardalor.StreamTypes.Extra && subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                cmd = "/h264-2&basic_auth=";
            else
                cmd = "/mjpeg&basic_auth=";

            return cmd + pass;
        }

        protected override int GetTcpPort()
        {
            return 554;
        }
    }
}
