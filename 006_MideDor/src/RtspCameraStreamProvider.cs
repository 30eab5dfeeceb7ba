/*
 * Builds an RTSP address for a camera's primary or secondary video, with an optional audio suffix,
 * and connects to it without HTTP tunnelling. The RTSP port is not taken from the address. Each
 * stream-path method first scrapes it from the camera's network settings page, falling back to
 * 554, and Connect builds ContentBase only after that. SetCameraSettings turns the requested
 * resolution and frame rate into the camera's own numeric codes. It sends each code as a separate
 * request to myEgi.egi and logs the reply.
 */
using System;
using System.Net;
using System.IO;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary> Camera driver for IP8172P (v1.103A-006 2011-10-27). </summary>
public class RtspCameraStreamProvider : RtpOverHttpStreamProvider2
{
    #region LifeCycle
    public RtspCameraStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
		// RTSP is reached directly on the detected port, not through HTTP.
		UseHttpTunneling = false;
    }
	#endregion

	protected override bool Connect()
	{
		Host = NetworkAddressHelper.GetAddressPart(conParams.Address, 
			Basic.Utils.Network.AddressPart.IpAddress, conParams.Address);
		// Provisional HTTP port, kept only if the stream type is neither primary nor secondary;
		// otherwise DetectRtspPort overwrites it.
		Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

		if (subParams.StreamType == StreamTypes.PrimaryStream)
		{
			Path = GetPrimaryStreamPath();
		}
		else if(subParams.StreamType == StreamTypes.SecondaryStream)
		{
			Path = GetSecondaryStreamPath();
		}
		
		if (conParams.IsSoundOn)
		{
			Path += "+audio1";			
		}

		ContentBase = string.Format("rtsp://{0}:{1}{2}", 
			Host, Port, Path);
		return base.Connect();
	}

	protected override string GetPrimaryStreamPath()
	{
		// Called for its effect on Port; the returned path itself is fixed.
		DetectRtspPort();
		return "/video1";
	}

	protected override string GetSecondaryStreamPath()
	{
		DetectRtspPort();
		return "/video1s";
	}

	/// <summary> Получает действительный RTSP-порт, который использует IP-камера. </summary>
	private void DetectRtspPort()
	{
		try // возможно придется поменять прошивку камеры на v1.103A-006
		{
			var zz = HttpHelper3.GetKeyValues(CameraCredentials,
				String.Format("http://{0}{1}", conParams.Address, "/manager/network.html"));
			string gg = "";
			foreach (string key in zz.Keys)
			{
				// The port's input tag is looked for among the keys GetKeyValues returned, by its
				// HTML markup; if none matches, gg stays empty.
				if (key.Contains("<td><input name=\"NET_RTSPPORT\" id=\"NET_RTSPPORT\""))
				{
					gg = key;
					break;
				}
			}
			// Takes the quoted text after value= in that tag.
			gg = ConfigParser.ExtractValue(gg, "value=", new char[] { '"' }, new char[] { '"' });
			// If the text does not parse, Port falls back to 554, as an exception does.
			if (!int.TryParse(gg, out Port))
				Port = 554;
		}
		catch (Exception ex)
		{
			Logger.Write("Ошибка при попытке получить RTSP-порт через GET-запрос. " +
				"Возможно требуется изменить прошивку камеры на V1.103A-006. По умолчанию установлен порт 554" + ex.Message);
			// Every path through this method sets Port, so Connect always builds its address with
			// some port.
			Port = 554;
		}
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);
		string hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, 
			Basic.Utils.Network.AddressPart.IpAddress, conParams.Address);
		int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

		string confirm = null;
		string query = null;
		//resolution
		if (subParams.IsUsingCamResolutionSetting == false)
		{
			// The resolution string is read as a three-character prefix, a width, an x and a
			// height: with the x at index 7, the width is characters 3 to 6 and the height is
			// everything after the x.
			int t = ResolutionFormatter.ToResolutionString(subParams.VideoResolution).IndexOf("x");
			int it = int.Parse(ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Substring(
				3, t - 3));
			int ito = int.Parse(ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Substring(
				t + 1, ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Length - t -1));

			// Kept when no branch matches: 1920x1050 matches none, since the 1680 band needs a
			// width below 1920 and the last branch needs a height of 1080 or more.
			string resolution = "0"; //720
			// Branches are tried in order and the first match wins; widths below 352 always keep
			// the default.
			if (it >= 352 && it < 640 && ito >= 240 && ito < 288)
			{
				resolution = "3";
			}
			else if (it >= 352 && it < 640 && ito >= 288 && ito < 480)
			{
				resolution = "7";
			}
			else if (it >= 352 && it < 640 && ito >= 480 && ito < 576)
			{
				resolution = "2";
			}
			else if (it >= 352 && it < 640 && ito >= 576) //>= 576
			{
				resolution = "6";
			}
			else if (it >= 640 && it < 720 && ito >= 480)
			{
				resolution = "8";
			}
			else if (it >= 720 && it < 800 && ito >= 240 && ito < 288)
			{
				resolution = "1";
			}
			else if (it >= 720 && it < 800 && ito >= 288 && ito < 480)
			{
				resolution = "5";
			}
			else if (it >= 720 && it < 800 && ito >= 480 && ito < 576) //720
			{
				resolution = "0";
			}
			else if (it >= 720 && it < 800 && ito >= 576 && ito < 600)
			{
				resolution = "4";
			}
			else if (it >= 800 && it < 1024 && ito >= 600 && ito < 768)
			{
				resolution = "9";
			}
			else if (it >= 1024 && it < 1280 && ito >= 768)
			{
				resolution = "10";
			}
			else if (it >= 1280 && it < 1440 && ito >= 720 && ito < 960) //1280x720
			{
				resolution = "16";
			}
			else if (it >= 1280 && it < 1440 && ito >= 960 && ito < 1024) //1280x960
			{
				resolution = "11";
			}
			else if (it >= 1280 && it < 1440 && ito >= 1024) //1280x1024
			{
				resolution = "12";
			}
			else if (it >= 1440 && it < 1600 && ito >= 900)
			{
				resolution = "13";
			}
			else if (it >= 1600 && it < 1680 && ito >= 900)
			{
				resolution = "14";
			}
			else if (it >= 1680 && it < 1920 && ito >= 1050 && ito < 1080)
			{
				resolution = "15";
			}
			else if(it >= 1920 && ito >= 1080)
			{
				resolution = "17";
			}
			
			query = string.Format("http://{0}/myEgi.egi", conParams.Address);
			// The code goes as VID_RESOLUTION in the request data, and the camera's reply is only
			// logged, not checked.
			confirm = HttpHelper3.SendRequest(cred, query, "VID_RESOLUTION=" + resolution,
				System.Text.Encoding.ASCII);
			Logger.Write("Смена разрешения." + Environment.NewLine +
				"Запрос: " + query + Environment.NewLine + "Ответ: " + Environment.NewLine + confirm);
		}

		//fps
		if (subParams.IsUsingCamFrameRateSetting == false)
		{
			string fps = "0"; //30
			// Only the listed rates have their own code; others such as 7 or 12 fall to the
			// default, which is the same code as 30.
			switch (subParams.LiveFrameRate)
			{
				case 1:
					fps = "11";
					break;
				case 2:
					fps = "10";
					break;
				case 3:
					fps = "9";
					break;
				case 4:
					fps = "8";
					break;
				case 5:
					fps = "7";
					break;
				case 6:
					fps = "6";
					break;
				case 8:
					fps = "5";
					break;
				case 10:
					fps = "4";
					break;
				case 15:
					fps = "3";
					break;
				case 20:
					fps = "2";
					break;
				case 25:
					fps = "1";
					break;
				case 30:
					fps = "0";
					break;
				default:
					fps = "0";
					break;
			}
			query = string.Format("http://{0}/myEgi.egi", conParams.Address);
			// Sent in a request of its own after the resolution one, again with the reply only
			// logged.
			confirm = HttpHelper3.SendRequest(cred, query, "VID_FRAMERATE=" + fps,
				System.Text.Encoding.ASCII);
			Logger.Write("Смена фпс." + Environment.NewLine + "Запрос: " + query + Environment.NewLine + "Ответ: " + Environment.NewLine + confirm);
		}
	}
}
