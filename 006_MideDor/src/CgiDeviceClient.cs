/*
 * Queries a camera's stw-cgi HTTP interface for its RTSP port and its video profiles, and parses
 * the plain-text replies with regular expressions. Every request goes through HttpRequestExecutor
 * with the stored command executor and connection parameters. The port lookup returns 554 when the
 * reply is empty or has no port. The profile lookup returns an empty list on an empty reply, so
 * callers see a failed request as a camera with no profiles.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Drawing;

class CgiDeviceClient
{
	#region Private Data Members and Constants
	private const int DEFAULT_RTSP_PORT = 554;

	private readonly ICgiCommandExecutor _cgiCommandExecutor;
	private readonly ConnectionParameters _conParams;
	#endregion

	#region Constructor
	public CgiDeviceClient(ConnectionParameters conParams, ICgiCommandExecutor cgiCommandExecutor = null)
	{
		// When no executor is passed, one is created by CgiCommandExecutorFactory.
		_cgiCommandExecutor = cgiCommandExecutor ?? CgiCommandExecutorFactory.Create();
		_conParams = conParams;
	}
	#endregion

	#region GetRtspPort
	public int GetRtspPort()
	{
		string response = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, _conParams, "/stw-cgi/network.cgi?msubmenu=rtsp&action=view");

		if (string.IsNullOrEmpty(response))
		{
			Logger.LogError("Failed to request RTSP-port", "{CC19E606-6A5E-48B9-8DF9-8A893F782100}");
			return DEFAULT_RTSP_PORT;
		}

		// Only the first "Port=" occurrence in the reply is used.
		Match match = _regPortRtsp.Match(response);

		if (!match.Success)
		{
			Logger.LogError("Failed to parse RTSP-port", "{4B48B0B3-5125-4B81-8824-2ABA96E4576E}");
			return DEFAULT_RTSP_PORT;
		}

		// The \d+ group guarantees digits, so a successful match always parses unless the number
		// exceeds the int range.
		int portNumber = int.Parse(match.Groups["port"].Value);

		return portNumber;
	}
	#endregion

	#region GetVideoProfiles
	public List<VideoProfile2> GetVideoProfiles()
	{
		string response = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, _conParams, "/stw-cgi/media.cgi?msubmenu=videoprofile&action=view");
		List<VideoProfile2> list = ParseVideoProfiles(response);

		return list;
	}

	#region ParseProfiles
	private List<VideoProfile2> ParseVideoProfiles(string response)
	{
		List<VideoProfile2> ret = new List<VideoProfile2>();

		if (string.IsNullOrEmpty(response))
			return ret;

		// Each match starts at a "Profile.<n>.Name=" entry and lazily reaches the next
		// EncodingType and Resolution keys, even across lines. For example, "Profile.2.Name=Sub
		// ... EncodingType=H264 ... Resolution=640x480" yields number 2, name Sub, H264 and
		// 640x480.
		MatchCollection matches = _regProfiles.Matches(response);

		foreach (Match m in matches)
		{
			if (m.Success)
			{
				int num = int.Parse(m.Groups["number"].Value);
				string name = m.Groups["name"].Value;
				VideoStreamFormats format = ParseVideoFormat(m.Groups["format"].Value);
				int width = int.Parse(m.Groups["width"].Value);
				int height = int.Parse(m.Groups["height"].Value);
				Gardalor.IpDevices.Util.Resolution resolution = new Gardalor.IpDevices.Util.Resolution(width, height);

				VideoProfile2 videoProfile = new VideoProfile2(num, name, format, resolution);
				ret.Add(videoProfile);
			}
		}

		return ret;
	}
	#region ParseVideoFormat
	private static VideoStreamFormats ParseVideoFormat(string format)
	{
		// Upper-casing makes the match case-insensitive, so "h264" and "H264" both map to H264.
		// Any other text becomes Unknown rather than throwing.
		switch (format.ToUpperInvariant())
		{
			case "MJPEG": return VideoStreamFormats.Jpeg;
			case "H264": return VideoStreamFormats.H264;
			case "H265": return VideoStreamFormats.H265;
			default: return VideoStreamFormats.Unknown;
		}
	}
	#endregion

	#region Reg
	private static readonly Regex _regPortRtsp = new Regex(@"Port=(?<port>\d+)");
	/// <summary>
	/// Singleline lets ".*?" cross line breaks, and the unescaped dots between key parts match any
	/// character.
	/// </summary>
	private static readonly Regex _regProfiles = new Regex(@"Profile.(?<number>\d+).Name=(?<name>\S+).*?EncodingType=(?<format>\S*).*?Resolution=(?<width>\d*)x(?<height>\d*)",
															RegexOptions.Singleline);
	#endregion

	#endregion

	#endregion
}
