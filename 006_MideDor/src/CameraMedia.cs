/*
 * Queries the camera over HTTP for its archive RTSP address and its time zone, and parses the
 * replies with regular expressions. CGI request failures are logged and turned into a false result
 * or a zero offset instead of being thrown. The parse helpers are internal and take the raw reply
 * text.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Utils.Network;
using System;
using System.Text.RegularExpressions;

public static class CameraMedia
{
	#region Public
	public static bool TryGetMediaPath(ConnectionParameters conParams, out string mediaPath)
	{
		mediaPath = null;

		string addr;

		try
		{
			addr = HttpRequestHelper
				.ExecuteGetRequest(_requestSender, 
                conParams, "/LAPI/V1.0/Channel/0/Media/RecordStream");
		}
		catch (CgiCommandExecutorException ex)
		{
			Logger.
                LogError2(ex, 
                "Failed to complete the request to get media path to the archive on the camera.");

			return false;
		}

		return TryParseRtspAddress(addr, out mediaPath);
	}

	public static TimeZoneInfo GetCameraTimeZone(ConnectionParameters connParameters)
	{
		TimeSpan offset = TimeSpan.Zero;

		try
		{
			string cameraTimePrivateXml = HttpRequestHelper
				.ExecuteGetRequest(_requestSender,
					connParameters, "/LAPI/V1.0/System/TimePrivate");


			if (!TryParseTimeZoneOffset(cameraTimePrivateXml, out offset))
			{
				Logger.
                    LogError(
					"Unable to parse camera time zone information.");
			}
		}
		catch (CgiCommandExecutorException ex)
		{
			Logger.
				LogError2(ex,  "Cgi-request to camera time-zone failed");
		}

		// When the request or the parse fails, offset is still zero, so the returned zone has no
		// offset from UTC.
		return TimeZoneInfo.CreateCustomTimeZone("0", offset, string.Empty, string.Empty);
	}
	#endregion

	#region Private
	internal static bool TryParseRtspAddress(string response, out string address)
	{
		address = null;

		if (string.IsNullOrWhiteSpace(response))
		{
			return false;
		}

		Match match = _rtspAddressRegex.Match(response);

		if (!match.Success)
		{
			return false;
		}

		string fullAddress = match.Groups["fullAddress"].Value;

		address = NetworkAddressHelper.
            GetAddressPart(fullAddress, AddressPart.FullAddress, null);

		return address != null;
	}

	internal static bool TryParseTimeZoneOffset(string response, out TimeSpan offset)
	{
		offset = TimeSpan.Zero;

		if (string.IsNullOrWhiteSpace(response))
		{
			return false;
		}

		Match match = _timeZoneRegex.Match(response);

		int mappedOffset;

		// The reply must hold "TimeZone": followed by a tab and an integer that may be negative;
		// anything else, including an integer too large for int, returns false with a zero offset.
		if (!match.Success || !int.TryParse(match.Groups["offset"].Value, out mappedOffset))
		{
			return false;
		}

		int hours;
		int minutes = 0;

		// Values from 100 up are read as hours and hundredths of an hour, e.g. 550 gives 5 h 30 min
		// and -350 gives -3 h -30 min; 100 itself is read as 1 hour.
		if (Math.Abs(mappedOffset) >= 100)
		{
			hours = mappedOffset / 100;

			minutes = mappedOffset % 100 * 60 / 100;
		}
		else
		{
			hours = mappedOffset;
		}

		offset = new TimeSpan(hours, minutes, 0);
		return true;
	}
	#endregion

	#region Fields
	static readonly CgiWebClient _requestSender = new CgiWebClient();
	static readonly Regex _timeZoneRegex = new Regex("\"TimeZone\":\t(?<offset>-?\\d+)");
	static readonly Regex _rtspAddressRegex = new Regex("\"rtsp://(?<fullAddress>.+)\"");
	#endregion
}
