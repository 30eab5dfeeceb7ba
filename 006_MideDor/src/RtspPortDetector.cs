/*
 * Reads a device's RTSP port from the rtsp_port element of an HTTP page, and falls back to 553.
 */
using System.Net;
using System.Text.RegularExpressions;
using Basic;
using Basic.Protocols.Http;

internal static class RtspPortDetector
{
	const int DefaultRtspPort = 553;
	
	public static int DetectRtspPort(string url, NetworkCredential credential) 
	{
		// The request times out after 15000 ms. A null or empty reply logs an error and returns
		// 553.
		string result = HttpDeviceHelper.GetTextWithOptions(credential, url, false, true, null, "\r\n", false, 15000);
		if (string.IsNullOrEmpty(result))
		{
			Logger.LogError("Ошибка при определении RTSP-порта", "105D5A1D-3BB1-457A-A274-A4CA34964645");
			return DefaultRtspPort;
		}
		else
		{
			// This captures the digits after <rtsp_port>. With no match it gives an empty string,
			// which is passed to StringToInt with DefaultRtspPort as the fallback value.
			var matched = Regex.Match(result, "(?<=<rtsp_port>)(\\d+)").ToString();
			var port = Basic.ConvertHelper.StringToInt(matched, DefaultRtspPort);
			
			return port;
		}
	}
}
