/*
 * Lists recorded archive fragments on a device by driving its mediaFileFind CGI interface over
 * HTTP GET. FindArchiveFragments runs a fixed sequence: create a finder object and keep its
 * numeric id, send findFile and findNextFile requests in pages of 100, then close and destroy the
 * finder. Responses are plain text. Regular expressions pull out the finder id, the found count
 * and StartTime/EndTime pairs, and ParseArchiveFragments turns those pairs into UTC fragments. The
 * finder id lives in an instance field, so every request after creation depends on FileFindeGetId
 * having run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

public class ArchiveFileFinder
{
    private static readonly HttpRequester httpRequester = new HttpRequester();
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Set by FileFindeGetId and embedded in every later findFile, findNextFile, close and destroy
    /// command; it is null until then.
    /// </summary>
    private string fileFinderId;

    public ArchiveFileFinder(ConnectionParameters conParams)
    {
        this._conParams = conParams;
    }

    public List<ArchiveFragment> FindArchiveFragments(DateTime startTime, DateTime finishTime)
    {
        // The whole create, search, close and destroy sequence runs inside a HashLock keyed by the
        // device address.
        using (new HashLock<string>(_conParams.Address))
        {
            // The query strings sent to the device and the times parsed from its replies are both
            // treated as local time, so the inputs are converted here and the results are
            // converted back to UTC in ParseArchiveFragments.
            var st = startTime.ToLocalTime();
            var end = finishTime.ToLocalTime();
            // Creation sits outside the try block, so if it throws, no close or destroy request is
            // sent; once it succeeds, the finally block sends both even when fetching fails.
            FileFindeGetId();
            try
            {
                var rv = FetchArchiveFragments(st, end);
                ArchiveFragmentCache.ClearArchiveFragmentsAssociation(rv);
                return rv;
            }
            finally
            {
                FileFinderStop();
                FileFinderDestroy();
            }
        }
    }


    /// <summary>
    /// Запускает поиск архивных фрагментов
    /// </summary>
    private void FileFindeGetId()
    {
        var cmd = "/cgi-bin/mediaFileFind.cgi?action=factory.create";

        var responceResult = CameraCommandSender.ExecuteGetRequest(httpRequester, _conParams, cmd);

        var numberPattern = new Regex(@"result=(?<id>\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        // The id is the digits after result= in the reply; a reply without them raises
        // ArchiveSearchException and the search goes no further.
        var match = numberPattern.Match(responceResult);
        if (!match.Success)
            throw new ArchiveSearchException("Ошибка при поиске архивных фрагментов во время получение FileFinderId");

        fileFinderId = match.Groups["id"].Value;
    }

    private List<ArchiveFragment> FetchArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // The paging command is built once, so every findNextFile call asks the same finder for at
        // most 100 files.
        var cmdArcFragments = String.Format("/cgi-bin/mediaFileFind.cgi?action=findNextFile&object={0}&count={1}", fileFinderId, 100);

        var rv = new List<ArchiveFragment>();
        // The first search starts at midnight of the start day; fragments outside the requested
        // window are dropped by the overlap test in ParseArchiveFragments, not by the query.
        for (var d = startTime.Date; d.Date <= endTime.Date; )
        {
            // The upper bound is always midnight after the end day, whatever the current value of
            // d is.
            var df = endTime.Date.AddDays(1);
            FileFinderStart(d, df);

            //соберем все найденные фрагменты из текущей даты.
            var rawResponse = FetchArchive(cmdArcFragments);
            var fragments = ParseArchiveFragments(rawResponse, startTime, endTime);
            rv.AddRange(fragments);

            //посмотрим, сколько фрагментов всего нашлось в текущей дате.
            var foundCount = GetFoundFragmentsCount(rawResponse);
            //если прочитали все фрагменты, то выходим
            if (foundCount != 100)
            {
                break;
            }
            //установим новую дату как  конечную дату последнего найденного фрагмента
            var pageFragments = ParseArchiveFragments(rawResponse, DateTime.MinValue, DateTime.MaxValue);
            // A full page of 100 means more files may remain, so findFile is sent again starting
            // at the local end time of the page's last fragment. That time comes from an
            // unfiltered parse so that fragments outside the window still move the cursor; for
            // example, a page whose last fragment ends at 14:30 restarts the search at 14:30.
            d = pageFragments.Last().EndTime.ToLocalTime();
        }
        return rv;
    }

    /// <summary>
    /// Подготавливает начало поиска фрагментов
    /// </summary>
    /// <param name="startTime">Начало поиска</param>
    /// <param name="finishTime">Конец поиска</param>
    private void FileFinderStart(DateTime startTime, DateTime finishTime)
    {
        var cmd = CreateFileFindStartCmd(startTime, finishTime);
        CameraCommandSender.ExecuteGetRequest(httpRequester, _conParams, cmd);
    }

    /// <summary>
    /// Формирует команду на подготовку архива
    /// </summary>
    /// <param name="d1">Начало поиска</param>
    /// <param name="d2">Конец поиска</param>
    private string CreateFileFindStartCmd(DateTime d1, DateTime d2)
    {
        var startTm = CreateTimePosition(d1);
        var endTm = CreateTimePosition(d2);
        // The configured channel is 1-based and the query uses 0-based numbers: ChannelNum 3
        // becomes 2, and 0 stays 0.
        var ch = _conParams.ChannelNum == 0 ? 0 : _conParams.ChannelNum - 1;
        var cmd = "/cgi-bin/mediaFileFind.cgi?action=findFile" +
                        string.Format("&object={0}", fileFinderId) +
                        string.Format("&condition.Channel={0}", ch) +
                        string.Format("&condition.StartTime={0}", startTm) +
                        string.Format("&condition.EndTime={0}", endTm);
        return cmd;
    }

    /// <summary>
    /// Получает найденные фрагменты
    /// </summary>
    private string FetchArchive(string cmd)
    {
        var responceResult = CameraCommandSender.ExecuteGetRequest(httpRequester, _conParams, cmd);
        return responceResult;

    }

    /// <summary>
    /// Получает точное кол-во найденных фрагментов после вызова метода FileFinderStart
    /// </summary>
    private int GetFoundFragmentsCount(string rawResponse)
    {
        var pattern = new Regex(@"found=(?<count>\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        var match = pattern.Match(rawResponse);

        // Reads the digits after found= in the findNextFile reply; the caller compares this value
        // with the page size of 100 to decide whether to keep paging.
        return (int.Parse(match.Groups["count"].Value));
    }

    /// <summary>
    /// Закрывает запрос на поиск
    /// </summary>
    private void FileFinderStop()
    {
        var cmd = string.Format("/cgi-bin/mediaFileFind.cgi?action=close&object={0}", fileFinderId);
        CameraCommandSender.ExecuteGetRequest(httpRequester, _conParams, cmd);
    }

    /// <summary>
    /// Освобождает ресурс, выделенный в FileFindeGetId
    /// </summary>
    private void FileFinderDestroy()
    {
        var cmd = string.Format("/cgi-bin/mediaFileFind.cgi?action=destroy&object={0}", fileFinderId);
        CameraCommandSender.ExecuteGetRequest(httpRequester, _conParams, cmd);
    }


    /// <summary>
    /// Разбирает строку ответа в список архивных фрагментов
    /// </summary>
    internal static List<ArchiveFragment> ParseArchiveFragments(string rawResponse, DateTime prefferedStart, DateTime prefferedEnd)
    {
        var arr = new List<ArchiveFragment>();

        string startStr = null;
        string endStr = null;

        // Each match holds either a StartTime or an EndTime, made of a 10-character date, one
        // whitespace character and an 8-character time; the loop keeps the latest of each and
        // builds a fragment once both are set.
        var pattern = new Regex(@"StartTime=(?<startDate>.{10})\s(?<startTimeLocal>.{8})|" +
                                @"EndTime=(?<endDate>.{10})\s(?<endTime>.{8})",
                                RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.IgnoreCase);

        var matches = pattern.Matches(rawResponse);
        foreach (Match match in matches)
        {
            if (match.Groups["endDate"].Success && match.Groups["endTime"].Success)
            {
                var et = match.Groups["endTime"].Value;
                var ed = match.Groups["endDate"].Value;
                endStr = ed + "T" + et;
            }
            if (match.Groups["startDate"].Success && match.Groups["startTimeLocal"].Success)
            {
                var st = match.Groups["startTimeLocal"].Value;
                var sd = match.Groups["startDate"].Value;
                startStr = sd + "T" + st;

            }
            if (!string.IsNullOrEmpty(startStr) && !string.IsNullOrEmpty(endStr))
            {
                var start = ParseDate(startStr);
                var end = ParseDate(endStr);
                // This is an overlap test with strict bounds. For a window of 10:00 to 11:00, a
                // fragment from 09:30 to 10:00 is dropped while one from 09:30 to 10:01 is kept.
                // Passing MinValue and MaxValue accepts every fragment.
                var isPreffered = prefferedStart < end && start < prefferedEnd;
                if (isPreffered)
                {
                    var archFragment = new ArchiveFragment(start.ToUniversalTime(), end.ToUniversalTime());
                    arr.Add(archFragment);
                }
                // Both halves are reset after each pair, so a start and an end are paired in the
                // order they appear, whichever of them comes first.
                startStr = null;
                endStr = null;
            }
        }

        return arr;
    }

    /// <summary>
    /// Формирует идентификатор запроса на фрагмент данных
    /// </summary>
    private static string CreateTimePosition(DateTime tm)
    {
        // An encoded space "%20" separates date and time in the query; the parts are unpadded, e.g. 2024-3-5%207:8:9.
        var startTm = String.Format("{0}-{1}-{2}%20{3}:{4}:{5}", tm.Year, tm.Month, tm.Day, tm.Hour, tm.Minute, tm.Second);
        return startTm;
    }

    /// <summary>
    /// Парсит дату из константного формата ВИДЕОСЕРВЕРА
    /// при парсинге заменяет пробелы на 0
    /// </summary>
    private static DateTime ParseDate(string date)
    {
        // Spaces become zeros before parsing, so a space-padded time such as " 7:08:09" reads as
        // "07:08:09". The single-letter H, m and s specifiers then accept one or two digits, and
        // the result is of Local kind.
        date = date.Replace(" ", "0");
        return DateTime.ParseExact(date, "yyyy-MM-ddTH:m:s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
    }
}
