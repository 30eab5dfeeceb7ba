/*
 * Opens a Mobotix MJPEG stream by building the faststream.jpg URL from the connection address and
 * sub-stream options before the base class connects, and can also push resolution, compression and
 * frame-rate settings to the camera. The stream request carries no authentication token or
 * payload. SetCameraSettings is static and does not need an open stream. It sends up to three
 * control requests, each only when the matching camera-side setting is not in use, and logs every
 * request and response.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class MobotixMjpegSubStream : JpegSubStream
{
	/// <summary>
	/// Builds the query tail appended to the stream URL. With the camera frame rate not in use and
	/// LiveFrameRate 25, fps is added as "25.0". A non-empty AdditionalParams is joined after it
	/// with "&amp;".
	/// </summary>
	private string GetControlBuildString()
	{
		NameValueCollection _request_paramets_nvc = new NameValueCollection();

		if (!this.subParams.IsUsingCamFrameRateSetting)
		{
			_request_paramets_nvc.Add("fps", subParams.LiveFrameRate.ToString() + ".0");
		}

		string str = ClientInfo.BuildQueryString(_request_paramets_nvc);

		if ((subParams.AdditionalParams != null) && (subParams.AdditionalParams.Length > 0)) 
		{ 
			str = string.Join("&", new string[] { str, subParams.AdditionalParams });
		}

		// When no parameters were produced at all, "&fps=0" is sent instead, so the tail is never
		// empty.
		if (string.IsNullOrEmpty(str))
		{
			str = "&fps=0";
		}

		return str;
	}

	public MobotixMjpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken token)
	{
		// The host falls back to the whole address and the port to 80, and int.Parse throws if the
		// port part is not a number.
		_address = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		controlPort = int.Parse(AddressResolver.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		_pathTail = "/control/faststream.jpg?stream=full&needlength";

		_queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, GetControlBuildString());

		if (subParams.StreamType == Gardalor.StreamTypes.Extra)
		{
			_queryUrl = _queryUrl + "&preview";
		}

		// The fields above must be set before the base OpenStream runs.
		return base.OpenStream(token);
	}

	protected override string GetAuthenticationToken()
	{
		return null;
	}

	protected override string GetRequestPayload()
	{
		return null;
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		var cred = new NetworkCredential(conParams.Login, conParams.Password);

		string connectionAddress = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		int connectionPort = int.Parse(AddressResolver.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		if (!subParams.IsUsingCamResolutionSetting)
		{
			string resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

			string request = string.Format(@"http://{0}/control/control?set&section=general&size={1}", conParams.Address, resolution);
			ErrorLogger.LogMessage("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + request);

			string response = HttpDeviceHelper.SendRequest(cred, request);

			ErrorLogger.LogMessage("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + response);
		}

		if (!subParams.IsUsingCamCompressionSetting)
		{
			int reduceMode = 0;

			// Compression levels map to reduced_mode as follows: below 4 gives -1, 4 to 6 gives 0,
			// and 7 and above gives 1, each bounded by CompressionRange. A level outside that
			// range keeps 0. For example, level 5 sends 0, and level 8 sends 1 when MaxValue is at
			// least 8.
			if (4 > subParams.CompressionLevel && subParams.CompressionLevel >= subParams.CompressionRange.MinValue)
			{
				reduceMode = -1;
			}
			else if (7 > subParams.CompressionLevel && subParams.CompressionLevel >= 4)
			{
				reduceMode = 0;
			}
			else if (subParams.CompressionRange.MaxValue >= subParams.CompressionLevel && subParams.CompressionLevel >= 7)
			{
				reduceMode = 1;
			}

			string request = string.Format(@"http://{0}/control/control?set&section=general&reduced_mode={1}", conParams.Address, reduceMode);
			ErrorLogger.LogMessage("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);

			string response = HttpDeviceHelper.SendRequest(cred, request);

			ErrorLogger.LogMessage("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + response);
		}

		if (!subParams.IsUsingCamFrameRateSetting)
		{
			// The literal "00" after the rate sends the value times 100, so LiveFrameRate 25 goes
			// out as 2500.
			string request = string.Format(@"http://{0}/control/control?set&section=general&framerate100={1}00", conParams.Address, subParams.LiveFrameRate);
			ErrorLogger.LogMessage("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);

			string response = HttpDeviceHelper.SendRequest(cred, request);

			ErrorLogger.LogMessage("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + response);
		}
	}
}
