/*
 * RTSP source that lists HTTP, TCP and UDP as its connection types, in that order, and picks its
 * path on port 554 from the stream format and stream type.
 */
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.Frames;

using StreamHelpers;

namespace CameraStreaming {
	class RtspStreamSource : StreamHelpers.RealTimeConnectionBase

	{
		public RtspStreamSource(ConnectionParameters connection, SubStreamParameters ssc) : base(connection, ssc)
		{
			bUKPKskDRnr = new List<ConnectionType>
			{
				ConnectionType.Http,
				ConnectionType.Tcp,
				ConnectionType.Udp
			};
		}
		protected override string yTcAWX2T41A()
		{
			// Format is checked before type: MJPEG gets /jpeg, otherwise Online gets /h264 and
			// every other type gets /hsub.
			if (DWnlS47bHO1.StreamFormat == Gardalor.Config.VideoStreamFormats.MJpeg)
			{
				return "/jpeg";
			}

			if (DWnlS47bHO1.StreamType == Gardalor.StreamTypes.Online)
			{
				return "/h264";
			}
			return "/hsub";
		}

		protected override int FAsAWsoO4fE()
		{
			return 554;
		}
	}
}
