/*
 * Provides an RTSP stream for the camera and pushes video settings to it over HTTP. GetTcpPort
 * reads the RTSP port from the camera's network settings page and falls back to 554. GetMediaPath
 * chooses the track by stream type and, with sound on, also extends auxiliaryText. The static
 * SetCameraSettings turns the requested resolution and frame rate into camera codes. It sends each
 * code in its own request to myEgi.egi and skips any setting left to the camera.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Network;
using Gardalor.Frames.Video;
using Basic.Network.Http;
using Basic.Utils.Network;
using Timer = System.Timers.Timer;

public class UnicStreamProvider : RtspFrameProvider
{
	#region Constructors

	public UnicStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		// Keep-alive is turned off on the RTSP client for every instance, right after the base
		// constructor has run.
		client.UseKeepAlive = false;
	}

	#endregion
	#region Private Methods

	protected override int GetTcpPort()
	{
		int		vRTSPPort;
		try
		{
			// Requests the network settings page and takes its key-value pairs. The RTSP port is
			// searched for among the keys, not the values.
			Dictionary<string, string> vEGetAnswer = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}{1}", conParams.Address, "/manager/network.html"));

			string			vRTSPTag = "";
			foreach (string vForIter in vEGetAnswer.Keys)
			{
				// Only the first key that contains the NET_RTSPPORT input markup is used. If none
				// matches, the extraction below runs on an empty string.
				if (vForIter.Contains("<td><input name=\"NET_RTSPPORT\" id=\"NET_RTSPPORT\""))
				{
					vRTSPTag = vForIter;
					break;
				}
			}

			// Takes the text after value= between double quotes. A result that is not an integer
			// falls back to 554.
			vRTSPTag = TextParser.GetFieldValue(vRTSPTag, "value=", new char[] { '\"' }, new char[] { '\"' });
			if (!int.TryParse(vRTSPTag, out vRTSPPort))
				return 554;
		}
		catch (Exception vEx)
		{
			// Any exception from the request or the parsing is logged with its message and also
			// yields 554, so the method returns a port in every case.
			Logger.Log("Ошибка при попытке получить RTSP-порт через GET-запрос. Возможно требуется изменить прошивку камеры на V1.103A-006. По умолчанию установлен порт 554" + vEx.Message);
			vRTSPPort = 554;
		}

		return vRTSPPort;
	}

	protected override string GetMediaPath()
	{
		string		vTrackId = null;
		// A stream type other than Default or Extra leaves the track id null.
		if (subParams.StreamType == Gardalor.StreamTypes.Default)                                //--- видео
		{
			vTrackId = GetStreamPathMain();
		}
		else if (subParams.StreamType == Gardalor.StreamTypes.Extra)                //--- доп поток видео
		{
			vTrackId = GetStreamPathSub();
		}

		// Read on every call, so the sound setting at the moment of each call decides whether
		// auxiliaryText grows.
		if (conParams.IsSoundOn == true)
		{
			// The audio suffix is appended to auxiliaryText, not to the returned track id, and is appended
			// again on each call while sound is on.
			auxiliaryText +="+audio1";
		}

		return vTrackId;
	}

    protected string GetStreamPathMain()
    {
	    return "/video1";
    }

    protected string GetStreamPathSub()
    {
	    return "/video1s";
    }

	#endregion
	#region Public Methods

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential	vCredential = new NetworkCredential(conParams.Login, conParams.Password);
		string				vAddress	= AddressParser.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
		// A port part that is not numeric throws here, before any request is sent.
		int					vPort       = Int32.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		//---: --- Изменение разрешения видео
		string				vAnswer = null;
		string				vUrl    = null;
		if (!subParams.IsUsingCamResolutionSetting)
		{
			string		vSetupResolution		= ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
			// Width is read from index 3 up to the first 'x', and height from after the 'x' to the
			// end. The code must therefore carry three leading characters. A code without an 'x',
			// or with non-digits in those places, throws. Example: three leading characters
			// followed by 1280x720 give width 1280 and height 720.
			int			vPointLoc				= vSetupResolution.IndexOf('x');

			int			vWidth					= Int32.Parse(vSetupResolution.Substring(3, vPointLoc - 3));
			int			vHeight					= Int32.Parse(vSetupResolution.Substring(vPointLoc + 1, vSetupResolution.Length - vPointLoc - 1));

			// The bands are tested in order and the first match wins. A size that matches no band
			// keeps "0", the same code that 720x480 gets. For example, 320x240 stays "0", while
			// 1280x720 falls in the 1280–1440 by 720–960 band and gets "16".
			string		vCompressionTypeSet		= "0";
			if (vWidth >= 352 && vWidth < 640 && vHeight >= 240 && vHeight < 288)
				vCompressionTypeSet = "3";
			else if (vWidth >= 352 && vWidth < 640 && vHeight >= 288 && vHeight < 480)
				vCompressionTypeSet = "7";
			else if (vWidth >= 352 && vWidth < 640 && vHeight >= 480 && vHeight < 576)
				vCompressionTypeSet = "2";
			else if (vWidth >= 352 && vWidth < 640 && vHeight >= 576)
				vCompressionTypeSet = "6";
			else if (vWidth >= 640 && vWidth < 720 && vHeight >= 480)
				vCompressionTypeSet = "8";
			else if (vWidth >= 720 && vWidth < 800 && vHeight >= 240 && vHeight < 288)
				vCompressionTypeSet = "1";
			else if (vWidth >= 720 && vWidth < 800 && vHeight >= 288 && vHeight < 480)
				vCompressionTypeSet = "5";
			else if (vWidth >= 720 && vWidth < 800 && vHeight >= 480 && vHeight < 576)
				vCompressionTypeSet = "0";
			else if (vWidth >= 720 && vWidth < 800 && vHeight >= 576 && vHeight < 600)
				vCompressionTypeSet = "4";
			else if (vWidth >= 800 && vWidth < 1024 && vHeight >= 600 && vHeight < 768)
				vCompressionTypeSet = "9";
			else if (vWidth >= 1024 && vWidth < 1280 && vHeight >= 768)
				vCompressionTypeSet = "10";
			else if (vWidth >= 1280 && vWidth < 1440 && vHeight >= 720 && vHeight < 960)
				vCompressionTypeSet = "16";
			else if (vWidth >= 1280 && vWidth < 1440 && vHeight >= 960 && vHeight < 1024)
				vCompressionTypeSet = "11";
			else if (vWidth >= 1280 && vWidth < 1440 && vHeight >= 1024)
				vCompressionTypeSet = "12";
			else if (vWidth >= 1440 && vWidth < 1600 && vHeight >= 900)
				vCompressionTypeSet = "13";
			else if (vWidth >= 1600 && vWidth < 1680 && vHeight >= 900)
				vCompressionTypeSet = "14";
			else if (vWidth >= 1680 && vWidth < 1920 && vHeight >= 1050 && vHeight < 1080)
				vCompressionTypeSet = "15";
			else if (vWidth >= 1920 && vHeight >= 1080)
				vCompressionTypeSet = "17";

			//---: --- http://192.168.191.171/myEgi.egi?VID_RESOLUTION=0
			vUrl = string.Format("http://{0}/myEgi.egi", conParams.Address);
			// Sends VID_RESOLUTION with the chosen code as ASCII request data, using the camera
			// credentials. The reply is only logged, and its content is not checked.
			vAnswer = CameraHttpClient3.SendRequest(vCredential, vUrl, "VID_RESOLUTION=" + vCompressionTypeSet, Encoding.ASCII);
			Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + vUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + vAnswer);
		}

		//---: --- Изменение FPS
		if (!subParams.IsUsingCamFrameRateSetting)
		{
			string		vSetFps = "0";
			// Only the listed rates have their own code. Any other value, such as 7 or 12, gets
			// "0", the same code as 30.
			switch (subParams.LiveFrameRate)
			{
				case	1:  vSetFps = "11"; break;
				case	2:  vSetFps = "10"; break;
				case	3:  vSetFps = "9"; break;
				case	4:  vSetFps = "8"; break;
				case	5:  vSetFps = "7"; break;
				case	6:  vSetFps = "6"; break;
				case	8:  vSetFps = "5"; break;
				case	10: vSetFps = "4"; break;
				case	15: vSetFps = "3"; break;
				case	20: vSetFps = "2"; break;
				case	25: vSetFps = "1"; break;
				case	30: vSetFps = "0"; break;
				default:	vSetFps = "0"; break;
			}

			//---: --- http://192.168.191.171/myEgi.egi?VID_FRAMERATE=5
			vUrl = string.Format("http://{0}/myEgi.egi", conParams.Address);
			// Resolution and frame rate go in separate requests, each sent only when the ipAddress does
			// not leave that setting to the camera.
			vAnswer = CameraHttpClient3.SendRequest(vCredential, vUrl, "VID_FRAMERATE=" + vSetFps, Encoding.ASCII);
			// As with the resolution, the camera's answer is logged and nothing is raised from its
			// content.
			Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + vUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + vAnswer);
		}
	}

	#endregion
}
