/*
 * Connects to a camera's live RTP stream after asking the camera over HTTP which port it serves
 * RTSP on. It also offers a static helper that rewrites the camera's codec resolution and frame
 * rate. Connect takes the host and HTTP port from the address and keeps the HTTP port in RtspPort.
 * The stream-path method then sets Path and queries the port, and only after that does Connect
 * swap Port over and call the base connect. SetCameraSettings reads the codec settings, replaces
 * one key and posts the whole set back, once for resolution and once for frame rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Net;

public class FcgiCameraStreamProvider : RtpOverHttpStreamProvider2
{
	/// <summary>
	/// Keeps the camera's HTTP port for QueryRtspPort, because Port itself is overwritten with the
	/// RTSP port once that is known.
	/// </summary>
	protected int RtspPort;
	public FcgiCameraStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}
	protected override bool Connect()
	{
		// The IP part of the address, or the whole address if none can be taken out.
		Host = NetworkAddressHelper.GetAddressPart(conParams.Address,
			Basic.Utils.Network.AddressPart.IpAddress, conParams.Address);
		Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
		RtspPort = Port;
		
		string port = "";
		if (subParams.StreamType == StreamTypes.PrimaryStream)
		{
			port = GetPrimaryStreamPath();
		}
		else if (subParams.StreamType == StreamTypes.SecondaryStream)
		{
			port = GetSecondaryStreamPath();
		}

		// An empty result means no rtspport key came back, or the stream type is neither primary
		// nor secondary; Connect then fails without calling the base.
		if (string.IsNullOrEmpty(port))
		{
			return false;
		}
		// int.Parse throws if the camera returned a non-numeric port.
		Port = int.Parse(port);
		return base.Connect();
	}
	protected override string GetPrimaryStreamPath()
	{
		Path = "/live/main"; 
		return QueryRtspPort();
	}

	protected override string GetSecondaryStreamPath()
	{
		Path = "/live/second";
		return QueryRtspPort();
	}

	private string QueryRtspPort()
	{
		Dictionary<string, string> streamInfo = HttpHelper3.GetKeyValues(CameraCredentials, string.Format("http://{0}:{1}{2}", Host, RtspPort, "/cgi-bin/action.fcgi?api=get_setup.network.service"));
		string zz= null;
		foreach (string key in streamInfo.Keys)
		{
			// Builds one key: value line per entry, only for the log; starting from null works
			// because concatenation treats null as empty, and with no keys the logged answer is
			// empty.
			zz = zz + key + ": " + streamInfo[key] + "\n";
		}
		Logger.Write("Определение порта данных." + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}{2}", Host, RtspPort, "/cgi-bin/action.fcgi?api=get_setup.network.service") + Environment.NewLine + "Ответ: " + zz);
		if (streamInfo.ContainsKey("rtspport"))
		{
			return streamInfo["rtspport"];
		}
		return null;
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);
		string hostName = NetworkAddressHelper.GetAddressPart(conParams.Address,
			Basic.Utils.Network.AddressPart.IpAddress, conParams.Address);
		int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

		string streamName = "";
		// Any stream type other than primary is treated as stream 1.
		if (subParams.StreamType == StreamTypes.PrimaryStream)
		{
			streamName = "0";
		}
		else
		{
			streamName = "1";
		}

		string query = "";
		//resolution
		
		string[] queryParts = null;
		if (subParams.IsUsingCamResolutionSetting == false)
		{
			string res = ResolutionFormatter.ToResolutionString(subParams.VideoResolution);
			query = HttpHelper3.SendRequest(cred,
				String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
				"action=get_setup&menu=video.codec", Encoding.ASCII);
			// The reply is a &-separated list of key=value pairs, all posted back unchanged except
			// the one replaced.
			queryParts = query.Split(new char[] { '&' });
			for (int i = 0; i < queryParts.Length; i++)
			{
				// Contains, not an exact key match: the first part holding resolution0 or
				// resolution1 anywhere is replaced; if none does, the settings go back as read.
				if (queryParts[i].Contains("resolution" + streamName))
				{
					queryParts[i] = ("resolution" + streamName + "=" + res);
					break;
				}
			}
			string query2 = "action=set_setup&menu=video.codec&" + string.Join("&", queryParts);
			Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine +
				"Запрос: " + query2);

			string confirm2 = HttpHelper3.SendRequest(cred,
				String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
				query2, Encoding.ASCII);
			Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine +
				"Ответ: " + confirm2);
		}

		//fps
		if (subParams.IsUsingCamFrameRateSetting == false)
		{
			// Fetched again, so the frame-rate post is built from a fresh reply and not from the
			// one edited above.
			query = HttpHelper3.SendRequest(cred,
				String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
				"action=get_setup&menu=video.codec", Encoding.ASCII);
			queryParts = query.Split(new char[] { '&' });
			for (int i = 0; i < queryParts.Length; i++)
			{
				if (queryParts[i].Contains("fps" + streamName))
				{
					// For stream 1 at LiveFrameRate 15 this gives fps1=15.
					queryParts[i] = "fps" + streamName + "=" + subParams.LiveFrameRate;
					break;
				}
			}
			string query2 = "action=set_setup&menu=video.codec&" + string.Join("&", queryParts);
			Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine +
				"Запрос: " + query2);

			string confirm2 = HttpHelper3.SendRequest(cred,
				String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
				query2, Encoding.ASCII);
			Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine +
				"Ответ: " + confirm2);
		}
	}
}
