using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class CameraHttpSource : CameraStreamBase2
{
	/// <summary>
	/// Sets the base-class flags the same way for every instance: keep-alive on, audio and video
	/// track requests off.
	/// </summary>
	public CameraHttpSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		sendKeepAlive = true;
		requestAudioTrack = false;
		requestVideoTrack = false;
	}

	protected override bool TryConnect(CancellationToken cancel)
	{
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
		// When the address has no port part, 554 is used; an address ending in :8554 gives 8554,
		// and int.Parse throws if that part is not numeric.
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
		Path2 = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Suffix, string.Empty);
		// For live streams the device query can replace the port just parsed, and the path it
		// returns is discarded. This must run before ContentBase is built so that the final port
		// goes into it.
		if (subParams.StreamType == StreamTypes.LIVE)
			GetStreamPath();
		ContentBase = string.Format("rtsp://{0}:{1}", host, port);

		return base.TryConnect(cancel);
	}

	/// <summary>
	/// Called here only to update port; it yields no path.
	/// </summary>
	protected override string GetStreamPath()
	{
		SetPortFromWebRequest();
		return null;
	}

	protected override string GetCameraUri()
	{
		return null;
	}

	private void SetPortFromWebRequest()
	{
		// The request goes to the whole configured address, port included if there is one, and the
		// reply is read by the parameter name rtp.rtspport.
		var response = CameraHttpClient3.GetWebPageContent(Credentials2, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
		// If the reply does not parse, the prior port value is kept.
		int reportedPort;
		if (int.TryParse(response["rtp.rtspport"], out reportedPort))
			port = reportedPort;
	}

	/// <summary>
	/// Accepts only 320x240 and 640x480 and frame rates from 1 to 24. Any other resolution is
	/// logged and ends the method, so compression and frame rate are not sent either. An exception
	/// from any request is logged and likewise skips the remaining settings.
	/// </summary>
	public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		var credentials = new NetworkCredential(conParams.Login, conParams.Password);
		var host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
		var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		try
		{
			//set resolution
			if (!subParams.IsUsingCamResolutionSetting)
			{
				var resolutionValue = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

				if (resolutionValue == "320x240")
					resolutionValue = "1";
				else if (resolutionValue == "640x480")
					resolutionValue = "2";
				else
				{
					Logger.Log("Недопустимое разрешение: " + resolutionValue);
					return;
				}

				var resolutionRequest = string.Format("{0}{1}", string.Format("http://{0}/cgi-bin/Param.cgi?action=update&", conParams.Address), "video.resolution=" + resolutionValue);
				Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + resolutionRequest);
				var resolutionResponse = CameraHttpClient3.SendRequest(credentials, resolutionRequest);

				Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resolutionResponse);
				// Every update is followed by a one-second wait before the next setting is sent.
				ThreadHelper.Wait(1000);
			}

			if (!subParams.IsUsingCamCompressionSetting)
			{
				SetCompression(subParams, conParams, credentials);
			}

			if (!subParams.IsUsingCamFrameRateSetting)
			{
				SetFramerate(subParams, conParams, credentials, 1, 24);
			}
		}
		catch (Exception ex)
		{
			Logger.Log("Ошибка при смене настроек на камере для кодека H264:" + ex.Message);
			return;
		}
	}

	/// <summary>
	/// Follows the same sequence as SetCameraSettings, but maps 352x240 to 1 and 704x480 to 3, and
	/// accepts frame rates from 1 to 30. An unsupported resolution or a failing request stops the
	/// rest in the same way.
	/// </summary>
	public static void SetNVSSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		var credentials = new NetworkCredential(conParams.Login, conParams.Password);
		var host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
		var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		try
		{
			//set resolution
			if (!subParams.IsUsingCamResolutionSetting)
			{
				var resolutionValue = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

				if (resolutionValue == "352x240")
					resolutionValue = "1";
				else if (resolutionValue == "704x480")
					resolutionValue = "3";
				else
				{
					Logger.Log("Недопустимое разрешение: " + resolutionValue);
					return;
				}

				var resolutionRequest = string.Format("{0}{1}", string.Format("http://{0}/cgi-bin/Param.cgi?action=update&", conParams.Address), "video.resolution=" + resolutionValue);
				Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + resolutionRequest);
				var resolutionResponse = CameraHttpClient3.SendRequest(credentials, resolutionRequest);

				Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resolutionResponse);
				ThreadHelper.Wait(1000);
			}				

			if (!subParams.IsUsingCamCompressionSetting)
			{
				SetCompression(subParams, conParams, credentials);
			}

			if (!subParams.IsUsingCamFrameRateSetting)
			{
				SetFramerate(subParams, conParams, credentials, 1, 30);
			}
		}
		catch (Exception ex)
		{
			Logger.Log("Ошибка при смене настроек на видеосервере для кодека H264:" + ex.Message);
			return;
		}
	}

    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int minFps, int maxFps)
	{
        // Both bounds are inclusive. A rate outside them, such as 25 against the camera's 1..24,
        // is only logged: no request is sent and no exception is raised.
        if (subParams.LiveFrameRate >= minFps && subParams.LiveFrameRate <= maxFps)
        {
            var frameRateValue = subParams.LiveFrameRate.ToString();
            var frameRateRequest = string.Format("{0}{1}", string.Format("http://{0}/cgi-bin/Param.cgi?action=update&", conParams.Address), "video.framerate=" + frameRateValue);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + frameRateRequest);
            var frameRateResponse = CameraHttpClient3.SendRequest(credentials, frameRateRequest);

            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + frameRateResponse);
            ThreadHelper.Wait(1000);
        }
		else
		{
            Logger.Log("Недопустимое значение ФПС: " + subParams.LiveFrameRate.ToString());
		}
	}

	private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials)
	{
		int compression;
		// Reverses the compression level into the bitrate value: level 1 gives 10, level 3 gives
		// 8, level 10 gives 1, and zero or a negative level gives 10.
		if (subParams.CompressionLevel > 0)
		{
			compression = 10 - subParams.CompressionLevel + 1;
		}
		else
		{
			compression = 10;
		}
		// Unlike resolution and frame rate, this value is sent without a range check.
		var compressionRequest = string.Format("{0}{1}", string.Format("http://{0}/cgi-bin/Param.cgi?action=update&", conParams.Address), "video.bitrate=" + compression);
		Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + compressionRequest);
		var compressionResponse = CameraHttpClient3.SendRequest(credentials, compressionRequest);

		Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + compressionResponse);
		ThreadHelper.Wait(1000);
	}
}
