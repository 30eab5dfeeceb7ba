/*
 * Builds the camera's HTTP stream URL for the main or sub stream, and pushes resolution, JPEG
 * quality and frame-rate settings to the camera over HTTP. Prepare takes the host and port from
 * the address, with port 80 by default, stores the full URL in ContentBase and then calls the base
 * Prepare. That order matters, because the base reads these fields. SetCameraSettings is static
 * and runs apart from any session. It sends one SetMultimedia.cgi request for each setting the
 * parameters do not leave to the camera, and logs each exchange.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System;
using System.Net;
using System.Threading;

public class HttpCameraStream2 : CompactStreamSessionBase
{
	public HttpCameraStream2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override bool Prepare(CancellationToken b)
	{
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		if (subParams.StreamType == StreamTypes.Main)
		{
			Path2 = GetPrimaryStreamPath();
		}
		else if (subParams.StreamType == StreamTypes.Sub)
		{
			Path2 = GetSecondaryStreamPath();
		}
		// If the stream type is neither Main nor Sub, Path2 is not assigned here. Prepare then
		// fails whenever Path2 is still null or empty.
		if (string.IsNullOrEmpty(Path2))
		{
			return false;
		}
		ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
		return base.Prepare(b);
	}

	protected override string GetPrimaryStreamPath()
	{
		return BuildStreamPath("0");
	}

	protected override string GetSecondaryStreamPath()
	{
		return BuildStreamPath("1");
	}

	private string BuildStreamPath(string b)
	{
		return "/GetStream.cgi?Video=" + b;
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
		string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		string channel = null;
		if (subParams.StreamType == StreamTypes.Main)
		{
			channel = "CH=0";
		}
		else if (subParams.StreamType == StreamTypes.Sub)
		{
			channel = "CH=1";
		}
		if (!subParams.IsUsingCamResolutionSetting)
		{
			string resolutionCode = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
			// These requests use the host and port parsed from the address, so a path or options in it
			// stay out of the URL.
			string resolutionResponse = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, channel, resolutionCode));
			Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, channel, resolutionCode) + Environment.NewLine + "Ответ:" + Environment.NewLine + resolutionResponse);
		}
		if (!subParams.IsUsingCamCompressionSetting)
		{
			// Integer division maps a higher compression level to a lower JPEG quality. Level 1
			// gives 400/4 = 100, level 3 gives 202/4 = 50, level 5 gives 4/4 = 1 and level 0 gives
			// 124.
			int quality = (499 - 99 * subParams.CompressionLevel) / 4;
			string qualityResponse = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", host, port, channel, quality));
			Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", host, port, channel, quality) + Environment.NewLine + "Ответ:" + Environment.NewLine + qualityResponse);
		}
		if (!subParams.IsUsingCamFrameRateSetting)
		{
			// LiveFrameRate is written with its default string form as the Fps value.
			string fpsResponse = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, channel, subParams.LiveFrameRate));
			Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, channel, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + fpsResponse);
		}
	}
}
