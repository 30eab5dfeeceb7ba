/*
 * Searches the recorder's archive through HTTP CGI calls and returns the recordings that overlap a
 * UTC time span. It creates a search object and gives it the span in device local time. It then
 * reads batches of up to 100 files until the span is covered or a batch comes back empty, and
 * finally closes and destroys the object. Each record's start, end and file path are parsed and
 * converted back to UTC with the device time zone, which is fetched once from the NTP settings and
 * cached. Errors end as a logged message and an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Basic;
using Basic.Device.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
///     Предоставляет информацию для дальнейшей работы с архивом регистратора Melnonex.
/// </summary>
internal class MelnonexArchiveClient
{
    public MelnonexArchiveClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
        // PublicationOnly lets concurrent first readers each run the factory and keeps the first
        // result. An exception from the factory is not cached, so the next read asks the device
        // again.
        _lazyLocalTimeZoneInfo = new Lazy<TimeZoneInfo>(CreateLocalTimeZoneInfo, LazyThreadSafetyMode.PublicationOnly);
    }

    private TimeZoneInfo LocalTimeZoneInfo => _lazyLocalTimeZoneInfo.Value;

    /// <summary>
    ///     Получает информацию об архивных записях за указанный период времени.
    /// </summary>
    public List<ArchiveFragmentWithMediaPathAndPort> GetArchiveFragments(DateTime beginTime, DateTime endTime)
    {
        try
        {
            var result = GetFragments(beginTime, endTime);
            return result;
        }
        catch (Exception ex)
        {
            // Any failure, including HTTP and parse errors, is logged through the rate-limited
            // logger and turned into an empty list.
            _logger.ThrottledException(
                "ArchiveFragmentsError",
                ex,
                "Could not to get archive fragments from Melnonex device.",
                false);

            return new List<ArchiveFragmentWithMediaPathAndPort>();
        }
    }

    private TimeZoneInfo CreateLocalTimeZoneInfo()
    {
        // The reply is expected to hold table.NTP.TimeZone=<index>, and the index is looked up in
        // TimeZoneOffsets.
        var ntpConfigString = HttpRequestExecutor.ExecuteGetRequest(
            _httpRequester,
            _conParams,
            "/cgi-bin/configManager.cgi?action=getConfig&name=NTP");

        TimeZoneInfo timeZoneInfo;
        var isSuccessful = TryParseTimeZone(ntpConfigString, out timeZoneInfo);

        if (isSuccessful)
        {
            return timeZoneInfo;
        }

        _logger.ThrottledInfo(
            "TimeZoneError",
            "Could not to get time zone from Melnonex device. The local time zone will be used.",
            false);

        // Fallback when no index is found: the server's own zone is used, so times shift by the
        // difference if the device zone differs.
        return TimeZoneInfo.Local;
    }

    private List<ArchiveFragmentWithMediaPathAndPort> GetFragments(DateTime beginTime, DateTime endTime)
    {
        // Creating the object also sends the findFile condition. The object is closed in the
        // finally block even when reading fails.
        var handlerId = CreateMediaFileFindObject(beginTime, endTime);

        try
        {
            var gettedCount = 0;
            var result = new List<ArchiveFragmentWithMediaPathAndPort>();
            // finish tracks the end of the last kept fragment, and the loop stops once it reaches
            // endTime. For a request ending at 11:00, it stops after a batch whose last fragment
            // ends at 11:05.
            var finish = beginTime;

            // Перебираем по NextCount фрагментов в одном запросе
            while (finish < endTime)
            {
                // Получаем информацию про блоки архива за требуемый интервал
                var requestedFragments = FindNextFile(handlerId);

                // Получаем количество фрагментов, которые сервер смог получить
                gettedCount = GetCountFromFileFindInfo(requestedFragments);

                // Получили 0 фраментов
                if (gettedCount == 0)
                {
                    // A batch with found=0, or a reply without found=, ends the search with what
                    // has been collected so far.
                    return result;
                }

                var fragments = ParseFragments(beginTime, endTime, LocalTimeZoneInfo, requestedFragments);

                result.AddRange(fragments);

                // A batch with no overlapping fragment leaves finish unchanged, and the loop asks
                // for the next batch.
                if (result.Count > 0)
                {
                    finish = result.Last().EndTime;
                }
            }

            return result;
        }
        finally
        {
            // Закрываем запрос к контроллеру на получение Хендлера
            DeactivateHandler(handlerId);
        }
    }

    private int CreateMediaFileFindObject(DateTime beginTime, DateTime endTime)
    {
        var fileFindInfo = HttpRequestExecutor.ExecuteGetRequest(
            _httpRequester,
            _conParams,
            "/cgi-bin/mediaFileFind.cgi?action=factory.create");
        var matchObjId = _idRegex.Match(fileFindInfo);

        if (!matchObjId.Success)
        {
            throw new ArchiveSearchException("Ошибка при поиске архивных фрагментов");
        }

        // The id from result=<id> names the search object in every later call.
        var handlerId = int.Parse(matchObjId.Groups["id"].Value);
        try
        {
            RequestFragments(beginTime, endTime, handlerId);
        }
        catch
        {
            // RequestFragments runs before GetFragments enters its try/finally, so a failure here
            // must release the object itself before rethrowing.
            DeactivateHandler(handlerId);
            throw;
        }

        return handlerId;
    }

    #region RequestFragments

    private string FindNextFile(int findFileObjId)
    {
        var requestFilesPath = String.Format(
            "/cgi-bin/mediaFileFind.cgi?action=findNextFile&object={0}&count=100",
            findFileObjId);

        return HttpRequestExecutor.ExecuteGetRequest(_httpRequester, _conParams, requestFilesPath);
    }

    private void RequestFragments(DateTime beginTime, DateTime endTime, int objId)
    {
        // Incoming times are UTC and the device expects its own clock, e.g. 10:00:00 UTC becomes
        // 13:00:00 in a +3:00 zone. ConvertTimeFromUtc throws if a value has DateTimeKind.Local.
        var nvrBeginTime = TimeZoneInfo.ConvertTimeFromUtc(beginTime, LocalTimeZoneInfo);
        var nvrEndTime = TimeZoneInfo.ConvertTimeFromUtc(endTime, LocalTimeZoneInfo);

        var requestPath =
            GetRequestPath(nvrBeginTime, nvrEndTime, objId);

        HttpRequestExecutor.ExecuteGetRequest(_httpRequester, _conParams, requestPath);
    }

    // The channel the search asks for; SingleChannelSource (the one-channel Garvolix client) overrides it.
    protected virtual int GetChannelNumber()
    {
        return _conParams.ChannelNum;
    }

    private string GetRequestPath(DateTime startTime, DateTime endTime, int objId)
    {
        // Both dav and mp4 recordings are searched, as condition.Types[0] and condition.Types[1].
        var fileTypes = new[] {"dav", "mp4"};
        var strBeginTime = FormatDateTime(startTime);
        var strEndTime = FormatDateTime(endTime);

        // The device counts channels from zero: ChannelNum 1 gives 0, 3 gives 2, and 0 stays 0.
        var channelParamValue = GetChannelNumber() == 0
                                    ? 0
                                    : GetChannelNumber() - 1;

        var requestParams = String.Format(
            "/cgi-bin/mediaFileFind.cgi?action=findFile&object={0}&condition.Channel={1}&condition.StartTime={2}&condition.EndTime={3}&condition.Types[0]={4}&condition.Types[1]={5}",
            objId,
            channelParamValue,
            strBeginTime,
            strEndTime,
            fileTypes[0],
            fileTypes[1]);

        return requestParams;
    }

    #endregion

    #region DeactivateHandler

    private void DeactivateHandler(int handlerId)
    {
        // Close is sent before destroy, each as a separate request.
        var closePath = String.Format("/cgi-bin/mediaFileFind.cgi?action=close&object={0}", handlerId);
        HttpRequestExecutor.ExecuteGetRequest(_httpRequester, _conParams, closePath);

        var destroyPath = String.Format("/cgi-bin/mediaFileFind.cgi?action=destroy&object={0}", handlerId);
        HttpRequestExecutor.ExecuteGetRequest(_httpRequester, _conParams, destroyPath);
    }

    #endregion

    #region ParseFragments

    internal static List<ArchiveFragmentWithMediaPathAndPort> ParseFragments(
        DateTime beginTime,
        DateTime endTime,
        TimeZoneInfo timeZoneInfo,
        string mediaFileFindInfo)
    {
        var result = new List<ArchiveFragmentWithMediaPathAndPort>();
        // Matches are read in reply order; a record that lacks any of the three fields in the
        // expected order yields no match.
        var matches = _mediaFileFindRegex.Matches(mediaFileFindInfo);

        foreach (Match match in matches)
        {
            if (match.Success)
            {
                var startTime = match.Groups["startTime"];
                var endTime2 = match.Groups["endTime"];
                var path = match.Groups["filePath"];

                if (startTime.Success && path.Success && endTime2.Success)
                {
                    var fragmentStartTimeUtc = TryParseDateTimeToUtc(startTime.Value, timeZoneInfo);
                    var fragmentEndTimeUtc = TryParseDateTimeToUtc(endTime2.Value, timeZoneInfo);
                    // The path gets a leading '/' so it can serve as the RTSP media path.
                    var mediaPath = String.Format("/{0}", path.Value);

                    // Нам подходят все временные интервалы, в которые попадает часть запрошенного периода
                    if (beginTime < fragmentEndTimeUtc && fragmentStartTimeUtc < endTime)
                    {
                        // File begin time is less beginTime, it is ok. These really existing fragments are needed.
                        // File end time less endTime, it is ok. These really existing fragments are needed.
                        var fr = new ArchiveFragmentWithMediaPathAndPort(
                            fragmentStartTimeUtc,
                            fragmentEndTimeUtc,
                            mediaPath,
                            554);

                        result.Add(fr);
                    }
                }
            }
        }

        return result;
    }

    private static DateTime TryParseDateTimeToUtc(string value, TimeZoneInfo timeZoneInfo)
    {
        // ParseExact throws FormatException when the text is not in this layout;
        // GetArchiveFragments catches it and returns an empty list.
        var nvrTime = DateTime.ParseExact(
            value,
            "yyyy-MM-dd HH:mm:ss",
            CultureInfo.InvariantCulture);

        // The parsed value has DateTimeKind.Unspecified and is read as device time, e.g. 13:00:00
        // in a +3:00 zone gives 10:00:00 UTC.
        var utcTime = TimeZoneInfo.ConvertTimeToUtc(nvrTime, timeZoneInfo);
        return utcTime;
    }

    #endregion

    #region MediaFindFromFileInfo

    private static int GetCountFromFileFindInfo(string findFileInfo)
    {
        var countMatch = _mediaFindRegex.Match(findFileInfo);
        // A missing count leaves the group empty, so TryParse fails and 0 is returned, which
        // GetFragments treats as the end.
        int.TryParse(countMatch.Groups["count"].Value, out int foundCount);
        return foundCount;
    }

    #endregion

    private static string FormatDateTime(DateTime time)
    {
        // Invariant culture and the 24-hour layout give the same 19-character text that ParseExact
        // expects in replies.
        var result = time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        return result;
    }

    #region TryParseTimeZone

    internal static bool TryParseTimeZone(string str, out TimeZoneInfo timeZoneInfo)
    {
        var match = _ntpTimeZoneRegex.Match(str);

        if (!match.Success)
        {
            // On failure the out value is still set, to the local zone.
            timeZoneInfo = TimeZoneInfo.Local;
            return false;
        }

        var timeZoneIndexGroup = match.Groups["timeZoneIndex"];
        // An index absent from TimeZoneOffsets.UtcOffsets makes the lookup throw
        // KeyNotFoundException. The exception leaves TryParseTimeZone and the Lazy read, and ends
        // in GetArchiveFragments' catch.
        var timeZoneIndex = int.Parse(timeZoneIndexGroup.Value);

        // сдвиг относительно мирового времени
        var baseUtcOffset = TimeZoneOffsets.UtcOffsets[timeZoneIndex];

        // The custom zone has only a fixed base offset and no adjustment rules, so no daylight
        // saving shift is ever applied.
        timeZoneInfo = TimeZoneInfo.CreateCustomTimeZone("Melnonex Standart Time", baseUtcOffset, String.Empty, String.Empty);

        return true;
    }

    #endregion

    #region  Data structures

    /// <summary>
    /// Each record must list EndTime, FilePath and StartTime in that order, and Singleline lets the
    /// lazy gaps cross line breaks. Both times are taken as exactly 19 characters, the length of
    /// yyyy-MM-dd HH:mm:ss, and the path as exactly 62 characters.
    /// </summary>
    private static readonly Regex _mediaFileFindRegex = new Regex(
        pattern: "EndTime=(?<endTime>.{19})(.*?)FilePath=(?<filePath>.{62})(.*?)StartTime=(?<startTime>.{19})",
        options: RegexOptions.IgnoreCase
                 | RegexOptions.Singleline
                 | RegexOptions.CultureInvariant);

    private static readonly Regex _idRegex
        = new Regex(
            pattern: "result=(?<id>\\d+)",
            options: RegexOptions.IgnoreCase
                     | RegexOptions.CultureInvariant);

    private static readonly Regex _mediaFindRegex
        = new Regex(
            pattern: "found=(?<count>\\d+)",
            options: RegexOptions.IgnoreCase
                     | RegexOptions.CultureInvariant);

    //Регулярка для временной зоны
    private static readonly Regex _ntpTimeZoneRegex
        = new Regex(
            pattern: "table.NTP.TimeZone=(?<timeZoneIndex>\\d+)",
            options: RegexOptions.IgnoreCase
                     | RegexOptions.CultureInvariant);

    #endregion

    #region  Logger

    /// <summary>
    /// Static, so throttling applies across all client instances.
    /// </summary>
    private static readonly RateLimitedLogger _logger = new RateLimitedLogger(30000, false);

    #endregion

    /// <summary>
    /// Each client instance has its own CgiWebClient.
    /// </summary>
    private readonly CgiWebClient _httpRequester = new CgiWebClient();

    private readonly Lazy<TimeZoneInfo> _lazyLocalTimeZoneInfo;

    private readonly ConnectionParameters _conParams;
}
