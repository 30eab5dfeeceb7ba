/*
 * Reads the camera's RTSP access path and port over HTTP before the H.264 substream starts, and
 * separately pushes resolution, compression and frame-rate choices to the camera through its CGI
 * parameter pages. OnStarting takes the host from the connection address, then calls
 * GetRtspSuffix. GetRtspSuffix fetches the admin parameter list, parses key=value lines ended by
 * carriage returns, and sets the RTSP path and, when a value is present, the port before the base
 * start runs. SetCameraSettings is static and needs no stream instance: it finds the first stream
 * slot the camera reports as MPEG-4 and sends one setparam request for each setting the caller
 * does not leave to the camera.
 */
using System;
using ParamParser = ResponseParser;

using Gardalor.RealTimeFrameProviding;

using System.Threading;




using System.Text;

using System.Collections.Generic;

using System.Net;








public class CgiCameraStream : Ganz_MP_xDNCam_H264_SubStream
{
	public CgiCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool OnStarting(CancellationToken b)
	{
		// The host part is stored before GetRtspSuffix runs, while GetRtspSuffix itself uses the
		// full address, including any port, for its HTTP request.
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, string.Empty);
		Path2 = GetRtspSuffix();
		// GetRtspSuffix returns null when the HTTP status is not OK, and a parsed reply gives a
		// string starting with "/", so start is refused only in the non-OK case.
		if (string.IsNullOrEmpty(Path2))
		{
			return false;
		}
		return base.OnStarting(b);
	}

	protected override string GetRtspSuffix()
	{
		string result = null;
		string requestUriString = $"http://{conParams.Address}{"/cgi-bin/admin/getparam.cgi"}";
		HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
		httpWebRequest.Method = "GET";
		httpWebRequest.ProtocolVersion = new System.Version(1, 1);
		httpWebRequest.Accept = "*/*";
		httpWebRequest.UserAgent = ClientInfo.UserAgent;
		httpWebRequest.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
		// Credentials go in a preset Basic header, so the first request already carries them
		// instead of waiting for a challenge.
		httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, $"Basic {AuthenticationHelper.ComputeBasicAuthToken(conParams.Login, conParams.Password)}");
		if (ClientInfo.DoNotUseProxy)
		{
			httpWebRequest.Proxy = null;
		}
		HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
		if (httpWebResponse.StatusCode != HttpStatusCode.OK)
		{
			httpWebResponse.Close();
			return result;
		}
		System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
		// The buffer holds 9216 bytes and is filled in reads of at most 1024. Once it is full the
		// requested count becomes zero, Read returns 0 and the loop ends, so a longer reply is cut
		// at 9216 bytes.
		byte[] buffer = new byte[8192 + 1024];
		int chunkSize = 1024;
		int received = 0;
		int bytesRead = 0;
		try
		{
			while ((bytesRead = responseStream.Read(buffer, received, Math.Min(chunkSize, buffer.Length - received))) > 0)
			{
				received += bytesRead;
			}
		}
		finally
		{
			// Closing both in finally releases the connection even when a read throws.
			responseStream.Close();
			httpWebResponse.Close();
		}
		string reply = System.Text.Encoding.ASCII.GetString(buffer, 0, received);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// Each value is found by its key with '=' before it and a carriage return after it.
		dictionary.Add("network.rtspport", ParamParser.GetFieldValue(reply, "network.rtspport", new char[] { '=' }, new char[] { '\r' }));
		dictionary.Add("network.accessname", ParamParser.GetFieldValue(reply, "network.accessname", new char[] { '=' }, new char[] { '\r' }));
		dictionary.Add("video.resolution", ParamParser.GetFieldValue(reply, "video.resolution", new char[] { '=' }, new char[] { '\r' }));
		dictionary.Add("audio.type", ParamParser.GetFieldValue(reply, "audio.type", new char[] { '=' }, new char[] { '\r' }));
		dictionary.Add("audio.aacbitrate", ParamParser.GetFieldValue(reply, "audio.aacbitrate", new char[] { '=' }, new char[] { '\r' }));
		// An access name of "live.sdp", for example, gives the suffix "/live.sdp".
		result = $"/{dictionary["network.accessname"].Trim()}";
		// The port override applies only when the key yields a non-empty value, and Int32.Parse
		// throws on non-numeric text.
		if (!string.IsNullOrEmpty(dictionary["network.rtspport"]))
		{
			_RtspPort = Int32.Parse(dictionary["network.rtspport"].Trim());
		}
		return result;
	}

	protected override string GetRtspUserAuthenticationString()
	{
		return null;
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
		int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
		// Nothing is requested unless at least one of resolution, compression or frame rate is to
		// be set by this program rather than kept from the camera.
		if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting)
		{
			string requestUriUri = null;
			string cGIString = $"http://{conParams.Address}{"/cgi-bin/viewer/getparam.cgi?videoin"}";
			Dictionary<string, string> dictionary = CameraHttpClient3.GetKeyValues(credentials, cGIString);
			Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + cGIString + Environment.NewLine + "Ответ: " + dictionary.Count);
			// Slots s0 to s3 are tested in order, and the first whose codec value is exactly
			// 'mpeg4', with the quotes as the reply gives them, is chosen. If none matches, the
			// prefix stays empty and no setting is sent.
			if (dictionary.ContainsKey("videoin_c0_s0_codectype") && dictionary["videoin_c0_s0_codectype"] == "'mpeg4'")
			{
				requestUriUri = "/cgi-bin/operator/setparam.cgi?videoin_c0_s0_";
			}
			else if (dictionary.ContainsKey("videoin_c0_s1_codectype") && dictionary["videoin_c0_s1_codectype"] == "'mpeg4'")
			{
				requestUriUri = "/cgi-bin/operator/setparam.cgi?videoin_c0_s1_";
			}
			else if (dictionary.ContainsKey("videoin_c0_s2_codectype") && dictionary["videoin_c0_s2_codectype"] == "'mpeg4'")
			{
				requestUriUri = "/cgi-bin/operator/setparam.cgi?videoin_c0_s2_";
			}
			else if (dictionary.ContainsKey("videoin_c0_s3_codectype") && dictionary["videoin_c0_s3_codectype"] == "'mpeg4'")
			{
				requestUriUri = "/cgi-bin/operator/setparam.cgi?videoin_c0_s3_";
			}
			else
			{
				requestUriUri = string.Empty;
			}
			if (!string.IsNullOrEmpty(requestUriUri))
			{
				if (!subParams.IsUsingCamResolutionSetting)
				{
					// The prefix ends in the slot name plus an underscore, so appending
					// resolution= forms the full parameter name. The first three characters of the
					// formatter's code are dropped.
					cGIString = $"http://{conParams.Address}{requestUriUri}resolution={ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)}";
					string response = CameraHttpClient3.SendRequest(credentials, cGIString);
					Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + cGIString + Environment.NewLine + "Ответ: " + response);
				}
				if (!subParams.IsUsingCamCompressionSetting)
				{
					// Level 0 maps to quantiser 1, and any other level is halved with integer
					// division, so 7 gives 3 and 10 gives 5.
					int quantiser = ((subParams.CompressionLevel != 0) ? (subParams.CompressionLevel / 2) : 1);
					cGIString = $"http://{conParams.Address}{requestUriUri}mpeg4_quant={quantiser}";
					string response = CameraHttpClient3.SendRequest(credentials, cGIString);
					Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " + cGIString + Environment.NewLine + "Ответ: " + response);
				}
				if (!subParams.IsUsingCamFrameRateSetting)
				{
					cGIString = $"http://{conParams.Address}{requestUriUri}mpeg4_maxframe={subParams.LiveFrameRate}";
					string response = CameraHttpClient3.SendRequest(credentials, cGIString);
					Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + cGIString + Environment.NewLine + "Ответ: " + response);
				}
			}
		}
	}
}
