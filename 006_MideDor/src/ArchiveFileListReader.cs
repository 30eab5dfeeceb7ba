/*
 * Fetches the device's storage file list over HTTP and turns each matching text entry into an
 * archive record with start and end times, a download path and a size. ReadArchiveRecords holds a
 * lock keyed by the device address while it sends the list request, then passes the raw text to
 * ParseArchiveRecords. That method runs the regex over the text and uses WrapMatch to keep only
 * records that overlap the requested window. It then sorts the kept records by start time.
 * ArchiveFragmentFactory parses a single match and is public, so it can also be called directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ArchiveFileRecord = RemoteFileInfo;

internal class ArchiveFileListReader
{
    /// <summary>
    /// The file name is a letter with optional digits, then either a start date and time alone or a
    /// start date and time followed by a stop date and time; only the start groups are read later.
    /// The listed stop date and time must be ten and eight non-space characters, and the size needs
    /// at least five digits, so entries with shorter sizes are not matched at all.
    /// </summary>
    internal static readonly Regex FileListRegex = new Regex(
            @"(?<fileName>\w\d*_((?<startDate>\d{8})_(?<startTime>\d{6})|(?<startDate>\d{8})_(?<startTime>\d{6})_(?<fileNameStopDate>\d{8})_(?<fileNameStopTime>\d{6})).avi)" +
            @"\s+" +
            @"(?<stopDate>\S{10})\s(?<stopTime>\S{8})" +
            @"\s+" +
            @"(?<fileSize>\d{5,})", RegexOptions.CultureInvariant);

    private readonly CgiWebClient requestSender;
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _connectionParameters;

    public ArchiveFileListReader(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _connectionParameters = conParams;
        requestSender = new CgiWebClient();
    }

    public List<ArchiveFileRecord> ReadArchiveRecords(DateTime dateTimeFrom, DateTime dateTimeTo)
    {
        // Requests to the same device address are serialised, even across separate reader
        // instances.
        using (new Basic.Utils.Threading.HashLock<string>(_connectionParameters.Address))
        {
            string beawrdQueryResult = HttpRequestExecutor.ExecuteGetRequest(requestSender, _connectionParameters, "/cgi-bin/admin/storagemanagement.cgi?action=list");
            List<ArchiveFileRecord> archiveFragments = ParseArchiveRecords(dateTimeFrom, dateTimeTo, beawrdQueryResult);
            return archiveFragments;
        }
    }

    internal static List<ArchiveFileRecord> ParseArchiveRecords(DateTime dateTimeFrom, DateTime dateTimeTo, string beawrdQueryResult)
    {
        var matches = FileListRegex.Matches(beawrdQueryResult);
        var neArchiveFragments = new List<ArchiveFileRecord>();
        foreach (Match match in matches)
        {
            ArchiveFileRecord neArchiveFragment = WrapMatch(dateTimeFrom, dateTimeTo, match);
            if (neArchiveFragment != null)
            {
                neArchiveFragments.Add(neArchiveFragment);
            }
        }
        neArchiveFragments.Sort(new FragmentTimesComparer());
        return neArchiveFragments;
    }

    private static ArchiveFileRecord WrapMatch(DateTime dateTimeFrom, DateTime dateTimeTo, Match match)
    {
        ArchiveFileRecord neArchiveFragment = ArchiveFragmentFactory(match);
        // Both bounds are strict, so touching is not overlap: for a window of 10:00 to 11:00, a
        // record from 09:30 to 10:00 is dropped, while one from 09:30 to 10:01 is kept.
        if (dateTimeFrom < neArchiveFragment.EndTime && neArchiveFragment.StartTime < dateTimeTo)
        {
            return neArchiveFragment;
        }

        return null;
    }

    public static ArchiveFileRecord ArchiveFragmentFactory(Match match)
    {
        string startDateTimeString = match.Groups["startDate"].Value + match.Groups["startTime"].Value;
        // The start comes from the file name, is read as local time and is converted to UTC. The
        // stop time is instead parsed from the listing's own columns.
        DateTime startDateTime = DateTime.ParseExact(
                                                          startDateTimeString, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();

        string stopDateTimeString = match.Groups["stopDate"].Value + " " + match.Groups["stopTime"].Value;
        DateTime stopDateTime = DateTime.ParseExact(stopDateTimeString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

        string fileName = match.Groups["fileName"].Value;
        // The full matched file name is the download key, so the two file-name forms give
        // different paths.
        string pathToArchiveFragment = @"/cgi-bin/admin/storagemanagement.cgi?action=download&filename=" + fileName;

        // Sizes beyond the int range are capped at int.MaxValue; the regex only limits the minimum
        // digit count.
        int fileSize = (int)Math.Min(long.Parse(match.Groups["fileSize"].Value, CultureInfo.InvariantCulture), int.MaxValue);
        ArchiveFileRecord neArchiveFragment = new ArchiveFileRecord(startDateTime, stopDateTime, pathToArchiveFragment, fileSize);
        return neArchiveFragment;
    }
}
