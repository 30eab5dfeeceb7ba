/*
 * Reads two camera settings over HTTP. The RTSP port defaults to 554 when the reply is empty or
 * unusable, and the audio encoding is mapped to an output codec with G711U as the fallback. Stream
 * providers call ReadRtspPort before opening RTSP, and the audio upload calls GetOutputCodec to
 * pick its request header.
 */
using System.Net;
using System.Net.Sockets;

using Basic;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

public static class CameraHelper
{
	private const int DefaultRtspPort = 554;

	public static int ReadRtspPort(string b, NetworkCredential c)
	{
		string r = HttpDeviceHelper.GetTextWithOptions(c, b, false, true, null, "\r\n", false, 15000);
		if (string.IsNullOrEmpty(r))
		{
			Logger.LogError("Ошибка при определении RTSP-порта", "653B1789-C428-4095-B27F-D1A833EEA987");
			return DefaultRtspPort;
		}
		// Takes the digits after "Network.RTSP.Port=", so a line "Network.RTSP.Port=8554" gives
		// 8554. With no match, an empty string goes to StringToInt with 554 as its second
		// argument.
		int result = Basic.ConvertHelper.StringToInt(System.Text.RegularExpressions.Regex.Match(r, "(?<=Network.RTSP.Port=)(\\d+)").ToString(), DefaultRtspPort);
		return result;
	}

	public static OutputSoundCodec GetOutputCodec(ConnectionParameters conParam)
	{
		NetworkCredential networkCredential = new NetworkCredential
		{
			Domain = conParam.Address,
			UserName = conParam.Login,
			Password = conParam.Password
		};
		// Unlike ReadRtspPort, this URL has no port part, and the credential's Domain holds the
		// camera address.
		string r = HttpDeviceHelper.GetTextWithOptions(networkCredential, string.Format("http://{0}{1}",
			conParam.Address,
			"/config.cgi?action=list&group=Audio"),
			true, true, null, "\r\n", false, 15000);
		if (string.IsNullOrEmpty(r))
		{
			Logger.LogError("Не удалось определить тип кодека", "965F0663-E23D-4B11-8EC6-8963F1B7B4FC");
			return new G711UOutputSoundCodec();
		}
		string value = System.Text.RegularExpressions.Regex.Match(r, "(?<=AudioEncoding=)(\\w+)").ToString();
		// Only the exact value "g721" selects G726 built with 32000 and Littlebit; any other
		// value, such as "g711", falls to G711U.
		if (value == "g721")
		{
			return new G726OutputSoundCodec(32000, GBitOrder.Littlebit);
		}
		return new G711UOutputSoundCodec();
	}
}
