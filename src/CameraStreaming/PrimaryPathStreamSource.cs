/*
 * RTSP motion stream source that picks its stream path from the stream type and always uses port
 * 554.
 */
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.MimeNo.MicroDigital.Video;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using MideDor.MimeNo.MeritLilin.Models.DALTENIA.Basic.RTP.Core;

using Microsoft.CSharp;
using StreamHelpers;
using System.Net.Http.Headers;

namespace CameraStreaming     {
	class PrimaryPathStreamSource : StreamHelpers.RtspMotionStreamBase
	{
		public PrimaryPathStreamSource(ConnectionParameters p, SubStreamParameters ssp) :
			base(p, ssp)
		{
		}

		protected override string yTcAWX2T41A()
		{
			// Online streams get /Primary, and every other stream type, Mobile included, falls
			// through to /Secondary.
			if (DWnlS47bHO1.StreamType == Gardalor.StreamTypes.Online)
			{
				return "/Primary";
			}

			return "/Secondary";
		}

		protected override int FAsAWsoO4fE()
		{
			// 554 is the standard RTSP port.
			return 554;
		}
	}
}
