/*
 * Fetches the camera's storage file list over HTTP and parses it with a regular expression into
 * ArchiveEntry objects, each holding start and end times, a download path and a size. ListArchives
 * holds a lock keyed by the camera address while it fetches and parses. ParseArchiveList keeps
 * only entries that overlap the requested range and sorts them by start time.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;
using System.Globalization;
using Gardalor;

internal class ArchiveListing
{
  /// <summary>
  /// File names come in two forms, a start stamp alone or a start stamp followed by a stop stamp;
  /// both forms capture the start under the same group names. The stop time used is always taken
  /// from the date and time columns after the name, and the size must have at least five digits.
  /// </summary>
  internal static readonly Regex archiveEntryPattern =
    new Regex(
      @"(?<fileName>\w\d*_((?<startDate>\d{8})_(?<startTime>\d{6})|(?<startDate>\d{8})_(?<startTime>\d{6})_(?<fileNameStopDate>\d{8})_(?<fileNameStopTime>\d{6})).avi)\s+(?<stopDate>\S{10})\s(?<stopTime>\S{8})\s+(?<fileSize>\d{5,})",
      RegexOptions.CultureInvariant);

  private readonly CameraHttpClient httpClient;
  private readonly ConnectionParameters _connectionParameters;

  public ArchiveListing(
    ConnectionParameters conParams)
  {
    _connectionParameters = conParams;
    httpClient = new CameraHttpClient();
  }

  public List<ArchiveEntry> ListArchives(DateTime from, DateTime to)
  {
    // Requests for the same camera address wait on each other here, so only one listing per
    // address is fetched at a time.
    using (new HashLock<string>(_connectionParameters.Address))
    {
      string fileList = HttpRequestExecutor.ExecuteGetRequest(httpClient, 
        _connectionParameters, "/cgi-bin/admin/storagemanagement.cgi?action=list");

      List<ArchiveEntry> veldedorRecordsFragments =
        ParseArchiveList(from, to, fileList);
      return veldedorRecordsFragments;
    }
  }

  internal static List<ArchiveEntry> ParseArchiveList(DateTime from, DateTime to, string listing)
  {
    MatchCollection matches = archiveEntryPattern.Matches(listing);

    List<ArchiveEntry> intervals = new List<ArchiveEntry>();
    foreach (Match match in matches)
    {
      ArchiveEntry frag =
        FilterByInterval(from, to, match);
      if (frag != null)
      {
        intervals.Add(frag);
      }
    }
    intervals.Sort(new StartTimeComparer());
    return intervals;
  }

  private static ArchiveEntry FilterByInterval(DateTime from, DateTime to, Match match)
  {
    ArchiveEntry frag = ParseArchiveEntry(match);
    // Overlap test with exclusive bounds: an entry ending exactly at from, or starting exactly at
    // to, is dropped.
    if (from < frag.GetEndTime() &&
      frag.GetStartTime() < to)
    {
      return frag;
    }
    return null;
  }

  public static ArchiveEntry ParseArchiveEntry(Match match)
  {
    string startTimeString = match.Groups["startDate"].Value +
      match.Groups["startTime"].Value;
    // The start comes from the file name, is read as local time, then is converted to UTC.
    DateTime start = DateTime.ParseExact(startTimeString, "yyyyMMddHHmmss",
      CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal)
                           .ToUniversalTime();
    string endTimeString = match.Groups["stopDate"].Value + " " +
      match.Groups["stopTime"].Value;
    // Unlike the start, no AssumeLocal is given, so text without a zone is not shifted from local
    // time the way the start is.
    DateTime end = DateTime.ParseExact(endTimeString, "yyyy-MM-dd HH:mm:ss",
      CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
    string fileName = match.Groups["fileName"].Value;
    string downloadLink =
      "/cgi-bin/admin/storagemanagement.cgi?action=download&filename=" +
        fileName;

    // Parsing as long accepts sizes beyond the int range; anything above int.MaxValue is clamped
    // to it instead of overflowing.
    int size = (int)Math.Min(long.Parse(match.Groups["fileSize"].Value, CultureInfo.InvariantCulture), int.MaxValue);
    return new ArchiveEntry(start, end, downloadLink, size);
  }
}
