/*
 * Talks to a camera's stw-cgi endpoints to list recorded archive ranges and to report the encoding
 * of the recording profile. GetArchiveFragments holds a HashLock keyed by the camera address while
 * it reads the camera's POSIX time zone, which falls back to a zero offset on failure. It then
 * shifts the UTC request bounds into camera time, requests the timeline, and shifts every returned
 * start/end pair back to UTC. GetCurrentVideoStreamFormat first reads the record profile number
 * from the profile policy, then reads that profile's EncodingType. All instances send their
 * requests through one static HttpRequester.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Utils.Threading;

internal class SamsungArchiveClient
{
	//////////////////////////////////////////////////////////////////////////
	// Константы
	private const string HoursTimeZoneOffsetName = "hoursTimeZoneOffset";
	private const string MinutesTimeZoneOffsetName = "minutesTimeZoneOffset";

	// Парсим "01:30" "-02" "-02:30" и т.п.
	private static readonly Regex PosixTimeZoneRegex = new Regex(String.Format("POSIXTimeZone=STWT(?<{0}>-?\\d{{1,2}})(?(:(?<{1}>\\d{{1,2}})))", HoursTimeZoneOffsetName, MinutesTimeZoneOffsetName), RegexOptions.IgnoreCase);
	/// <summary>
	/// Each time is taken as exactly 19 characters, the length of "yyyy-MM-dd HH:mm:ss". The lazy
	/// middle part, together with Singleline, pairs each StartTime with the nearest EndTime after
	/// it, even across line breaks.
	/// </summary>
	private static readonly Regex ArchiveRegex = new Regex("StartTime=(?<startTime>.{19})(.*?)EndTime=(?<endTime>.{19})", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	// Для получения профиля видеопотока
	private static readonly Regex StreamProfilesRegex = new Regex("Channel.\\d.RecordProfile=(?<recordprofileid>\\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	/// <summary>
	/// The value is captured lazily up to a carriage return, so a reply whose last line has no \r
	/// gives no match for that line.
	/// </summary>
	private static readonly Regex CurrentVideoStreamFormatRegex = new Regex("Channel.\\d.Profile.\\d.EncodingType=(?<encodingtype>.*?)\\r", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	private static readonly HttpRequester RequestExecutor = new HttpRequester();

	//////////////////////////////////////////////////////////////////////////
	// Поля
	private readonly ConnectionParameters _conParams;

	public SamsungArchiveClient(ConnectionParameters conParams)
	{
		_conParams = conParams;
	}

	/// <summary>
	/// Производит получение архивных фрагментов за указанный период
	/// </summary>
	public List<ArchiveFragment> GetArchiveFragments(DateTime startDate, DateTime endDate)
	{
		// The lock spans both camera requests, so the time zone and timeline are read in one
		// uninterrupted exchange per address.
		using (new HashLock<String>(_conParams.Address))
		{
			TimeZoneInfo cameraTimeZone = GetCameraTimeZone();
			List<ArchiveFragment> result = GetCameraArchiveFragments(startDate, endDate, cameraTimeZone);

			return result;
		}
	}

	/// <summary>
	/// Получить текущий формат видеопотока.
	/// </summary>
	public VideoStreamFormats GetCurrentVideoStreamFormat()
	{			
		int profile = GetCurrentRecordProfileNumber();
		string urlCgiCommand = string.Format("/stw-cgi/media.cgi?msubmenu=videoprofile&action=view&Profile={0}", profile);
		string cammandResult = CameraCommandSender.ExecuteGetRequest(RequestExecutor, _conParams, urlCgiCommand);

		Match encodingTypeMatch = CurrentVideoStreamFormatRegex.Match(cammandResult);
		// If nothing matched, Value is empty, so the comparisons below fail and the result is
		// H264. Equals is case-sensitive, so "mjpeg" also maps to H264.
		string encoding = encodingTypeMatch.Groups["encodingtype"].Value;

		if (encoding.Equals("MJPEG"))
		{
			return VideoStreamFormats.MJPEG;
		}
		else if (encoding.Equals("H265"))
		{
			return VideoStreamFormats.H265;
		}
		else
		{
			return VideoStreamFormats.H264;
		}
	}

	/// <summary>
	/// Получение часового пояса камеры.
	/// </summary>
	private TimeZoneInfo GetCameraTimeZone()
	{
		// The offset stays zero when the request throws CgiCommandExecutorException or the reply
		// does not parse. Any other exception propagates to the caller.
		TimeSpan cameraTimeZoneOffset = TimeSpan.Zero;
		try
		{
			string cameraTimeZoneString = CameraCommandSender.ExecuteGetRequest(RequestExecutor, _conParams, "/stw-cgi/system.cgi?msubmenu=date&action=view");

			if (!TryParseTimeZoneOffset(cameraTimeZoneString, out cameraTimeZoneOffset))
			{
				Logger.LogError("Не удалось распарсить информацию о часовом поясе камеры.");
			}
		}
		catch (CgiCommandExecutorException ex)
		{
			Logger.LogException(ex, "Не удалось выполнить Cgi запрос на получение информации о часовом поясе камеры");
		}

		// The custom zone has a fixed offset and no daylight-saving rules, so the conversions in
		// both directions use exactly this offset.
		TimeZoneInfo result = TimeZoneInfo.CreateCustomTimeZone("SamsungWiseNet", cameraTimeZoneOffset, string.Empty, string.Empty);

		return result;
	}

	private List<ArchiveFragment> GetCameraArchiveFragments(DateTime startDate, DateTime endDate, TimeZoneInfo cameraTimeZone)
	{
		// Преобразуем дату (фиксированный часовой пояс) в часовой пояс камеры
		DateTime startDateCameraTz = TimeZoneInfo.ConvertTimeFromUtc(startDate, cameraTimeZone);
		DateTime endDateCameraTz = TimeZoneInfo.ConvertTimeFromUtc(endDate, cameraTimeZone);

		string startDateString = ToCameraDateTimeString(startDateCameraTz);
		string endDateString = ToCameraDateTimeString(endDateCameraTz);

		string urlCgiCommand = String.Format("/stw-cgi/recording.cgi?msubmenu=timeline&action=view&Type=Normal&FromDate={0}&ToDate={1}", startDateString, endDateString);
		// Получаем ответ с камеры
		string cammandResult = CameraCommandSender.ExecuteGetRequest(RequestExecutor, _conParams, urlCgiCommand);
		// Парсим ответ камеры и формируем список архивных фрагментов
		List<ArchiveFragment> result = ParseArchiveFragments(cammandResult, cameraTimeZone);

		return result;
	}

	private int GetCurrentRecordProfileNumber()
	{
		// The profile policy reply names which profile number the camera records with;
		// GetCurrentVideoStreamFormat depends on this number.
		string cammandResult = CameraCommandSender.ExecuteGetRequest(RequestExecutor, _conParams, "/stw-cgi/media.cgi?msubmenu=videoprofilepolicy&action=view");

		Match recordProfileMatch = StreamProfilesRegex.Match(cammandResult);
		string recordProfileValue = recordProfileMatch.Groups["recordprofileid"].Value;
		// With no match the value is an empty string, and Convert.ToInt32 throws FormatException
		// for it.
		int profile = Convert.ToInt32(recordProfileValue);

		return profile;
	}

	/// <summary>
	/// Traced examples: "STWT-03" gives +03:00; "STWT-02:30" gives +02:30; "STWT05:30" gives
	/// -05:30. The minutes take the same sign as the hours, because TimeSpan adds the two parts.
	/// </summary>
	internal static bool TryParseTimeZoneOffset(String timeZoneString, out TimeSpan timeZoneTimeSpan)
	{
		timeZoneTimeSpan = TimeSpan.Zero;

		if (String.IsNullOrEmpty(timeZoneString))
			return false;

		Match match = PosixTimeZoneRegex.Match(timeZoneString);

		// When the whole match fails its named groups report failure too, so this single check
		// covers both no match and no hours.
		if (!match.Groups[HoursTimeZoneOffsetName].Success)
			return false;

		int hours = - 1 * Int32.Parse(match.Groups[HoursTimeZoneOffsetName].Value);	// В POSIX-спецификации часовой пояс записывается с обратным знаком
		int minutes = 0;

		if (match.Groups[MinutesTimeZoneOffsetName].Success)
		{
			minutes = Int32.Parse(match.Groups[MinutesTimeZoneOffsetName].Value);
			// Checking the text rather than the parsed number keeps "-0:30" correct: hours become
			// 0 while the minutes stay +30, giving +00:30.
			if (!match.Groups[HoursTimeZoneOffsetName].Value.StartsWith("-"))
				minutes = -minutes;
		}

		timeZoneTimeSpan = new TimeSpan(0, hours, minutes, 0);

		return true;
	}

	internal List<ArchiveFragment> ParseArchiveFragments(String archiveFragmentString, TimeZoneInfo cameraTimeZone)
	{
		List<ArchiveFragment> result = new List<ArchiveFragment>();
		MatchCollection matchCollection = ArchiveRegex.Matches(archiveFragmentString);

		foreach (Match match in matchCollection)
		{
			if (match.Groups["startTime"].Success && match.Groups["endTime"].Success)
			{
				// В моменте парсинга выдает архивные фрагменты в соответствии с текущей TimeZone камеры
				// Необходимо сразу же преобразовать их во TimeZone фиксированного формата
				DateTime startTimCameraTz = ParseCameraDateTime(match.Groups["startTime"].Value);
				DateTime endTimeCameraTz = ParseCameraDateTime(match.Groups["endTime"].Value);

				// This reverses the conversion made when the query was built, so callers always
				// get fragments in UTC; the parsed values have Unspecified kind, which
				// ConvertTimeToUtc accepts with an explicit source zone.
				DateTime startTimeUTC = TimeZoneInfo.ConvertTimeToUtc(startTimCameraTz, cameraTimeZone);
				DateTime endTimeUTC = TimeZoneInfo.ConvertTimeToUtc(endTimeCameraTz, cameraTimeZone);

				ArchiveFragment archiveFragment = new ArchiveFragment(startTimeUTC, endTimeUTC);

				result.Add(archiveFragment);
			}
		}

		return result;
	}

	private static String ToCameraDateTimeString(DateTime dateTime)
	{
		// This uses the invariant culture, like ParseCameraDateTime, which parses with the
		// invariant culture.
		String result = dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

		return result;
	}

	private static DateTime ParseCameraDateTime(String cameraDateTimeString)
	{
		// The format must stay at 19 characters to agree with the fixed-length captures in
		// ArchiveRegex.
		DateTime result = DateTime.ParseExact(cameraDateTimeString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

		return result;
	}
}
