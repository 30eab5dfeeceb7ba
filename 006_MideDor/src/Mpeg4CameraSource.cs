/*
 * Points a source built on MjpegStreamBase4 at the camera's /goform/mpeg4 path, and sends
 * resolution, frame rate and quality settings to the camera's config_video.cgi. Settings are
 * applied only where the stream parameters say the camera's own value is not used. Each setting is
 * a separate ASCII request, and each is logged whatever the outcome.
 */
using System; 
using System.Text; 
using System.Net; 
using Gardalor.Frames; 
using Gardalor.Frames.Video; 
using Gardalor; 
using Gardalor.RealTimeFrameProviding; 
using Basic.Device.CameraService; 
using Basic.Utils.Network; 
using System.Web; 

public class Mpeg4CameraSource: MjpegStreamBase4 
{ 
	public Mpeg4CameraSource(ConnectionParameters conParams, SubStreamParameters subParams) 
		: base(conParams, subParams) 
	{ 
		// If no port appears in the address, port 80 is used. A non-numeric port makes int.Parse
		// throw.
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address); 
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80")); 
		Path2 = "/goform/mpeg4"; 
		ContentBase = "http://" + host + ":" + port +Path2; 
	} 


	protected string GetExtraQueryString() 
	{ 
		return null; 
	} 

	protected string GetExtraHeaders() 
	{ 
		return null; 
	} 


	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) 
	{ 
		NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password); 

		string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address); 
		int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80")); 

		string response = null; 
		string url = null; 
		if (!subParams.IsUsingCamResolutionSetting) 
		{ 
			// The resolution code must have the form "WxH". Without an "x", Substring throws
			// outside any try.
			string sresolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution); 
			int xPos = sresolution.IndexOf("x"); 
			int width = int.Parse(sresolution.Substring(0,xPos)); 
			int height = int.Parse(sresolution.Substring(xPos+1, sresolution.Length-xPos-1)); 
			string resolution = "0"; 
			// The tests run from smallest to largest. Example: 176x144 gives "10", 352x288 gives
			// "8" and 1280x720 gives "7". Sizes that fit no band, such as 640x240, stay "0".
			if (width >= 160 & width < 320 & height >= 120 & height < 240) 
			{ 
				resolution = "10"; 
			} 
			else if (width >= 320 & width < 640 & height >= 240 & height < 480) 
			{ 
				resolution = "8"; 
			} 
			else if (width >= 640 && height >= 480) 
			{ 
				resolution = "7"; 
			} 
			url = string.Format("http://{0}/config_video.cgi", conParams.Address); 
			// The empty catch lets the frame-rate and quality requests go ahead even if this one
			// fails.
			try { response = CameraHttpClient3.SendRequest(cred, url, "f_Resolution=" + resolution, System.Text.Encoding.ASCII); } 
			catch 
			{ 
			} 
			Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine + response); 
		} 
		if (!subParams.IsUsingCamFrameRateSetting) 
		{ 
			url = string.Format("http://{0}/config_video.cgi", conParams.Address); 
			try { response = CameraHttpClient3.SendRequest(cred, url, "f_Framerate=" + subParams.LiveFrameRate, System.Text.Encoding.ASCII); } 
			catch 
			{ 
			} 
			Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine + response); 
		} 
		if (!subParams.IsUsingCamCompressionSetting) 
		{ 
			// The compression level is scaled by integer division. A level of 5 gives 20/10 = 2,
			// and 9 gives 3.
			int q = 4*subParams.CompressionLevel/10; 
			url = string.Format("http://{0}/config_video.cgi", conParams.Address); 
			try { response = CameraHttpClient3.SendRequest(cred, url, "f_Quality=" + q, System.Text.Encoding.ASCII); } 
			catch 
			{ 
			} 
			Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine + response); 
		} 
	} 
} 
