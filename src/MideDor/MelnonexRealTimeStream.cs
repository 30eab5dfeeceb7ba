/*
 * Supplies RtspFrameProvider with the port and media path for a live stream on a given channel.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

namespace MideDor
{
    public class MelnonexRealTimeStream : RtspFrameProvider
    {
        private const int MainStreamSubtype = 0;
        private const int SecondaryStreamSubtype = 1;

        public MelnonexRealTimeStream(
            ConnectionParameters conParams,
            SubStreamParameters subParams )
            : base(
                conParams,
                subParams )
        {
        }

        protected override int GetTcpPort()
        {
            // 554 is the standard RTSP port.
            return 554;
        }

        protected override string GetMediaPath()
        {
            int subtype = 0;

            // High maps to subtype 0 and Low to subtype 1, and any other stream type keeps the
            // default of 0. For channel 2 with Low, the path is
            // /cam/realmonitor?channel=2&subtype=1.
            switch (subParams.StreamType)
            {
                case Gardalor.StreamTypes.High: subtype = MainStreamSubtype; break;
                case Gardalor.StreamTypes.Low: subtype = SecondaryStreamSubtype; break;
            }

            return $"/cam/realmonitor?channel={conParams.ChannelNum}&subtype={subtype}";
        }
    }
}
