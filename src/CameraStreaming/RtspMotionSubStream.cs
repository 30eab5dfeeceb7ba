/*
 * Opens an RTSP stream on port 554 and reads motion and IO alarm values out of the data it
 * receives. OpenStream creates a DataPresenceDetector and an IoAlarmProcessor only for the
 * features enabled in the connection settings. BuildStreamUrl queries Capability.cgi to choose
 * between two URL layouts. ProcessReceivedData hands each MOTION: and ALARM: number to the
 * matching helper, and ClearSources frees the helpers.
 */
using System.Windows;
using System.Text;
using System.Threading;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config.Requests;
using Gardalor.Config.Responses;
using Basic.Protocols.RtspRtp.Rtsp;
using StreamHelpers;

namespace CameraStreaming
{
	internal class RtspMotionSubStream : RtspMotionStreamBase
	{
		private DataPresenceDetector presenceDetector;

		private IoAlarmProcessor ioAlarmProcessor;

		private readonly CgiWebClient httpSession = new CgiWebClient();

		/// <summary>
		/// Used only to tell which URL layout the device supports; the captured count itself is
		/// never read.
		/// </summary>
		private readonly Regex profilesCountRegex =
			new Regex("Video\\.Profile\\.Count=(?<profilesCount>\\d+)",
				RegexOptions.IgnoreCase | RegexOptions.Multiline);

		/// <summary>
		/// The lookbehinds keep the label out of the match, so Value holds just the digits.
		/// </summary>
		private readonly Regex motionRegex =
			new Regex("(?<=MOTION:)\\d+", RegexOptions.IgnoreCase | RegexOptions.Multiline);

		private readonly Regex alarmRegex =
			new Regex("(?<=ALARM:)\\d+", RegexOptions.IgnoreCase | RegexOptions.Multiline);

		public RtspMotionSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
			: base(connectionParameters, subStreamParameters)
		{
			Diagnostics2.RX2Pyo4BxnN("AVTECH Application (LIVE555 Streaming Media v2007.01.17)");
			Diagnostics2.U5mPyMa97JY(RtspProtocolConnectionOrder.WaitForRtspAnswer559);
		}

		protected override bool OpenStream(CancellationToken token)
		{
			base.Y5UlIf4uJcK(80);
			// Each helper exists only when its feature is enabled; ProcessReceivedData checks the
			// same flags before using them, and the disconnect routine frees the motion helper
			// whenever it exists.
			if (base.G7RlIDkevo7().IsCamMDEnabled)
			{
				presenceDetector = new DataPresenceDetector(base.G7RlIDkevo7(), base.LWnlIhSvJ2E, base.gA1lI7NeW7O);
				presenceDetector.Initialize();
			}

			if (base.G7RlIDkevo7().IsIOProcessingOn)
			{
				ioAlarmProcessor = new IoAlarmProcessor(base.LovlI4TGHUC);
			}

			return base.OpenStream(token);
		}

		protected override int GetRtspPort()
		{
			return 554;
		}

		protected override string BuildStreamUrl()
		{
			string str = "/live/video{0}/{1}";
			string arg = "";
			string text = "";
			WebRequest request = WebRequestFactory.lGBPIp8wQsp(new RequestSettings(base.G7RlIDkevo7(),
				"/cgi-bin/nobody/Capability.cgi?action=get"));
			string text2 = httpSession.DownloadString(request);
			// Devices reporting a profile count use /live/video{audio}/{profile}; with sound on
			// and a High stream under camera profile settings this gives
			// /live/video_audio/profile1.
			if (profilesCountRegex.Match(text2).Success)
			{
				if (!DWnlS47bHO1.IsUsingCamProfileSetting)
				{
					arg = DWnlS47bHO1.Profile;
				}
				else
				{
					if (base.VCSlIw3xmhM().StreamType == StreamTypes.High)
					{
						arg = "profile1";
					}

					if (base.VCSlIw3xmhM().StreamType == StreamTypes.Low)
					{
						arg = "profile2";
					}
				}
				
				if (base.G7RlIDkevo7().IsSoundOn)
				{
					text = "_audio";
				}

				return string.Format(str, text, arg);
			}

			str = "/live/{0}{1}{2}";
			string text3 = "";
			if (base.VCSlIw3xmhM().StreamFormat == VideoStreamFormats.H264)
			{
				text3 = "h264";
			}

			if (base.VCSlIw3xmhM().StreamFormat == VideoStreamFormats.MPEG4)
			{
				text3 = "mpeg4";
			}

			if (base.VCSlIw3xmhM().StreamFormat == VideoStreamFormats.MJPEG)
			{
				text3 = "mjpeg";
			}
			
			if (!DWnlS47bHO1.IsUsingCamProfileSetting)
			{
				// Takes the name before a size suffix, so a profile of QVGA:320x240 gives /QVGA,
				// and an H264 stream with sound then becomes /live/h264_ulaw/QVGA; a profile
				// without such a suffix adds no path part.
				var match = Regex.Match(DWnlS47bHO1.Profile, @"(\w+)(?=:\d+x\d+)");
				arg = match.Value;
				if (!string.IsNullOrEmpty(arg))
				{
					arg = "/" + arg;
				}
			}
			else
			{
				// Stream types other than High and Low leave the resolution part empty, just as
				// formats other than the three listed leave the codec part empty.
				if (base.VCSlIw3xmhM().StreamType == StreamTypes.High)
				{
					arg = "/SXGA";
				}

				if (base.VCSlIw3xmhM().StreamType == StreamTypes.Low)
				{
					arg = "/VGA";
				}
			}

			if (base.G7RlIDkevo7().IsSoundOn)
			{
				text = "_ulaw";
			}

			return string.Format(str, text3, text, arg);
		}

		protected override void ProcessReceivedData(Basic.Data.ByteDataChunk a)
		{
			string @string = Encoding.UTF8.GetString(a.he0l1y8052u(), a.Dlgl1SoLPTI(), a.YGfl1c7v8aL());
			if (base.G7RlIDkevo7().IsCamMDEnabled && !string.IsNullOrEmpty(@string))
			{
				Match match = motionRegex.Match(@string);
				// A chunk without a MOTION: number still reaches the detector, with an empty
				// value.
				presenceDetector.ProcessDetectionData(match.Value);
			}

			if (base.G7RlIDkevo7().IsIOProcessingOn && !string.IsNullOrEmpty(@string))
			{
				Match match2 = alarmRegex.Match(@string);
				ioAlarmProcessor.ProcessAlarmInData(match2.Value);
			}

		}

		protected override void ClearSources()
		{
			if (presenceDetector != null)
			{
				presenceDetector.FreeResources();
			}

			// The IO processor is freed only while IsIOProcessingOn is still set in the device
			// settings.
			if (DeviceSettings.IsIOProcessingOn && ioAlarmProcessor != null)
			{
				ioAlarmProcessor.FreeResources();
			}
		}
	}
}
