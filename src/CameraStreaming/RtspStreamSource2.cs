/*
 * RTSP frame provider that always uses TCP port 554 and builds its media path from the channel
 * number, then 1 for the main stream or 2 for any other.
 */
using StreamHelpers;

namespace CameraStreaming
{
    public class RtspStreamSource2 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        public RtspStreamSource2(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters) { }
        protected override string GetMediaPath()
        {
            int streamNumber = subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;
            // For example, channel 3 on a non-main stream gives "/3/2".
            return string.Format("/{0}/{1}", this.conParams.ChannelNum, streamNumber);
        }
        protected override int GetTcpPort()
        {
            return 554;
        }
    }
}
