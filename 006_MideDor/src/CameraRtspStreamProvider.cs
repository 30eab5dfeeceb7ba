/*
 * Connects to a camera's RTSP stream, building the rtsp URL from the configured address and, for
 * primary and secondary streams, from a fixed path plus the RTSP port the camera reports over
 * HTTP. Process parses the address into the shared camIpAddr, controlPort and camStreamPart
 * fields, lets the path methods overwrite controlPort, and only then builds connString and hands
 * off to the base processing. A static helper separately pushes a frame rate to the camera,
 * snapped to the rates in availableFps.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Drawing;
using Basic.Utils.Network;

//http://192.168.0.88:80/cgi-bin/Param.cgi?action=update&video.framerate=5
//http://192.168.0.88/cgi-bin/Param.cgi?action=list&group=rtp.rtspport
//rtsp://192.168.0.88:554/main
public class CameraRtspStreamProvider : RtspProviderBase
{
	public CameraRtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : 
		base(conParams, subParams)
	{
		IsDataStreaming = true;
		UseParametersFromCamera = false;
		IsVideoTimestampSupport = false;
	}

	protected override bool Process(System.Threading.CancellationToken token)
	{
		camIpAddr = NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Address, conParams.Address);
		// Port 554 is used when the address carries none; GetCamPort may still replace it below,
		// so the camera's reported port wins over the configured one.
		controlPort = int.Parse(NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Port, "554"));
		camStreamPart = NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.ExtendedInfo, string.Empty);

		// Any other stream type keeps the path taken from the address.
		if (subParams.StreamType == StreamTypes.Secondary)
			camStreamPart = GetSubPath();
		else if (subParams.StreamType == StreamTypes.Primary)
			camStreamPart = GetMainPath();

		connString = String.Format("rtsp://{0}:{1}{2}", camIpAddr, controlPort, camStreamPart);
		return base.Process(token);
	}

	protected override string GetMainPath()
	{
		GetCamPort();
		return "/main";
	}

	protected override string GetSubPath()
	{
		GetCamPort();
		return "/sub";
	}

	void GetCamPort()
	{
		var portResp = CameraHttpClient3.SimpleHTTPGET(CameraCredentials, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
		// controlPort keeps its current value when the reply value is not a number.
		int reportedPort;
		if (int.TryParse(portResp["rtp.rtspport"], out reportedPort))
			controlPort = reportedPort;
	}

	#region Настройка камеры

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		System.Net.NetworkCredential creds = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
		string camIpAddr = NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Address, conParams.Address);
		int camHttpPort = int.Parse(NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Port, "80"));
		try
		{
			// The request is sent only when the stream should not keep the camera's own frame
			// rate; failures inside the try are logged, not thrown.
			if (!subParams.IsUsingCamFrameRateSetting)
			{
				int _fps = roundUpFPS(subParams.LiveFrameRate);
				string req = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, _fps);
				Logger.AddToLogFile("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + req);

				var pnl = CameraHttpClient3.GET(creds, req);

				Logger.AddToLogFile("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + pnl);

				ThreadHelper.Sleep(1000);
			}
		}
		catch (Exception ex)
		{ Logger.AddToLogFile("Error changing the settings on the camera for the H264 codec:" + ex.Message); }
	}

	/// <summary>
	/// Picks the nearest entry of availableFps by absolute difference; the strict comparison keeps
	/// the earlier, lower rate on ties. Example: 10 gives differences 9, 5, 5, 20 and returns 5; 12
	/// returns 15; 0 returns 1.
	/// </summary>
	static int roundUpFPS(int fps)
	{
		int rounded = 1;
		int diff = Math.Abs(availableFps[0] - fps);
		// идём по списку доступных настроек fps
		for (int i = 0; i < availableFps.Length; i++)
		{
			// считаем разницу между заданным ФПС и перебираемым
			int currentDiff = Math.Abs(availableFps[i] - fps);
			if (currentDiff < diff)
			{ rounded = availableFps[i]; // Пока разница больше порога записываем в качестве ближайшего
				diff = currentDiff; }
		}
		return rounded;
	}

	static int[] availableFps = new int[] { 1, 5, 15, 30 };
	#endregion
}
