/*
 * Finds recorded archive fragments on the device through its mediaFileFind.cgi interface. A search
 * first creates a finder object and keeps its id in _finderId. It then starts a findFile query for
 * the channel and time range, reads pages with findNextFile, and finally closes and destroys the
 * finder, in that order; every call after the first needs the id from the create step. Results
 * come from StartTime and EndTime entries, are filtered to the requested range, converted to UTC
 * and passed to ArchiveFragmentMerger.MergeOverlapping. The channel numbering that worked is
 * remembered in _isStartChannelIndexFromOne for later searches.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;
using MideDor.DevCon.Melnonex.DVR.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class MediaFileFinder
{
    /// <summary>
    /// Page size for findNextFile. Only a page holding exactly this many entries lets the search
    /// continue to another page.
    /// </summary>
    private const int FragmentsPageSize = 100;

    private readonly ConnectionParameters _conParams;
    private string _finderId;
    /// <summary>
    /// Starts with one-based channels. StartFind sets it to false when the one-based request fails,
    /// and it stays false for later searches by this instance.
    /// </summary>
    private bool _isStartChannelIndexFromOne = true;


    public MediaFileFinder(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public List<ArchiveFragment> FindArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // The whole create, search, close and destroy sequence runs inside a HashLock keyed by the
        // device address, released when the using block exits.
        using (new HashLock<string>(_conParams.Address))
        {
            // Queries are built from local times, and ParseFragments converts the results back to
            // UTC.
            var realStartTime = startTime.ToLocalTime();
            var realEndTime = endTime.ToLocalTime();
            // Called before the try, so if creation throws, nothing is closed or destroyed. Once
            // it succeeds, close and destroy both run, and destroy runs even when close throws.
            CreateFinder();
            try
            {
                var archiveFragments = FindFragments(realStartTime, realEndTime);
                ArchiveFragmentMerger.MergeOverlapping(archiveFragments);
                return archiveFragments;
            }
            finally
            {
                try
                {
                    CloseFinder();
                }
                finally
                {
                    DestroyFinder();
                }
            }
        }
    }

    /// <summary>
    /// Each regex match is either a StartTime or an EndTime entry: a 10-character date, a
    /// whitespace character, then 8 characters of time. Each value is stored as it arrives. As soon
    /// as both are held, they form one fragment and both are cleared, so a second start seen before
    /// an end overwrites the first.
    /// </summary>
    internal static List<ArchiveFragment> ParseFragments(string xmlData, DateTime startTime, DateTime endTime)
    {
        List<ArchiveFragment> list = new List<ArchiveFragment>();
        string archiveStartTimeLocalInString = null;
        string archiveEndTimeLocalInString = null;

        var matches = Regex.Matches(xmlData,
            @"StartTime=(?<startDate>.{10})\s(?<startTimeLocal>.{8})|EndTime=(?<endDate>.{10})\s(?<endTime>.{8})",
                  RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        foreach (Match match in matches)
        {
            if (match.Groups["endDate"].Success && match.Groups["endTime"].Success)
            {
                var endTimeValue = match.Groups["endTime"].Value;
                var endDate = match.Groups["endDate"].Value;
                archiveEndTimeLocalInString = endDate + "T" + endTimeValue;
            }

            if (match.Groups["startDate"].Success && match.Groups["startTimeLocal"].Success)
            {
                var startTimeLocal = match.Groups["startTimeLocal"].Value;
                var startDate = match.Groups["startDate"].Value;
                archiveStartTimeLocalInString = startDate + "T" + startTimeLocal;
            }


            if (!string.IsNullOrEmpty(archiveStartTimeLocalInString) &&
                !string.IsNullOrEmpty(archiveEndTimeLocalInString))
            {
                DateTime archStartTimeLocal = ParseDateTime(archiveStartTimeLocalInString);
                var archEndTimeLocal = ParseDateTime(archiveEndTimeLocalInString);
                // Strict overlap test: a fragment ending exactly at startTime, or starting exactly
                // at endTime, is dropped.
                if (startTime < archEndTimeLocal &&
                    archStartTimeLocal < endTime)
                {
                    var archive = new ArchiveFragment(archStartTimeLocal.ToUniversalTime(),
                        archEndTimeLocal.ToUniversalTime());
                    list.Add(archive);
                }
                archiveStartTimeLocalInString = null;
                archiveEndTimeLocalInString = null;
            }
        }
        return list;
    }

    private static string FormatDateTime(DateTime dateTime)
    {
        // Fields are not zero padded and the date and time are joined by an encoded space, so
        // 5 March 2021 09:07:03 becomes "2021-3-5%209:7:3".
        return string.Format("{0}-{1}-{2}%20{3}:{4}:{5}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour,
              dateTime.Minute, dateTime.Second);
    }

    /// <summary>
    /// Spaces become zeros, so a space-padded field such as " 3" reads as "03". This matters for MM
    /// and dd, which need two digits, while H, m and s accept one or two. The result is read as
    /// local time.
    /// </summary>
    private static DateTime ParseDateTime(string datetime)
    {
        // конвертируватеся чтобы парсер "1" принимал как 01
        datetime = datetime.Replace(" ", "0");
        var time = DateTime.ParseExact(datetime, "yyyy-MM-ddTH:m:s",
              CultureInfo.InvariantCulture,
              DateTimeStyles.AssumeLocal);
        return time;
    }

    /// <summary>
    /// Throws CreateFileFinderException when the reply has no result= followed by digits. Otherwise
    /// those digits become _finderId.
    /// </summary>
    private void CreateFinder()
    {
        var xmlData = HttpRequestHelper.ExecuteGetRequest(_requestSender, _conParams,
              "/cgi-bin/mediaFileFind.cgi?action=factory.create");
        var match = Regex.Match(xmlData, "result=(?<id>\\d+)",
              RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (!match.Success)
        {
            throw new CreateFileFinderException(
                "Ошибка при поиске архивных фрагментов во время получение FileFinderId");
        }

        _finderId = match.Groups["id"].Value;
    }

    /// <summary>
    /// Each pass restarts findFile from cureentEndTime to the day after endTime's date, then reads
    /// one page. The first pass starts at midnight of startTime's day: for 5 March 10:00 to 6 March
    /// 08:00, it queries 5 March 00:00 to 7 March 00:00. The exact limits are applied by
    /// ParseFragments.
    /// </summary>
    private List<ArchiveFragment> FindFragments(DateTime startTime, DateTime endTime)
    {
        string request =
              string.Format(
                          "/cgi-bin/mediaFileFind.cgi?action=findNextFile&object={0}&count={1}",
                          _finderId,
                          FragmentsPageSize);
        List<ArchiveFragment> archiveFragments = new List<ArchiveFragment>();
        DateTime cureentEndTime = startTime.Date;
        while (cureentEndTime.Date <= endTime.Date)
        {
            DateTime currentStartTime = endTime.Date.AddDays(1);
            StartFind(cureentEndTime, currentStartTime);
            var xmlData = SendRequest(request);

            var list = ParseFragments(xmlData, startTime, endTime);

            archiveFragments.AddRange(list);

            // A page whose found count is not FragmentsPageSize ends the search.
            var countFoundFragments = GetFoundCount(xmlData);
            if (countFoundFragments != FragmentsPageSize)
                break;
            // The page is parsed again without time limits, so its last entry can set the next
            // start even if it lies outside the window. The loop also ends once that start passes
            // endTime's date.
            var pageFragments = ParseFragments(xmlData, DateTime.MinValue, DateTime.MaxValue);
            if (pageFragments.Count == 0)
                break;
            cureentEndTime = pageFragments.Last().EndTime.ToLocalTime();
        }
        return archiveFragments;
    }

    /// <summary>
    /// Tries the current channel numbering first, then zero-based numbering. Throws
    /// FragmentsSearchWasNotStartedException when neither reply is accepted.
    /// </summary>
    private void StartFind(DateTime startTimeLocal, DateTime endTimeLocal)
    {
        bool isSearchWasStarted = TrySendStartFindRequest(startTimeLocal, endTimeLocal, _conParams,
                                    _finderId, _isStartChannelIndexFromOne);
        if (isSearchWasStarted)
            return;

        _isStartChannelIndexFromOne = false;  // меняем на другой вариант поиска
        isSearchWasStarted = TrySendStartFindRequest(startTimeLocal, endTimeLocal, _conParams,
                                    _finderId, _isStartChannelIndexFromOne);
        if (isSearchWasStarted)
            return;

        // тут оба запроса не сработали
        throw new FragmentsSearchWasNotStartedException(
              "Couldn't start search of archive fragments.");
    }

    /// <summary>
    /// Builds the findFile query from unpadded local times. Success means
    /// IntParser.ContainsIgnoreCase finds "ok" in the reply. Channel 3 is sent as 3 when counting
    /// from one, and as 2 otherwise.
    /// </summary>
    public static bool TrySendStartFindRequest(DateTime startTimeLocal, DateTime endTimeLocal,
           ConnectionParameters conParams, string finderId, bool isStartChannelIndexFromOne)
    {
        string startTimeLocalInString = FormatDateTime(startTimeLocal);
        string endTimeLocalInString = FormatDateTime(endTimeLocal);
        // здесь индексация каналов начинается с 0 или с 1
        // of course, here они начинаются с 0, или с 1
        int channel = isStartChannelIndexFromOne ? conParams.ChannelNum :
                    conParams.ChannelNum - 1;

        string request = "/cgi-bin/mediaFileFind.cgi?action=findFile" +
              string.Format("&object={0}", finderId) +
              string.Format("&condition.Channel={0}", channel) +
              string.Format("&condition.StartTime={0}", startTimeLocalInString) +
              string.Format("&condition.EndTime={0}", endTimeLocalInString);
        var result = HttpRequestHelper.ExecuteGetRequest(_requestSender, conParams, request);
        return IntParser.ContainsIgnoreCase(result, "ok");
    }

    private string SendRequest(string request)
    {
        var xmlData = HttpRequestHelper.ExecuteGetRequest(_requestSender, _conParams, request);
        return xmlData;
    }

    /// <summary>
    /// A reply without found= digits makes int.Parse throw FormatException.
    /// </summary>
    private int GetFoundCount(string xmlData)
    {
        var match = Regex.Match(xmlData, "found=(?<count>\\d+)",
              RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        return int.Parse(match.Groups["count"].Value);
    }

    private void CloseFinder()
    {
        var request = string.Format("/cgi-bin/mediaFileFind.cgi?action=close&object={0}",
              _finderId);
        HttpRequestHelper.ExecuteGetRequest(_requestSender, _conParams, request);
    }

    private void DestroyFinder()
    {
        var request = string.Format("/cgi-bin/mediaFileFind.cgi?action=destroy&object={0}",
              _finderId);
        HttpRequestHelper.ExecuteGetRequest(_requestSender, _conParams, request);
    }

    /// <summary>
    /// Static, so all finders share one sender. Although it is declared after its users, a static
    /// field is initialized before any member uses it, including the static
    /// TrySendStartFindRequest.
    /// </summary>
    private static readonly HttpRequestSender _requestSender = new HttpRequestSender();
}
