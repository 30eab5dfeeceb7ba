/*
 * Searches the camera's recordings through a session of mediaFileFind.cgi calls: create a finder
 * object, run findFile for each window and page through it with findNextFile, close, then destroy.
 * The id returned by create is stored in objectId and put into every later URL, so these calls
 * must run in that order on one instance. Replies are scanned for StartTime and EndTime pairs,
 * which are parsed as local time. Pairs that overlap the requested range are kept and returned in
 * UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public class MediaFileFinder
{
	/// <summary>
	/// This is the page size requested from findNextFile. A reply reporting exactly this many found
	/// entries is treated as a full page and leads to a further search.
	/// </summary>
	protected const Int32 MaxFindCount = 100;
	protected readonly ConnectionParameters ConParams;
	protected Int32 objectId;
	protected virtual Regex FragmentRegex { get { return DefaultFragmentRegex; } }

	protected readonly CgiWebClient
		httpClient =
		new CgiWebClient();

	internal readonly Regex
		objectIdRegex =
		new Regex("result=(?<id>\\d+)",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	internal readonly Regex
		foundCountRegex =
		new Regex("found=(?<count>\\d+)",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	public MediaFileFinder(ConnectionParameters conParams)
	{
		ConParams = conParams;
	}

	/// <summary>
	/// DestroyFinder runs in finally, so the device object is released even when the search throws.
	/// A failed create throws before the try block, so destroy is not called in that case.
	/// </summary>
	public List<ArchiveFragment> FindArchiveFragments(DateTime rangeStart, DateTime rangeEnd)
	{
		CreateFinder();
		try
		{
			var fragments = FindAllFragments(rangeStart, rangeEnd);
			return fragments;
		}
		finally
		{
			DestroyFinder();
		}
	}

	void CreateFinder()
	{
		const string url =
			"/cgi-bin/mediaFileFind.cgi?action=factory.create";

		var соезш =
			HttpHelper2.ExecuteGetRequest(httpClient, ConParams, url);
		var m = objectIdRegex.Match(соезш);
		if (!m.Success)
			throw new ArchiveSearchException("Ошибка при поиске архивных фрагментов");

		objectId = Int32.Parse(m.Groups["id"].Value);
	}

	protected void FindFilesInRange(DateTime rangeStart, DateTime rangeEnd)
	{
		string url = BuildFindFileUrl(rangeStart, rangeEnd);

		HttpHelper2.ExecuteGetRequest(httpClient, ConParams, url);
	}

	String BuildFindFileUrl(DateTime rangeStart, DateTime rangeEnd)
	{
		var от = FormatSearchTime(rangeStart);
		var до = FormatSearchTime(rangeEnd);
		// ReSharper disable once RedundantTernaryExpression
		var канал = ConParams.ChannelNum == 0 ? 0 : ConParams.ChannelNum - 1;

		var url =
			String.Format(
				"/cgi-bin/mediaFileFind.cgi?action=findFile&object={0}&condition.Channel={1}&condition.StartTime={2}&condition.EndTime={3}",
				objectId,
				канал,
				от,
				до
				);

		return url;
	}

	static String FormatSearchTime(DateTime time)
	{
		// Fields are not zero-padded and an encoded space joins date and time, e.g. 2024-3-5%207:4:9.
		return String.Format("{0}-{1}-{2}%20{3}:{4}:{5}",
			time.Year,
			time.Month,
			time.Day,
			time.Hour,
			time.Minute,
			time.Second
		);
	}

	protected virtual List<ArchiveFragment> FindAllFragments(DateTime rangeStart, DateTime rangeEnd)
	{
		var all_fragment =
			new List<ArchiveFragment>();

		const String url =
			"/cgi-bin/mediaFileFind.cgi?action=findNextFile&object={0}&count={1}";

		// The loop walks forward from the start date in one-day windows. from can become a mid-day
		// time, but the loop still ends once its date passes rangeEnd's date.
		for (DateTime from = rangeStart.Date; from.Date <= rangeEnd.Date;)
		{
			DateTime to = from.AddDays(1);

			FindFilesInRange(from, to);

			var cmdUrl = String.Format(url, objectId, MaxFindCount);

			var response =
				HttpHelper2.ExecuteGetRequest(httpClient, ConParams, cmdUrl);

			all_fragment.AddRange(
				ParseFragments(response, rangeStart, rangeEnd));

			var count = ParseFoundCount(response);
			// The reply is parsed again without a range filter, so the last entry on the page sets
			// where paging resumes even if that entry lies outside the range.
			var page = ParseFragments(response, DateTime.MinValue, DateTime.MaxValue);
			var next = page.Count > 0 ? page.Last().EndTime.ToLocalTime() : to;

			// Example: a window from 00:00 whose reply says found=100, with the last file ending
			// at 13:20, restarts the search at 13:20 for the next 24 hours. A reply with found=37,
			// or one whose last end time is not later than from, moves on to from plus one day.
			from = count == MaxFindCount && next > from
				? next
				: to;
		}

		// Close runs once, after all windows are searched. Destroy follows later, in
		// FindArchiveFragments.
		CloseFinder();

		return all_fragment;
	}

	protected Int32 ParseFoundCount(String response)
	{
		var m = foundCountRegex.Match(response);
		return Int32.Parse(m.Groups["count"].Value);
	}

	protected void CloseFinder()
	{
		const string url =
			"/cgi-bin/mediaFileFind.cgi?action=close&object={0}";

		var cmdUrl = String.Format(url, objectId);

		HttpHelper2.ExecuteGetRequest(httpClient, ConParams, cmdUrl);
	}

	void DestroyFinder()
	{
		const string url =
			"/cgi-bin/mediaFileFind.cgi?action=destroy&object={0}";

		var cmdUrl = String.Format(url, objectId);

		HttpHelper2.ExecuteGetRequest(httpClient, ConParams, cmdUrl);
	}

	private static readonly Regex
		DefaultFragmentRegex =
			new Regex(
				"StartTime=(?<startDate>.{10})\\s(?<startTime>.{8})|EndTime=(?<endDate>.{10})\\s(?<endTime>.{8})",
				RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

	internal List<ArchiveFragment> ParseFragments(String response, DateTime rangeStart, DateTime rangeEnd)
	{
		var res = new List<ArchiveFragment>();
		String st = null;
		String end = null;

		// StartTime and EndTime are matched separately and in either order. A fragment is built
		// once both have been seen, and then both are reset. A field seen on its own waits for its
		// partner in a later match.
		var coll = FragmentRegex.Matches(response);
		foreach (Match m in coll)
		{
			if (m.Groups["endDate"].Success && m.Groups["endTime"].Success)
			{
				var end_time = m.Groups["endTime"].Value;
				var end_date = m.Groups["endDate"].Value;
				end = end_date + "T" + end_time;
			}

			if (m.Groups["startDate"].Success && m.Groups["startTime"].Success)
			{
				var start_time = m.Groups["startTime"].Value;
				var start_date = m.Groups["startDate"].Value;
				st = start_date + "T" + start_time;
			}

			if (String.IsNullOrEmpty(st) == false
			    && String.IsNullOrEmpty(end) == false)
			{
				DateTime start = ParseDeviceTime(st);
				DateTime finish = ParseDeviceTime(end);

				// Fragments that overlap the range are kept. A fragment ending exactly at
				// rangeStart, or starting exactly at rangeEnd, is dropped.
				if (rangeStart < finish && start < rangeEnd)
				{
					var item =
						new ArchiveFragment(start.ToUniversalTime(), finish.ToUniversalTime());
					res.Add(item);
				}

				st = null;
				end = null;
			}
		}

		return res;
	}

	static DateTime ParseDeviceTime(String text)
	{
		// Spaces in the fixed-width fields become zeros, so a time captured as " 7:04:09" parses
		// as 07:04:09. AssumeLocal marks the result as local time, so the later ToUniversalTime
		// call applies the local offset.
		text = text.Replace(" ", "0");
		return DateTime.ParseExact(text, "yyyy-MM-ddTH:m:s",
			CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
	}
}
