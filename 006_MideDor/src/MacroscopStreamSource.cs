/*
 * RTSP frame provider that picks its media path from the sub-stream settings and always connects
 * on TCP port 554, the standard RTSP port.
 */
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class MacroscopStreamSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	public MacroscopStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	/// <summary>
	/// Without camera profile settings, the number comes from a profile named like "Stream 3" (the
	/// form ChannelResolutionParser builds), giving "/stream3"; a profile without that form yields
	/// "/stream". With them, Main maps to "/stream1" and any other type to "/stream2".
	/// </summary>
	protected override string GetMediaPath()
	{
		if (!base.SubParams.IsUsingCamProfileSetting)
		{
			Match match = Regex.Match(base.SubParams.Profile, "Stream (?<streamNumber>\\d+)");
			string value = match.Groups["streamNumber"].Value;
			string text = $"/stream{value}";
			return text;
		}
		if (base.SubParams.StreamType != Gardalor.StreamTypes.Main)
		{
			return "/stream2";
		}
		return "/stream1";
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
