/*
 * Supplies an RTSP video stream whose index comes from an ONVIF profile resolver built in the
 * constructor, and whose path is one fixed path for the main stream and another for every other
 * stream type.
 */
using StreamHelpers;

using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
	public class OnvifVideoStream : RtspMotionStreamBase
	{
		private readonly OnvifProfileResolver profileResolver;

		public OnvifVideoStream(ConnectionParameters a, SubStreamParameters b) : base(a, b)
		{
			this.profileResolver = new OnvifProfileResolver(a, this.connectionFactory);
		}

		protected override int GetStreamIndex()
		{
			return this.profileResolver.GetProfileIndex();
		}

		protected override string GetStreamPath()
		{
			if (this.SubStreamParams.StreamType == Gardalor.StreamTypes.Main)
			{
				return "/Onvif/live/1/1";
			}
			else
			{
				return "/Onvif/live/1/2";
			}
		}
	}

}
