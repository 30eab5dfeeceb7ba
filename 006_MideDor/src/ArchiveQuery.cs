/*
 * Finds recorded archive fragments on a device for a UTC window. GetArchiveFragments converts the
 * window to device-local time, posts it as an XML search to the channel's SearchByTime path, and
 * turns each returned item into a UTC fragment. The device time zone is fetched once per instance,
 * on first use, from the device's date-and-time response. When that fails, the machine's local
 * zone is used. In GetArchiveFragments the search times and the parsed start times go through the
 * same zone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Basic.Utils.Cgi;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveQuery
{
	protected const string SecondsTag = "seconds";
	protected const string StartTimeTag = "starttime";
	private const string DateAndTimePath = "/GetDateAndTime";
	private const string SearchRequestTemplate =
		"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
		"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<config version=\"1.0\" xmlns=\"http://www.ipc.com/ver10\">\r\n" +
		"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<search>\r\n" +
		"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<starttime type=\"string\">{0}</starttime>\r\n" +
		"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<endtime type=\"string\">{1}</endtime>\r\n" +
		"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</search>\r\n" +
		"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</config>";
	private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
	private static readonly DeviceInfoLogger _logger = new DeviceInfoLogger(30000, false);
	private static readonly HttpResponseReader _responseReader = new HttpResponseReader(false);
	/// <summary>
	/// Captures the first signed number after a timeZone start tag and some element text as the
	/// hours, and an optional two-digit part after a colon as the minutes; a leading plus sign is
	/// skipped.
	/// </summary>
	private static readonly Regex _timeZoneRegex = new Regex("<timeZone.+?>.+?\\+?(?<timeZoneHoursOffset>\\-?\\d+)(:(?<timeZoneMinutesOffset>\\-?\\d{2}))?", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
	/// <summary>
	/// Resolved on the first DeviceTimeZone read, which issues the date-and-time request; later
	/// reads reuse the cached zone.
	/// </summary>
	private readonly Lazy<TimeZoneInfo> _deviceTimeZone;
	private readonly ConnectionParameters _connectionParameters;
	public TimeZoneInfo DeviceTimeZone => _deviceTimeZone.Value;

	public ArchiveQuery(ConnectionParameters connectionParameters)
	{
		_connectionParameters = connectionParameters;
		_deviceTimeZone = new Lazy<TimeZoneInfo>(LoadDeviceTimeZone);
	}

	public List<ArchiveFragment> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
	{
		// ConvertTimeFromUtc throws if an argument has DateTimeKind.Local, so callers must pass
		// UTC or unspecified values.
		DateTime localStart = TimeZoneInfo.ConvertTimeFromUtc(startUtc, DeviceTimeZone);
		DateTime localEnd = TimeZoneInfo.ConvertTimeFromUtc(endUtc, DeviceTimeZone);
		string response = SearchArchive(localStart, localEnd);
		if (string.IsNullOrEmpty(response))
		{
			return new List<ArchiveFragment>();
		}
		List<ArchiveFragment> fragments = ParseArchiveFragments(response, startUtc, endUtc, DeviceTimeZone);
		return fragments;
	}

	private string SearchArchive(DateTime start, DateTime end)
	{
		// Times are sent as device-local wall-clock strings, in the same format that
		// ParseStartTime reads back.
		string body = string.Format(SearchRequestTemplate, start.ToString(DateTimeFormat), end.ToString(DateTimeFormat));
		string path = string.Format("SearchByTime/{0}", _connectionParameters.ChannelNum);
		RequestSettings request = new RequestSettings(_connectionParameters, path);
		request.SetAuthenticationType(WebRequestAuthenticationType.Basic);
		RequestSettings searchRequest = request;
		RequestHeaders headers = new RequestHeaders(body, Encoding.UTF8);
		string response = CgiRequestExecutor.ExecutePostRequest((CgiCommandExecutor)_responseReader, searchRequest, headers);
		return response;
	}

	internal List<ArchiveFragment> ParseArchiveFragments(string response, DateTime startUtc, DateTime endUtc, TimeZoneInfo timeZone)
	{
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();
		XDocument document;
		// DTDs are skipped and no external resources are resolved while the response is loaded;
		// malformed XML throws out of this method instead of giving an empty list.
		XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
		using (XmlReader reader = XmlReader.Create(new StringReader(response), settings))
		{
			document = XDocument.Load(reader);
		}
		XNamespace ns = document.Root?.GetDefaultNamespace();
		// Items are matched in the root's default namespace, so elements in any other namespace
		// are not found.
		IEnumerable<XElement> items = document.Descendants(ns + "item");
		foreach (XElement item in items)
		{
			XElement startElement = item.Descendants(ns + StartTimeTag).FirstOrDefault();
			int duration;
			// Items lacking a start time or an integer seconds value are skipped silently.
			if (startElement != null && TryGetDurationSeconds(item, ns, out duration))
			{
				DateTime fragmentStart = ParseStartTime(startElement, timeZone);
				DateTime fragmentEnd = fragmentStart.AddSeconds(duration);
				// The overlap test is inclusive: for a 10:00–11:00 UTC window, a fragment starting
				// at 09:30 with 1800 seconds ends exactly at 10:00 and is kept.
				if (!(fragmentStart > endUtc) && !(fragmentEnd < startUtc))
				{
					ArchiveFragment fragment = new ArchiveFragment(fragmentStart, fragmentEnd);
					// Fragments longer than 30 days are dropped even when they overlap the window.
					if (!(fragment.Duration > TimeSpan.FromDays(30.0)))
					{
						fragments.Add(fragment);
					}
				}
			}
		}
		FragmentSorter.Sort(fragments);
		return fragments;
	}

	protected virtual bool TryGetDurationSeconds(XElement item, XNamespace ns, out int seconds)
	{
		seconds = 0;
		XElement element = item.Descendants(ns + SecondsTag).FirstOrDefault();
		bool result = element != null && int.TryParse(element.Value, out seconds);
		return result;
	}

	private TimeZoneInfo LoadDeviceTimeZone()
	{
		string response;
		TimeSpan offset = default(TimeSpan);
		bool received = TryGetDateAndTime(out response);
		bool parsed = false;
		if (received)
		{
			parsed = TryParseTimeZoneOffset(response, out offset);
		}
		if (received & parsed)
		{
			// The custom zone has a fixed offset and no daylight rules, so every conversion
			// through it uses the same offset.
			return TimeZoneInfo.CreateCustomTimeZone("0", offset, string.Empty, string.Empty);
		}
		_logger.Write("TimeZoneError", "Could not to get device time zone. The local time zone will be used.", false);
		return TimeZoneInfo.Local;
	}

	private bool TryGetDateAndTime(out string response)
	{
		response = CgiRequestExecutor.ExecuteGetRequest((CgiCommandExecutor)_responseReader, _connectionParameters, DateAndTimePath);
		return !string.IsNullOrEmpty(response);
	}

	internal static bool TryParseTimeZoneOffset(string response, out TimeSpan offset)
	{
		Match match = _timeZoneRegex.Match(response);
		if (!match.Success)
		{
			offset = default(TimeSpan);
			return false;
		}
		Group hoursGroup = match.Groups["timeZoneHoursOffset"];
		Group minutesGroup = match.Groups["timeZoneMinutesOffset"];
		int hours = int.Parse(hoursGroup.Value);
		// The sign is inverted. For example, "-3:30" gives hours 3 and, because the hours text
		// starts with "-", minutes +30, so the offset is +03:30; "+5:30" gives -5 hours and -30
		// minutes.
		hours *= -1;
		int minutes = 0;
		if (minutesGroup.Success)
		{
			minutes = Math.Abs(int.Parse(minutesGroup.Value)) * (hoursGroup.Value.StartsWith("-", StringComparison.Ordinal) ? 1 : -1);
		}
		offset = new TimeSpan(0, hours, minutes, 0);
		return true;
	}

	private static DateTime ParseStartTime(XElement element, TimeZoneInfo timeZone)
	{
		// ParseExact throws FormatException when a start time does not match the format, which
		// aborts the whole parse.
		DateTime localTime = DateTime.ParseExact(element.Value, DateTimeFormat, CultureInfo.InvariantCulture);
		DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(localTime, timeZone);
		return utcTime;
	}
}
