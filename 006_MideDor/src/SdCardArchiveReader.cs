/*
 * Lists video recordings on the device's SD card by walking date folders, then hour folders, then
 * files, through a paged CGI listing. Each file becomes an ArchiveRecord with UTC bounds and a
 * download query. The device time zone is read once, on first use, and shared with the range
 * checker. The descending flag changes both the time window and the order of results.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;

internal class SdCardArchiveReader {
	private readonly ConnectionParameters connectionParameters;
	private readonly Lazy<TimeZoneInfo> timeZone;
	private readonly TimeRangeChecker rangeChecker;
	private bool descending;

	public SdCardArchiveReader(ConnectionParameters connectionParameters) {
		this.connectionParameters = connectionParameters;
		var timeZoneReader = new DeviceTimeZoneReader(connectionParameters);
		timeZone = new Lazy<TimeZoneInfo>(timeZoneReader.ReadTimeZone);
		rangeChecker = new TimeRangeChecker(timeZone);
	}

	public List<ArchiveRecord> ListFragments(DateTime from, DateTime to, int maxCount = int.MaxValue) {
		var result = new List<ArchiveRecord>();
		bool backwardsOrder = descending;

		// In descending mode, the caller's from becomes the upper bound and the lower bound
		// becomes DateTime.MinValue. The window then covers everything up to from, and to is
		// ignored.
		if ( backwardsOrder ) {
			to = from;
			from = DateTime.MinValue;
		}

		IEnumerable<SdFolderInfo> dateFolders = EnumerateItems("/", SdCardItemType.DateFolder)
			.Where(folder => rangeChecker.OverlapsLocalDay(folder.Date, from, to));
		if ( backwardsOrder )
			dateFolders = dateFolders.Reverse();

		foreach ( SdFolderInfo dateFolder in dateFolders ) {
			IEnumerable<SdFolderInfo> hourFolders = EnumerateItems(dateFolder.FullPath, SdCardItemType.HourFolder);
			if ( backwardsOrder )
				hourFolders = hourFolders.Reverse();

			foreach ( SdFolderInfo hourFolder in hourFolders ) {
				// The list is materialized because EnumerateFragments indexes into it and reads
				// Count.
				List<SdFolderInfo> files = EnumerateItems(hourFolder.FullPath, SdCardItemType.File).ToList();
				if ( !files.Any() )
					continue;

				IEnumerable<ArchiveRecord> fragments = EnumerateFragments(files)
					.Where(fragment => TimeRangeChecker.Overlaps(fragment.GetStart(), fragment.GetEnd(), from, to));
				if ( backwardsOrder )
					fragments = fragments.Reverse();

				result.AddRange(fragments);
				// maxCount is checked only after a whole hour folder has been added, so the result
				// can run past maxCount by up to one folder's fragments.
				if ( result.Count >= maxCount )
					return result;
			}
		}
		return result;
	}

	public bool IsDescending() {
		return descending;
	}

	public void SetDescending(bool value) {
		descending = value;
	}

	/// <summary>
	/// The page count comes from the first response only. An empty response logs an error and ends
	/// the enumeration, keeping the items already yielded. Every enumeration sends the requests
	/// again.
	/// </summary>
	private IEnumerable<SdFolderInfo> EnumerateItems(string folder, SdCardItemType itemType) {
		bool firstPage = true;
		int page = 1;
		int pageCount = 1;
		do {
			string response = RequestFolderPage(folder, page);
			if ( string.IsNullOrEmpty(response) ) {
				ErrorLogger.LogError(string.Format("Error while receiving archive fragments. Empty response for folder {0}, page {1}", folder, page));
				yield break;
			}
			if ( firstPage ) {
				pageCount = SdCardListParser.GetPageCount(response);
				firstPage = false;
			}
			foreach ( SdFolderInfo item in SdCardListParser.ParseItems(response, itemType) )
				yield return item;
			page++;
		} while ( page <= pageCount );
	}

	private string RequestFolderPage(string folder, int page) {
		string query = string.Format("/config/sdcard_list.cgi?type=video&path={0}&page={1}&pagesize=100", folder, page);
		var executor = CgiCommandExecutorFactory.Create();
		string response = HttpRequestExecutor.ExecuteGetRequest(executor, connectionParameters, query);
		return response;
	}

	private IEnumerable<ArchiveRecord> EnumerateFragments(IList<SdFolderInfo> files) {
		// Each file starts at its own timestamp and ends where the next file starts. The last file
		// gets one second. For example, local files at 10:00:00 and 10:05:00 give [10:00:00,
		// 10:05:00) and [10:05:00, 10:05:01), converted to UTC. The list must be non-empty, which
		// the caller ensures.
		DateTime start = TimeZoneInfo.ConvertTimeToUtc(files[0].Date, timeZone.Value);
		for ( int i = 1; i < files.Count + 1; i++ ) {
			DateTime end;
			if ( i < files.Count )
				end = TimeZoneInfo.ConvertTimeToUtc(files[i].Date, timeZone.Value);
			else
				end = start.AddSeconds(1d);

			SdFolderInfo file = files[i - 1];
			// The query downloads file i-1, the file whose span was just computed.
			string query = string.Format("/config/sdcard_download.cgi?type=video&path={0}&file={1}", file.ParentPath, file.Name);
			yield return new ArchiveRecord(start, end, query, file.Level);
			start = end;
		}
	}
}
