/*
 * Builds the list of recorded files available for playback. Each listed file whose name holds
 * start and stop stamps and that stops after the cutoff becomes an ArchiveRecord. The record
 * carries its UTC times, an HTTP URL on the archive port and the length reported by the lister.
 * CreateStreamSource opens a record through ArchiveStreamSource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveRecordProvider : ArchiveRecordProviderBase
{
    /// <summary>
    /// Used only as the value GetPageSize returns.
    /// </summary>
    private const int BufferQuestionDelay = 40;
    
    private readonly ArchiveFileLister _fileLister;
    private readonly ConnectionParameters _connectionParameters;
    
    private readonly Regex _fileNameRegex = new Regex(@"(?<startTime>\d{12})_(?<stopTime>\d{12})");
    
	public ArchiveRecordProvider(ConnectionParameters conParams)
    {
        _connectionParameters = conParams;
		_fileLister = new ArchiveFileLister(conParams);
    }

    protected override int GetPageSize()
    {
        return BufferQuestionDelay;
    }

    protected override RecordedStreamSource CreateStreamSource(ArchiveRecord recordInfo)
    {
        return new ArchiveStreamSource(_connectionParameters, recordInfo.GetRecordUrl());
    }

    protected override List<ArchiveRecord> GetRecords(DateTime before)
    {
        List<ArchiveRecord> result = new List<ArchiveRecord>();

		var aviFiles = _fileLister.GetFileNames();

        foreach (var curFile in aviFiles)
        {
            var match = _fileNameRegex.Match(curFile);

            if (!match.Success)
            {
                continue;
            }

            // The stamps carry no zone, so ToUniversalTime treats them as local machine time.
            DateTime startTime = DateTime.ParseExact(match.Groups["startTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture).ToUniversalTime();
            DateTime stopTime = DateTime.ParseExact(match.Groups["stopTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture).ToUniversalTime();

            // Only files stopping strictly after the cutoff remain; a file stopping exactly at
            // before is skipped.
            if (stopTime <= before)
            {
                continue;
            }

            // The device address and archive HTTP port are followed by the file name exactly as
            // listed.
            string recordQuestion = UrlBuilder.MakeString(_connectionParameters.Address, _connectionParameters.ExternalNetworkPortStorage[HttpPortType.Archive].PortValue) + "/" + curFile;

            int length = _fileLister.ExtractFileLength(curFile);

            result.Add(new ArchiveRecord(startTime, stopTime, recordQuestion, length));
        }

        return result;
    }
}
