/*
 * Turns the archive's file list into playable time fragments. Each file name carrying two
 * twelve-digit stamps is parsed into a start and an end, converted to UTC, and kept only when it
 * overlaps the requested window. Names without the pattern are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFragmentReader : ArchiveFragmentProviderBase
{
    private readonly ArchiveFileLister _fileLister;
    /// <summary>
    /// Unanchored, so the first underscore-joined pair of twelve-digit runs anywhere in the name is
    /// used.
    /// </summary>
    private readonly Regex _fileNameRegex = new Regex("(?<startTime>\\d{12})_(?<endTime>\\d{12})");

    public ArchiveFragmentReader(ConnectionParameters conParams)
        : base(conParams)
    {
        _fileLister = new ArchiveFileLister(conParams);
    }
    
    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        List<ArchiveFragment> result = new List<ArchiveFragment>();
        var aviFiles = _fileLister.GetFileNames();

        foreach (var curFile in aviFiles)
        {
            var match = _fileNameRegex.Match(curFile);

            if (!match.Success)
            {
                continue;
            }

            DateTime startTime = DateTime.ParseExact(match.Groups["startTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture);
            DateTime endTime = DateTime.ParseExact(match.Groups["endTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture);

            // The parsed stamps carry no zone (Unspecified kind), so ToUniversalTime treats them
            // as the local machine time.
            DateTime startTimeInUtc = startTime.ToUniversalTime();
            DateTime endTimeInUtc = endTime.ToUniversalTime();

            // Half-open overlap: with from at 10:40, a 10:30–10:45 file is kept, but a file ending
            // exactly at 10:40 is dropped.
            if (from >= endTimeInUtc || startTimeInUtc >= to)
            {
                continue;
            }
			
            result.Add(new ArchiveFragment(startTimeInUtc, endTimeInUtc));
        }

        return result;
    }
}
