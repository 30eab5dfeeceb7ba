/*
 * Queries a camera's HTTP CGI interface for recorded-timeline fragments and for the encoding of
 * its recording profile. GetArchiveFragments converts the window to local time and sends it as a
 * timeline request. ParseArchiveFragments turns each StartTime/EndTime pair in the reply into a
 * UTC fragment that overlaps the window. GetCurrentVideoStreamFormat makes two requests in order:
 * first the record profile id, then that profile's encoding type. Every request goes through one
 * static CgiWebClient shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

internal class DeviceRecordingClient
{
	private readonly ConnectionParameters _conParams;
	/// <summary>
	/// .{19} is exactly the length of the yyyy-MM-dd HH:mm:ss format, and the lazy .*? pairs each
	/// StartTime with the nearest following EndTime.
	/// </summary>
	private readonly Regex _timelineRegex = new Regex("StartTime=(?<startTime>.{19})(.*?)EndTime=(?<endTime>.{19})", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	/// <summary>
	/// Channel.\d and Profile.\d allow a single digit each, so only single-digit indices match.
	/// </summary>
	private readonly Regex _recordProfileRegex = new Regex(@"Channel.\d.RecordProfile=(?<recordprofileid>\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	private readonly Regex _encodingTypeRegex = new Regex(@"Channel.\d.Profile.\d.EncodingType=(?<encodingtype>.*?)\r", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	private static readonly CgiWebClient _httpClient = new CgiWebClient();

	public DeviceRecordingClient(ConnectionParameters conParams)
	{
		_conParams = conParams;
	}

	public List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		// The lock keyed by the device address is disposed when the request returns or throws.
		using (var addressLock = new HashLock<string>(_conParams.Address))
		{
			List<ArchiveFragment> fragments = RequestArchiveFragments(from.ToLocalTime(), to.ToLocalTime());
			return fragments;
		}
	}

	private List<ArchiveFragment> RequestArchiveFragments(DateTime from, DateTime to)
	{
		List<ArchiveFragment> result = new List<ArchiveFragment>();
		string fromText = FormatDate(from);
		string toText = FormatDate(to);
		string request = string.Format("/stw-cgi/recording.cgi?msubmenu=timeline&action=view&Type=Normal&FromDate={0}&ToDate={1}", fromText, toText);
		string response = HttpRequestExecutor.ExecuteGetRequest(_httpClient, _conParams, request);
		result.AddRange(ParseArchiveFragments(response, from, to));
		return result;
	}

	internal List<ArchiveFragment> ParseArchiveFragments(string response, DateTime from, DateTime to)
	{
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();
		DateTime start = new DateTime();
		DateTime end = new DateTime();
		MatchCollection matches = _timelineRegex.Matches(response);
		foreach (Match match in matches)
		{
			if (match.Success)
			{
				if (match.Groups["startTime"].Success && match.Groups["endTime"].Success)
				{
					start = ParseDate(match.Groups["startTime"].Value);
					end = ParseDate(match.Groups["endTime"].Value);
				}

				// Keeps fragments that overlap the window. For a 10:00–11:00 window, 09:30–10:00
				// is dropped because 10:00 < 10:00 is false, and 10:30–12:00 is kept whole,
				// without clipping.
				if (from < end && start < to)
				{
					// The times were parsed as local, so they are converted back to UTC for the
					// caller.
					ArchiveFragment fragment = new ArchiveFragment(start.ToUniversalTime(), end.ToUniversalTime());
					fragments.Add(fragment);
				}
			}
		}

		return fragments;
	}

	private string FormatDate(DateTime date)
	{
		return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	private DateTime ParseDate(string text)
	{
		// The device strings carry no zone and are read as local time; text that doesn't fit the
		// format makes ParseExact throw FormatException.
		return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
	}


	public VideoStreamFormats GetCurrentVideoStreamFormat()
	{
		int profileId = GetRecordProfileId();
		string request = string.Format("/stw-cgi/media.cgi?msubmenu=videoprofile&action=view&Profile={0}", profileId);
		string response = HttpRequestExecutor.ExecuteGetRequest(_httpClient, _conParams, request);
		string encodingType = _encodingTypeRegex.Match(response).Groups["encodingtype"].Value;
		// The comparisons are exact and case-sensitive. A reply without EncodingType gives an
		// empty string and falls through to H264, as does any other value.
		if (encodingType.Equals("MJPEG"))
		{
			return VideoStreamFormats.Jpeg;
		}

		if (encodingType.Equals("H265"))
		{
			return VideoStreamFormats.H265Rtsp;
		}

		return VideoStreamFormats.H264Rtsp;
	}

	private int GetRecordProfileId()
	{
		string response = HttpRequestExecutor.ExecuteGetRequest(_httpClient, _conParams, "/stw-cgi/media.cgi?msubmenu=videoprofilepolicy&action=view");
		string profileId = _recordProfileRegex.Match(response).Groups["recordprofileid"].Value;
		// If no profile id was matched, the captured value is empty and Convert.ToInt32 throws
		// FormatException.
		return Convert.ToInt32(profileId);
	}
}
