/*
 * Searches the device's recording archive over the mediaFileFind CGI interface. Each search
 * creates a finder object, walks the requested range in windows of at most one day, and for each
 * window sends findFile followed by findNextFile for up to 100 entries. The entries are parsed
 * with a regex into fragments that overlap the range. The finder is closed and destroyed in a
 * finally block. Query times are sent as local time, and the parsed times are converted to UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Melnonex.Cam.Archive;

internal class MediaFilesFinderApi
{
    private readonly ConnectionParameters _conParams;
    private readonly CgiWebClient _httpClient;
    /// <summary>
    /// Takes the numeric finder id from "result=" in the factory.create response.
    /// </summary>
    internal readonly Regex _factoryIdRegex = new Regex(pattern: "result=(?<id>\\d+)", options: RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    internal readonly Regex _foundCountRegex = new Regex("found=(?<count>\\d+)", options: RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Any case-insensitive "Error" anywhere in a response counts as a failed window, and that
    /// window is skipped.
    /// </summary>
    internal readonly Regex _errorRegex = new Regex("Error", options: RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The time captures assume fixed widths: 19 characters for each time, matching the "yyyy-MM-dd
    /// HH:mm:ss" format. The file path runs to the end of its line, and a match does not cross
    /// into the next entry's EndTime.
    /// </summary>
    private static readonly Regex _mediaFileRegex
        = new Regex("EndTime=(?<endTime>.{19})((?!EndTime=).)*?FilePath=(?<filePath>[^\\r\\n]+)((?!EndTime=).)*?StartTime=(?<startTime>.{19})",
                    options: RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    public MediaFilesFinderApi(ConnectionParameters conParams)
    {
        _conParams = conParams;
        _httpClient = new CgiWebClient();
    }

    /// <summary>
    /// Runs a complete new search with its own finder and keeps only the start and end times.
    /// </summary>
    public List<ArchiveFragment> FindFragments(DateTime from, DateTime to)
        => FindMediaPaths(from, to)
            .Select(selector: (ArchiveFragmentMediaPath mediaPath) => new ArchiveFragment(mediaPath.StartTime, mediaPath.EndTime))
            .ToList();

    /// <summary>
    /// If CreateFinder throws, there is no finder to destroy. Once it succeeds, the finally block
    /// closes and destroys it even when the search throws. The bounds are converted to local time
    /// because the device times are formatted and parsed as local.
    /// </summary>
    public List<ArchiveFragmentMediaPath> FindMediaPaths(DateTime from, DateTime to)
    {
        int finderId = CreateFinder();
        try
        {
            List<ArchiveFragmentMediaPath> mediaPaths = FindMediaPathsByDay(from.ToLocalTime(), to.ToLocalTime(), finderId);
            return mediaPaths;
        }
        finally
        {
            DestroyFinder(finderId);
        }
    }

    /// <summary>
    /// The findFile response is discarded; only the findNextFile response, with up to count
    /// entries, is returned for parsing.
    /// </summary>
    private string FindFiles(DateTime from, DateTime to, int finderId, int count)
    {
        string query = BuildFindFileQuery(from, to, finderId);
        HttpHelper2.ExecuteGetRequest(_httpClient, _conParams, query);
        query = string.Format(
                          "/cgi-bin/mediaFileFind.cgi?action=findNextFile&object={0}&count={1}",
                          finderId,
                          count);
        return HttpHelper2.ExecuteGetRequest(_httpClient, _conParams, query);
    }

    private string BuildFindFileQuery(DateTime from, DateTime to, int finderId)
    {
        // Only dav and mp4 files are requested.
        string[] types = new[] {"dav", "mp4"};
        string startTime = FormatTime(from);
        string endTime = FormatTime(to);
        // Channel numbers are shifted to zero-based: ChannelNum 3 is sent as 2, and 0 stays 0.
        int channel = _conParams.ChannelNum == 0 ? 0 : _conParams.ChannelNum - 1;

        return string.Format(
                             "/cgi-bin/mediaFileFind.cgi?action=findFile&object={0}&condition.Channel={1}&condition.StartTime={2}&condition.EndTime={3}&condition.Types[0]={4}&condition.Types[1]={5}",
                             finderId,
                             channel,
                             startTime,
                             endTime,
                             types[0],
                             types[1]);
    }

    /// <summary>
    /// Windows start at from and last one day, so the last window can run past to. For example,
    /// Monday 10:00 to Wednesday 15:00 is queried as Mon 10:00–Tue 10:00, Tue 10:00–Wed 10:00, then
    /// Wed 10:00–Thu 10:00. ParseMediaPaths trims the results against the overall from and to.
    /// </summary>
    private List<ArchiveFragmentMediaPath> FindMediaPathsByDay(DateTime from, DateTime to, int finderId)
    {
        List<ArchiveFragmentMediaPath> result = new List<ArchiveFragmentMediaPath>();
        DateTime current = from;

        while (current < to)
        {
            DateTime next = current.AddDays(1d);
            string response = FindFiles(current, next, finderId, 100);
            if (_errorRegex.IsMatch(response))
            {
                current = next;
            }
            else
            {
                // Filtering uses the overall bounds, not the window, so a file from the overrun
                // part of the last window is still dropped.
                List<ArchiveFragmentMediaPath> page = ParseMediaPaths(from, to, response);
                result.AddRange(page);
                int found = ParseFoundCount(response);
                // A full page of 100 may mean more files remain, so the next window starts at the
                // last end time. If there is no such entry or it does not advance past current,
                // the next day window is used.
                DateTime lastEnd = page.Count > 0 ? page.Last().EndTime.ToLocalTime() : next;
                current = found == 100 && lastEnd > current ? lastEnd : next;
            }
        }

        return result;
    }

    /// <summary>
    /// A match is kept only if all three groups captured a value. The overlap test is strict: a
    /// file that ends exactly at from, or starts exactly at to, is excluded. The local times parsed
    /// from the text are stored as UTC.
    /// </summary>
    internal List<ArchiveFragmentMediaPath> ParseMediaPaths(DateTime from, DateTime to, string response)
    {
        List<ArchiveFragmentMediaPath> result = new List<ArchiveFragmentMediaPath>();
        MatchCollection matches = _mediaFileRegex.Matches(response);
        foreach (Match match in matches)
        {
            if (match.Success && match.Groups["startTime"].Success && match.Groups["filePath"].Success && match.Groups["endTime"].Success)
            {
                DateTime startTime = ParseTime(match.Groups["startTime"].Value);
                string filePath = match.Groups["filePath"].Value;
                DateTime endTime = ParseTime(match.Groups["endTime"].Value);
                if (from < endTime && startTime < to)
                {
                    ArchiveFragmentMediaPath mediaPath = new ArchiveFragmentMediaPath(
                        startTime.ToUniversalTime(), endTime.ToUniversalTime(), filePath);
                    result.Add(mediaPath);
                }
            }
        }

        return result;
    }

    private int ParseFoundCount(string response)
    {
        Match match = _foundCountRegex.Match(response);
        // Reads the "found=" count; FindMediaPathsByDay compares it with the page size of 100 to
        // decide whether to stay inside the same day.
        return int.Parse(match.Groups["count"].Value);
    }

    private int CreateFinder()
    {
        string query = "/cgi-bin/mediaFileFind.cgi?action=factory.create";
        string response = HttpHelper2.ExecuteGetRequest(_httpClient, _conParams, query);
        Match match = _factoryIdRegex.Match(response);
        if (!match.Success)
        {
            // A response without a "result=" id stops the whole search with an
            // ArchiveSearchException.
            throw new ArchiveSearchException("Ошибка при поиске архивных фрагментов");
        }

        return int.Parse(match.Groups["id"].Value);
    }

    /// <summary>
    /// Sends close and then destroy, as two separate requests, in that order.
    /// </summary>
    private void DestroyFinder(int finderId)
    {
        string closeQuery = string.Format(
                                 "/cgi-bin/mediaFileFind.cgi?action=close&object={0}",
                                 finderId);
        HttpHelper2.ExecuteGetRequest(_httpClient, _conParams, closeQuery);

        string destroyQuery = string.Format(
                                 "/cgi-bin/mediaFileFind.cgi?action=destroy&object={0}",
                                 finderId);
        HttpHelper2.ExecuteGetRequest(_httpClient, _conParams, destroyQuery);
    }

    /// <summary>
    /// Uses invariant culture with a 24-hour clock, giving the 19-character form that the regex
    /// time captures expect.
    /// </summary>
    private static string FormatTime(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>
    /// AssumeLocal gives the parsed value local kind, so the later ToUniversalTime shifts it by the
    /// machine's local offset.
    /// </summary>
    private static DateTime ParseTime(string value)
        => DateTime.ParseExact(
                               value,
                               "yyyy-MM-dd HH:mm:ss",
                               CultureInfo.InvariantCulture,
                               DateTimeStyles.AssumeLocal);
}
