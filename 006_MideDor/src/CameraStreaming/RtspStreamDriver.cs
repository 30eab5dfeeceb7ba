namespace CameraStreaming
{
    using Gardalor.RealTimeFrameProviding;
    using StreamHelpers;

    internal class RtspStreamDriver : RtspMotionStreamBase
    {
        public RtspStreamDriver(ConnectionParameters param, SubStreamParameters subParam) : base(param, subParam)
        {
        }
        /// <summary>
        /// H264 picks the path by stream type; every other format and type gets mjpeg. The
        /// credentials travel Base64-encoded inside the path.
        /// </summary>
        protected override string BuildRtspPath()
        {
            var pass = Base64Helper.EncodeCredentials(GetParams().Login, GetParams().Password);
            string cmd;
            if (subStreamParams.StreamType == Gardalor.StreamTypes.Recording && subStreamParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                cmd = "/h264&basic_auth=";
            else if (subStreamParams.StreamType == Gardalor.StreamTypes.Viewing && subStreamParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                cmd = "/h264-2&basic_auth=";
            else
                cmd = "/mjpeg&basic_auth=";

            return cmd + pass;
        }

        protected override int GetRtspPort()
        {
            // Fixed port; any port in the device address is not used for RTSP.
            return 554;
        }
    }
}
