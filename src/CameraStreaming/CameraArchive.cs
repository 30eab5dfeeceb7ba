/*
 * Reads a camera's recording timeline and its video encoding through CGI GET requests sent by one
 * CgiClient built from the connection parameters. For an archive query, it reads the device's
 * POSIX time zone offset and converts the UTC range into device local time. It then requests the
 * timeline and turns each StartTime/EndTime pair back into UTC fragments. The stream format is
 * found in two steps: the record profile id is read first, and then that profile's encoding type
 * is looked up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;

namespace CameraStreaming
{
	/// <summary>
	/// Represents the object what can provide all archive information from the devices
	/// </summary>
	internal class CameraArchive : IArchiveProvider
	{
		private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters;
		private readonly CgiClient cgiClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraArchive"/>
		/// </summary>
		public CameraArchive(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters)
		{
			// initialize fields
			this.connectionParameters = connectionParameters;
			this.cgiClient = new CgiClient(connectionParameters);
		}

		/// <summary>
		/// Gets a list of archive fragments that relate to the specified time range
		/// </summary>
		/// <param name="startTimeUtc">The start time of time range</param>
		/// <param name="endTimeUtc">The end time of time range</param>
		/// <returns>A list of archive fragments in specified range</returns>
		public List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc)
		{
			// The lock is keyed by the device address, so the time zone read and the timeline
			// request run inside one locked scope for that address.
			using (new Basic.Utils.Threading.HashLock<string>(this.connectionParameters.Address))
			{
				// Set time constraints
				var timeZone = GetDeviceTimeZone();

				// Receive archive from camera
				return RequestArchiveFragments(startTimeUtc, endTimeUtc, timeZone);
			}
		}

		/// <summary>
		/// Gets the video stream info
		/// </summary>
		/// <returns>The information about the video stream.</returns>
		public Gardalor.Config.VideoStreamFormats GetVideoStreamFormat()
		{
			var currentRecordProfile = GetRecordProfile();
			// The profile number from the policy page selects which video profile's settings are
			// returned.
			var request = string.Format("/stw-cgi/media.cgi?msubmenu=videoprofile&action=view&Profile={0}", currentRecordProfile);
			var response = this.cgiClient.SendGetRequest(request);

			// When no encoding type is found, neither comparison below succeeds and H264 is
			// returned.
			var match = EncodingTypeRegex.Match(response);
			var encodingType = match.Groups["encodingtype"].Value;

			// The comparison is case-sensitive even though the regex ignores case, so a value such
			// as "mjpeg" also falls through to H264.
			if (encodingType.Equals("MJPEG"))
				return Gardalor.Config.VideoStreamFormats.MJPEG;

			if (encodingType.Equals("H265"))
				return Gardalor.Config.VideoStreamFormats.H265;

			return Gardalor.Config.VideoStreamFormats.H264;
		}

		/// <summary>
		/// Retrieves time zone of the device
		/// </summary>
		/// <returns>Time zone info</returns>
		private TimeZoneInfo GetDeviceTimeZone()
		{
			// Get time zone
			var timeZone = TimeSpan.Zero;

			// Only CGI executor failures are caught here; after such a failure or a parse miss the
			// offset stays zero, so device time is treated as UTC.
			try
			{
				var viewDate = this.cgiClient.SendGetRequest("/stw-cgi/system.cgi?msubmenu=date&action=view");
				if (!TryParseTimeZoneOffset(viewDate, out timeZone))
				{
					Logger.Warning("Failed to paint information about the chamber's time zone.");
				}
			}
			catch (Basic.Exceptions.CgiCommandExecutorException ex)
			{
				ErrorLogger.LogError(ex, "Could not execute CGI request for information about the time zone chamber");
			}
			// The custom zone has a fixed offset and no daylight saving rules, so conversions use
			// the same offset all year.
			return TimeZoneInfo.CreateCustomTimeZone("SamsungWiseNet", timeZone, string.Empty, string.Empty);
		}

		/// <summary>
		/// For example, with a +09:00 device zone, a start of 00:00 UTC is sent as 09:00 device
		/// time.
		/// </summary>
		private List<ArchiveFragment> RequestArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc, TimeZoneInfo devTimeZone)
		{
			// Calculate local time from UTC
			DateTime startTime = TimeZoneInfo.ConvertTimeFromUtc(startTimeUtc, devTimeZone);
			DateTime endTime = TimeZoneInfo.ConvertTimeFromUtc(endTimeUtc, devTimeZone);

			var startTimeParamData = GetStringFromDevTimeFormatOf(startTime);
			var endTimeParamData = GetStringFromDevTimeFormatOf(endTime);

			string requestParams = "/stw-cgi/recording.cgi?msubmenu=timeline&action=view" +
				"&Type=Normal&FromDate=" + startTimeParamData + "&ToDate=" + endTimeParamData;
			var response = this.cgiClient.SendGetRequest(requestParams);

			return ParseArchiveFragments(response, devTimeZone);
		}

		private static readonly Regex TimeZoneRegex = new Regex(@"POSIXTimeZone=STWT(?<hoursTimeZoneOffset>-?\d{1,2})(?(:(?<minutesTimeZoneOffset>\d{1,2})))",
			RegexOptions.IgnoreCase);
		private static readonly Regex FragmentRegex = new Regex(@"StartTime=(?<startTime>.{19})(.*?)EndTime=(?<endTime>.{19})",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		private static readonly Regex RecordProfileRegex = new Regex(@"Channel.\d.RecordProfile=(?<recordprofileid>\d+)",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		private static readonly Regex EncodingTypeRegex = new Regex(@"Channel.\d.Profile.\d.EncodingType=(?<encodingtype>.*?)\r",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		private int GetRecordProfile()
		{
			// Request record profile
			var tStreamProfileList = this.cgiClient.SendGetRequest("/stw-cgi/media.cgi?msubmenu=videoprofilepolicy&action=view");
			// If the policy response has no RecordProfile line, the group value is empty and
			// Convert.ToInt32 throws a FormatException.
			return Convert.ToInt32(RecordProfileRegex.Match(tStreamProfileList).Groups["recordprofileid"].Value);
		}

		internal static bool TryParseTimeZoneOffset(string dateParams, out TimeSpan offset)
		{
			offset = TimeSpan.Zero;

			if (string.IsNullOrEmpty(dateParams))
				return false;

			// Parse time zone
			Match match = TimeZoneRegex.Match(dateParams);

			if (!match.Groups["hoursTimeZoneOffset"].Success)
			{
				return false;
			}
			// POSIX offsets count hours west of UTC, so the sign is flipped: STWT-9 gives +9
			// hours, and STWT5 gives -5 hours.
			int hours = -int.Parse(match.Groups["hoursTimeZoneOffset"].Value);
			int minutes = 0;
			// Minutes take the same sign as the hours, so STWT5:30 yields -5h -30m, which is -5:30.
			if (match.Groups["minutesTimeZoneOffset"].Success)
			{
				minutes = int.Parse(match.Groups["minutesTimeZoneOffset"].Value);
				if (!match.Groups["hoursTimeZoneOffset"].Value.StartsWith("-"))
					minutes = -minutes;
			}

			// The constructor takes days, hours, minutes and seconds, so hours and minutes with
			// matching signs add up to a single offset.
			offset = new TimeSpan(0, hours, minutes, 0);
			return true;
		}

		internal List<ArchiveFragment> ParseArchiveFragments(string response, TimeZoneInfo devTimeZone)
		{
			var results = new List<ArchiveFragment>();
			// Each match pairs a StartTime with the nearest following EndTime, since the gap
			// between them is lazy and Singleline lets it cross line breaks. Each timestamp is
			// taken as exactly 19 characters.
			var matches = FragmentRegex.Matches(response);
			foreach (Match match in matches)
			{
				if (match.Groups["startTime"].Success && match.Groups["endTime"].Success)
				{
					DateTime fragmentStart = GetStringFromDevTimeParam(match.Groups["startTime"].Value);
					DateTime fragmentEnd = GetStringFromDevTimeParam(match.Groups["endTime"].Value);

					// ParseExact returns an Unspecified-kind value, which ConvertTimeToUtc
					// interprets in the device zone given here.
					var StartTimeUtc = TimeZoneInfo.ConvertTimeToUtc(fragmentStart, devTimeZone);
					var EndTimeUtc = TimeZoneInfo.ConvertTimeToUtc(fragmentEnd, devTimeZone);

					ArchiveFragment fragment = new ArchiveFragment(StartTimeUtc, EndTimeUtc);

					results.Add(fragment);
				}
			}
			return results;
		}

		private static string GetStringFromDevTimeFormatOf(DateTime dt)
		{
			return dt.ToString("yyyy-MM-dd HH:mm:ss");
		}

		private static DateTime GetStringFromDevTimeParam(string param)
		{
			// A 19-character capture that does not fit this exact pattern throws a
			// FormatException, which stops the whole fragment parse.
			return DateTime.ParseExact(param, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
