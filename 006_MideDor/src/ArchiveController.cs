/*
 * Builds the list of archive fragments that overlap a requested time window. It lists recording
 * file names, takes two 12-digit timestamps from each name, and parses them as local times. It
 * then converts them to UTC and keeps each recording whose span overlaps the window.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;
using System.Globalization;

internal class ArchiveController : ArchiveFragmentProvider

{
  #region ================================================ Private fields
  private readonly ArchiveFileLister _fileLister;

  /// <summary>
  /// The pattern is unanchored, so it takes the first pair of 12-digit runs joined by an underscore
  /// anywhere in the name. Names without such a pair are skipped.
  /// </summary>
  private readonly Regex _fileNameRegex = new Regex(@"(?<startTime>\d{12})_(?<endTime>\d{12})");

  #endregion

  #region ================================================================================================

  public ArchiveController(ConnectionParameters conParams)
    : base(conParams)
  {
    _fileLister = new ArchiveFileLister(conParams);

  }
  public override List<ArchiveFragment> GetArchiveFragments(DateTime beginTime, DateTime endTime)
  {
    List<ArchiveFragment> archiveFragmentList = new List<ArchiveFragment>();

    List<string> recordingsList = _fileLister.GetFileNames();

    foreach(var recording in recordingsList)
    {
      var match = _fileNameRegex.Match(recording);

      if(match.Success)
      {
        // The digits read as month, day, two-digit year, hour, minute, second. A value such as
        // month 13 makes ParseExact throw, which aborts the whole call.
        DateTime rStartTime = DateTime.ParseExact(match.Groups["startTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture);
        DateTime rEndTime = DateTime.ParseExact(match.Groups["endTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture);

        //--- выполняем сравнение с интересующими датами
        DateTime rFinalStartTime = rStartTime.ToUniversalTime();
        DateTime rFinalEndTime = rEndTime.ToUniversalTime();

        // The overlap test is strict, so a recording that ends exactly at beginTime is left out.
        if(beginTime < rFinalEndTime && rFinalStartTime < endTime)
          archiveFragmentList.Add(new ArchiveFragment(rFinalStartTime, rFinalEndTime));
      }
    }

    return archiveFragmentList;
  }
  #endregion
}
