/*
 * Turns remote file names holding two twelve-digit timestamps into archive records. Each record
 * gets a UTC start and stop, a URL made from the device address, the Archive_Contents port and the
 * file name, and a size from the archive client. Only files that stop after the given time become
 * records. The overrides also supply a page size of 40 and a reader built from a value taken from
 * each record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

class ArchiveRecordsProvider : ArchiveRecordsProviderBase
{
	readonly ArchiveClient _archiveClient;
	private const int DefaultPageSize = 40;
	readonly ConnectionParameters _connectionParameters;
	readonly Regex _fileNameRegex = new Regex(@"(?<startTime>\d{12})_(?<stopTime>\d{12})");

	public ArchiveRecordsProvider(ConnectionParameters conParams)
	{
		_connectionParameters = conParams;
		_archiveClient = new ArchiveClient(conParams);
	}

	protected override int GetDefaultPageSize()
	{
		return DefaultPageSize;
	}

	protected override ArchiveRecordReaderBase CreateReader(ArchiveRecord record)
	{
		return new ArchiveRecordReader(_connectionParameters, record._oxlukUq3dNsgWFr2GVX8bs0E0eG());
	}

	protected override List<ArchiveRecord> GetArchiveRecords(DateTime from)
	{
		var records = new List<ArchiveRecord>();
		List<string> fileNames = _archiveClient._SC9qu5Ca6z2GUxkjR67KFonqONA();

		foreach (string fileName in fileNames)
		{
			Match match = _fileNameRegex.Match(fileName);
			if (match.Success)
			{
				// ParseExact gives an Unspecified kind, so ToUniversalTime treats the parsed
				// digits as local time. The regex checks only for digits, so an impossible month
				// or day throws FormatException.
				DateTime start = DateTime.ParseExact(match.Groups["startTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture).ToUniversalTime();
				DateTime stop = DateTime.ParseExact(match.Groups["stopTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture).ToUniversalTime();

				// There is only a lower bound. A file stopping exactly at from is skipped, and
				// every later file is kept however far ahead it starts.
				if (stop <= from)
				{
					continue;
				}

				// The file name is appended after a slash to the address-and-port part, with no
				// escaping.
				string url = $"{NetworkHelper._HW4J9tqoRwl94ft3uCM01FCWhhD(_connectionParameters.Address, _connectionParameters.ExternalNetworkPortStorage[_m9vrV_ccoh0vODTw3G72E8EqnrG.Archive_Contents].PortValue)}/{fileName}";

				// The size is fetched once for each matching file, so one client request is made
				// per record.
				int size = _archiveClient._d35wZo6uQ9LK12QEbEdIbna2AiH(fileName);

				ArchiveRecord record = new ArchiveRecord(start, stop, url, size);
				records.Add(record);
			}
		}

		return records;
	}
}
