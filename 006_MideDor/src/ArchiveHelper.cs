/*
 * Queries a camera over LAPI HTTP requests for its time zone, recorded fragments and archive RTSP
 * path, and turns the replies into framework types. GetArchiveFragmentsWithTimeZoneOffset first
 * fetches the camera offset. It shifts the UTC request window into camera local time for
 * RecordSearch, then converts each returned Begin/End record back to UTC with the same zone. The
 * time zone and media path lookups log request failures and fall back to a zero offset or false
 * instead of throwing. Every request goes through one static HttpResponseReader, and the internal
 * parse methods work on raw response text alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Utils.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Gardalor.Config;

// ReSharper disable once CheckNamespace
public static class ArchiveHelper
{
    /// <summary>
    /// Id of the stream whose format GetArchiveVideoFormat reports as the archive format.
    /// </summary>
    private const int _mainStreamId = 0;

    /// <summary>
    /// Shared by every request this class makes; the instance lives as long as the class.
    /// </summary>
    private static readonly HttpResponseReader HttpClient = new HttpResponseReader();

    public static List<ArchiveFragment> GetArchiveFragmentsWithTimeZoneOffset(ConnectionParameters connParameters,
        DateTime startDateTimeUtc, DateTime endDateTimeUtc)
    {
        // The zone is fetched on every call, which costs one extra request before the search.
        TimeZoneInfo cameraTimeZone = GetCameraTimeZone(connParameters);

        // ConvertTimeFromUtc throws ArgumentException for Local-kind input, so callers must pass
        // UTC or Unspecified values; the results are camera local times despite the variable
        // names.
        DateTime convertedStartDateTimeUtc = TimeZoneInfo.ConvertTimeFromUtc(startDateTimeUtc, cameraTimeZone);
        DateTime convertedEndDateTimeUtc = TimeZoneInfo.ConvertTimeFromUtc(endDateTimeUtc, cameraTimeZone);

        // The invariant culture keeps '/' as the date separator in Begin and End; with a +3 h
        // zone, 09:00:00 UTC is sent as 12:00:00.
        var recordSearchLAPIMethod = string.Format(CultureInfo.InvariantCulture,
                                                   @"/LAPI/V1.0/Channel/0/Media/RecordSearch?Begin={0:yyyy/MM/dd HH:mm:ss}&End={1:yyyy/MM/dd HH:mm:ss}",
                                                   convertedStartDateTimeUtc, convertedEndDateTimeUtc);
        string jsonAnswer = CgiRequestExecutor.ExecuteGetRequest(HttpClient, connParameters, recordSearchLAPIMethod);
        // The same zone object is passed on, so fragment times are converted back with the offset
        // that was used for the query.
        return ParseArchiveFragments(jsonAnswer, cameraTimeZone);
    }

    internal static List<ArchiveFragment> ParseArchiveFragments(string responseString, TimeZoneInfo cameraTimeZone)
    {
        JObject root = JObject.Parse(responseString);
        var archiveFragments = new List<ArchiveFragment>();

        // If Response.Data.RecordInfo is absent, the cast yields null and the loop throws
        // NullReferenceException; a value that is not an array throws InvalidCastException; an
        // empty array gives an empty list.
        var timeFragmentTokens = (JArray)root.SelectToken(@"Response.Data.RecordInfo");
        foreach (JToken timeFragmentToken in timeFragmentTokens)
        {
            JToken fragmentBeginDateTimeToken = timeFragmentToken.SelectToken(@"Begin");
            JToken fragmentEndDateTimeToken = timeFragmentToken.SelectToken(@"End");
            DateTime fragmentBeginDateTimeUtc = GetDateTimeUtc(fragmentBeginDateTimeToken, cameraTimeZone);
            DateTime fragmentEndDateTimeUtc = GetDateTimeUtc(fragmentEndDateTimeToken, cameraTimeZone);
            var archiveFragment = new ArchiveFragment(fragmentBeginDateTimeUtc, fragmentEndDateTimeUtc);
            archiveFragments.Add(archiveFragment);
        }
        return archiveFragments;
    }

    /// <summary>
    /// Builds an Unspecified-kind DateTime from the six numeric fields and treats it as camera
    /// local time; out-of-range values such as Month 13 make the DateTime constructor throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static DateTime GetDateTimeUtc(JToken token, TimeZoneInfo cameraTimeZone)
    {
        var fragmentBeginDateTimeRecord = new
        {
            Year = token.Value<int>("Year"),
            Month = token.Value<int>("Month"),
            MonthDay = token.Value<int>("MonthDay"),
            Hour = token.Value<int>("Hour"),
            Minute = token.Value<int>("Minute"),
            Second = token.Value<int>("Second")
        };

        var dateTime = new DateTime(fragmentBeginDateTimeRecord.Year, fragmentBeginDateTimeRecord.Month,
                                    fragmentBeginDateTimeRecord.MonthDay, fragmentBeginDateTimeRecord.Hour,
                                    fragmentBeginDateTimeRecord.Minute, fragmentBeginDateTimeRecord.Second);
        // With a +3 h zone, a record at 12:00:00 becomes 09:00:00 UTC; the custom zone has no
        // daylight rules, so the shift is constant.
        DateTime fragmentBeginDateTimeUtc = TimeZoneInfo.ConvertTimeToUtc(dateTime, cameraTimeZone);
        return fragmentBeginDateTimeUtc;
    }

    /// <summary>
    /// Returns false after logging only for CgiCommandExecutorException; any other exception
    /// propagates to the caller.
    /// </summary>
    public static bool TryGetMediaPath(ConnectionParameters conParams, out string mediaPath)
    {
        mediaPath = null;
        string result;
        try
        {
            result = CgiRequestExecutor.ExecuteGetRequest(HttpClient, conParams, @"/LAPI/V1.0/Channel/0/Media/RecordStream");
        }
        catch (CgiCommandExecutorException ex)
        {
            Logger.WriteExceptionInfo(ex,
                @"Не удалось выполнить запрос на получание медиа пути к архиву на камере.");
            return false;
        }
        return TryParseMediaPath(result, out mediaPath);
    }

    internal static bool TryParseMediaPath(string xmlResponse, out string mediaPath)
    {
        mediaPath = null; // "rtsp://{ip:554}/media/record0"
        if (string.IsNullOrWhiteSpace(xmlResponse))
        {
            return false;
        }

        const string pattern = @"""rtsp://(?<fullAddress>.+)""";
        Match match = Regex.Match(xmlResponse, pattern);
        if (match.Success)
        {
            string fullAddress = match.Groups["fullAddress"].Value; // 192.168.1.123:554/media/record0
            // Only the path part of host:port/path is kept, so the camera's reported address and
            // port are discarded; a null path makes the method return false.
            mediaPath = NetworkAddressHelper.GetAddressPart(fullAddress, AddressPart.Path, null);
            return mediaPath != null;
        }
        return false;
    }

    /// <summary>
    /// Never throws for a failed request or an unparseable reply: both are logged, and the zone
    /// falls back to a zero offset, which equals UTC.
    /// </summary>
    public static TimeZoneInfo GetCameraTimeZone(ConnectionParameters connParameters)
    {
        TimeSpan timeZoneOffset = TimeSpan.Zero;
        try
        {
            string xmlResponse = CgiRequestExecutor.ExecuteGetRequest(HttpClient, connParameters, @"/LAPI/V1.0/System/TimePrivate");
            if (!TryParseTimeZoneOffset(xmlResponse, out timeZoneOffset))
                Logger.Warn(@"Не удалось распарсить информацию о часовом поясе камеры.");
        }
        catch (CgiCommandExecutorException ex)
        {
            Logger.WriteExceptionInfo(ex,
                @"Не удалось выполнить Cgi запрос на получение информации о часовом поясе камеры");
        }

        // The custom zone has only a base offset and no adjustment rules, so conversions with it
        // ignore daylight saving.
        return TimeZoneInfo.CreateCustomTimeZone("0", timeZoneOffset, String.Empty, String.Empty);
    }

    internal static bool TryParseTimeZoneOffset(string xmlResponse, out TimeSpan timeZoneOffset)
    {
        timeZoneOffset = TimeSpan.Zero;

        if (string.IsNullOrWhiteSpace(xmlResponse))
        {
            return false;
        }

        // The match needs a tab right after the colon; any other spacing makes the method return
        // false with a zero offset.
        const string pattern = @"""TimeZone"":\t(?<offset>-?\d+)"; //"TimeZone":	-300
        Match match = Regex.Match(xmlResponse, pattern);
        int timeZoneOffsetRawMinutesValue;
        if (match.Success && int.TryParse(match.Groups["offset"].Value, out timeZoneOffsetRawMinutesValue))
        {
            int hoursOffset;
            int minutesOffset = 0;
            // Magnitudes from 100 up are read as hours*100 plus a fraction: -300 gives -3 h 0 min.
            // Magnitudes below 100, e.g. 3, are whole hours.
            if (Math.Abs(timeZoneOffsetRawMinutesValue) >= 100)
            {
                hoursOffset = timeZoneOffsetRawMinutesValue / 100;
                // The remainder is read as hundredths of an hour: 550 gives 5 h and 50*60/100 = 30
                // min. C# remainder keeps the dividend's sign, so -550 gives -5 h and -30 min,
                // with both parts negative.
                minutesOffset = timeZoneOffsetRawMinutesValue % 100 * 60 / 100;
            }
            else
            {
                hoursOffset = timeZoneOffsetRawMinutesValue;
            }
            timeZoneOffset = new TimeSpan(hoursOffset, minutesOffset, 0);
            return true;
        }
        return false;
    }

    /// <summary>
    /// First throws InvalidOperationException when no stream with id 0 is listed; each call queries
    /// the stream list again.
    /// </summary>
    public static VideoStreamFormats GetArchiveVideoFormat(ConnectionParameters connParameters)
    {
        var streamsInfo = StreamInfoProvider.GetStreamsInfo(connParameters);
        return streamsInfo.First(s => s.Id == _mainStreamId).VideoStreamFormat;
    }
}
