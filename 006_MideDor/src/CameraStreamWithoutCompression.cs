/*
 * Builds the camera's HTTP stream URL for the main or sub stream, and pushes resolution and
 * frame-rate settings to the camera before streaming. Prepare takes the host and port from the
 * connection address, with port 80 when none is given, picks the stream path and stores the full
 * URL in ContentBase. It then hands control to the base Prepare, which reads ContentBase.
 * SetCameraSettings is static and does not depend on Prepare. It sends one SetMultimedia.cgi
 * request for each setting that the parameters do not leave to the camera, and logs each request
 * with its response.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System;
using System.Net;
using System.Threading;

public class CameraStreamWithoutCompression : VideoFrameStream
{
	public CameraStreamWithoutCompression(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool Prepare(CancellationToken b)
	{
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// int.Parse throws if the port part of the address is not numeric, so a malformed port
		// fails here rather than later when connecting.
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		if (subParams.StreamType == StreamTypes.Main)
		{
			Path2 = GetPrimaryStreamPath();
		}
		else if (subParams.StreamType == StreamTypes.Sub)
		{
			Path2 = GetSecondaryStreamPath();
		}
		// For a stream type other than Main or Sub, Path2 keeps whatever value it already had. If
		// that value is null or empty, Prepare fails without calling the base.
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
		// For a stream type other than Main or Sub, channel stays null, and string.Format writes
		// null as an empty string.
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
			// The host and port parsed from the address are used, so a path or options in it stay out.
			string resolutionResponse = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, channel, resolutionCode));
			Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, channel, resolutionCode) + Environment.NewLine + "Ответ:" + Environment.NewLine + resolutionResponse);
		}
		if (!subParams.IsUsingCamFrameRateSetting)
		{
			string fpsResponse = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, channel, subParams.LiveFrameRate));
			Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, channel, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + fpsResponse);
		}
	}
}
