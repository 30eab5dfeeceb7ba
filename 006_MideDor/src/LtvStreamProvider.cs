    /// <summary>
    /// RTSP frame provider that delegates the media path and TCP port to a CameraPortResolver,
    /// which queries the camera's firmware once and shares the answer between both calls.
    /// </summary>
    internal class LtvStreamProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        private readonly CameraPortResolver portResolver;
        public LtvStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            portResolver = new CameraPortResolver(conParams, subParams);
        }
        protected override string GetMediaPath()
        {
            return portResolver.GetStreamPath();
        }
        protected override int GetTcpPort()
        {
            return portResolver.GetRtspPort();
        }
    }
