/*
 * Supplies the RTSP media path and the TCP port that the base RTSP frame provider connects with.
 */
using Gardalor;
using Gardalor.PlayBack;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SettingData;
using MideDor.DevCon;
using StreamHelpers;

namespace CameraStreaming
{
    internal class UdpStreamSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        public UdpStreamSource(ConnectionParameters conParam, SubStreamParameters palybackParam) : base(conParam, palybackParam) { }

        protected override string GetMediaPath()
        {
            // Main maps to 1 and any other stream type maps to 2, so the sub-stream on channel 3
            // gives /udpstream_ch3_stream2.
            int streamType = subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;

            var newUri = string.Format($@"/udpstream_ch{conParams.ChannelNum}_stream{streamType}");

            return newUri;
        }

        protected override int GetTcpPort()
        {
            return 554;
        }
    }
}
