/*
 * Writes diagnostic lines about archive caches, and about files considered for erasing, to a
 * dedicated logger. Every method returns at once unless the debug switch read at type
 * initialization is on. The per-file method is also called from the file checks each time they
 * skip an entry, so the cache-listing methods can emit those lines while holding a cache lock. The
 * two listing methods read each cache under its sync root, take the first entry that is not
 * skipped, and format one line per cache after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

internal static class ArchiveEraseLog
{
	private const string LoggerName = "ArchiveErase";
	public static readonly Gardalor.IMcLogger Logger;
	/// <summary>
	/// Read once in the static constructor, so a later change to the debug parameter has no effect
	/// on this type.
	/// </summary>
	private static readonly bool IsEnabled;

	static ArchiveEraseLog()
	{
		Logger = LoggerFactory.GetLogger(LoggerName);
		IsEnabled = Gardalor.DebugParams.Instance.DebugLoggerParams.EnableLogArchiveDeletingFiles;
	}

	public static void LogFileStatus(FileAccessEvent file, string debugMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		// The fields are tab-separated: media key, index, file id, the creation time and volume
		// time of the record version, then the caller's message in brackets.
		string logMessage = string.Format("SrcId:{0:N}\t", file.Record.GetHeader().Description.ArchiveKey.UniqueMediaKey) +
			string.Format("N:({0})\t", file.Record.GetHeader().Description.Index) +
			string.Format("FID {0:N}\t", file.Record.GetHeader().FileId) +
			string.Format("FFS [{0:G}]\t", file.Record.GetVersion().Created.Time) +
			string.Format("FLS [{0:G}]\t", file.Record.GetVersion().Volume.Time) +
			string.Format("[{0}]", debugMessage);

		Logger.LogInfo(logMessage);
	}

	public static void LogCacheDescription(DescriptionFilesCache cache, string operationMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		var description = cache.GetMediaKey();
		var storageId = description.ArchiveKey.UniqueMediaKey;
		var number = description.Index;
		// Archive and media types are logged as their numeric enum values, giving the N:
		// (index/archive type/media type) triple.
		var groupDescription = (int)description.ArchiveKey.ArchiveType;
		var mediumDescription = (int)description.ArchiveKey.MediaType;

		string message =
			string.Format("N: ({0}/{1}/{2}) ", number, groupDescription, mediumDescription) +
			string.Format("ID: ({0:N}) ", storageId) +
			string.Format("[{0}]", operationMessage);

		Logger.LogInfo(message);
	}

	public static void LogCacheEntries(List<DescriptionFilesCache> caches, string operationMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		var message = new StringBuilder();
		message.AppendLine(operationMessage);

		// One timestamp serves the whole pass, so every cache's age is measured against the same
		// moment.
		var dt = DateTime.UtcNow;
		foreach (var cache in caches)
		{
			int cacheItemsCount = 0;
			Guid fileId = Guid.Empty;
			// These defaults are kept when the cache is empty or every entry is skipped; the line
			// then shows MaxValue times, an empty Guid and zero depths.
			DateTime fileStartTime = DateTime.MaxValue;
			DateTime fileEndTime = DateTime.MaxValue;
			double deepMinutes = 0;
			double deepMinArchiveMinutes = 0;
			double minDeep = 0;
			var description = cache.GetMediaKey();

			var groupDescription = (int)description.ArchiveKey.ArchiveType;
			var mediumDescription = (int)description.ArchiveKey.MediaType;

			// The count and the entries are read under the cache's sync root, and skipped entries
			// are logged from inside this lock through IsFileBusy.
			lock (cache.GetSyncRoot())
			{
				cacheItemsCount = cache.TotalCount;
				if (cacheItemsCount != 0)
				{
					foreach (var file in cache.AllEntries)
					{
						if (ArchiveFileChecks.IsFileBusy(file))
						{
							continue;
						}

						fileStartTime = file.Record.GetVersion().Created.Time;
						fileEndTime = file.Record.GetVersion().Volume.Time;
						fileId = file.Record.GetHeader().FileId;

						// Holds elapsed days (TotalDays) since the entry's volume time; for
						// example, a volume time 36 hours before dt gives 1.5.
						deepMinutes = (dt - fileEndTime).TotalDays;
						deepMinArchiveMinutes = cache.GetDescription().X;
						minDeep = cache.GetDescription().Y;
						// Only the first entry that passes the check is used.
						break;
					}
				}
			}

			// D5 pads the count to five digits, so 42 prints as 00042.
			message.AppendLine(
				string.Format("N: ({0}/{1}/{2}/{3:D5}) ", description.Index, groupDescription, mediumDescription, cacheItemsCount) +
						string.Format("MT({0:G}) ", fileEndTime) +
						string.Format("Deep: ({0:F4} {1:F4} {2:F4}) ", deepMinArchiveMinutes, deepMinutes, minDeep) +
						string.Format("ID: ({0:N}) ", cache.GetMediaKey().ArchiveKey.UniqueMediaKey) +
						string.Format("FFT: ([{0:G} -- {1:G}]) ", fileStartTime, fileEndTime) +
						string.Format("FFID {0:N} ", fileId));
		}

		Logger.LogInfo(message.ToString());
	}

	public static void LogCacheEntriesWithDepth(List<IArchiveStorage> drives, bool minDeepnessExceed, List<DescriptionFilesCache> processingCaches, string operationMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		var message = new StringBuilder();
		message.AppendLine(string.Format("{0}, ExceedMinArhciveDeepness:({1})", operationMessage, minDeepnessExceed));

		var dt = DateTime.UtcNow;
		foreach (var cache in processingCaches)
		{
			int cacheItemsCount = 0;
			Guid fileId = Guid.Empty;
			DateTime fileStartTime = DateTime.MaxValue;
			DateTime fileEndTime = DateTime.MaxValue;
			double deepMinutes = 0;
			double deepMinArchiveMinutes = 0;
			double minDeep = 0;
			var description = cache.GetMediaKey();

			var groupDescription = (int)description.ArchiveKey.ArchiveType;
			var mediumDescription = (int)description.ArchiveKey.MediaType;

			lock (cache.GetSyncRoot())
			{
				cacheItemsCount = cache.TotalCount;
				if (cacheItemsCount != 0)
				{
					foreach (var file in cache.AllEntries)
					{
						// Unlike LogCacheEntries, this also skips entries whose drive is absent
						// from drives, so the chosen entry may lie further down the cache.
						if (ArchiveFileChecks.IsFileBusy(file) || !ArchiveFileChecks.HasStorageDriveFor(file, drives))
						{
							continue;
						}

						fileStartTime = file.Record.GetVersion().Created.Time;
						fileEndTime = file.Record.GetVersion().Volume.Time;
						fileId = file.Record.GetHeader().FileId;

						deepMinutes = (dt - fileEndTime).TotalDays;
						deepMinArchiveMinutes = cache.GetDescription().X;
						minDeep = cache.GetDescription().Y;
						break;
					}
				}
			}

			message.AppendLine(
				string.Format("N: ({0}/{1}/{2}/{3:D5}) ", new object[] { description.Index, groupDescription, mediumDescription, cacheItemsCount, fileEndTime }) +
						string.Format("MT({0:G}) ", fileEndTime) +
						string.Format("Deep: ({0:F4} {1:F4} {2:F4}) ", new object[] { deepMinArchiveMinutes, deepMinutes, minDeep }) +
						string.Format("CUR > MIN ({0}) ", deepMinutes > deepMinArchiveMinutes) +
						string.Format("ID: ({0:N}) ", cache.GetMediaKey().ArchiveKey.UniqueMediaKey) +
						string.Format("FFT: ([{0:G} -- {1:G}]) ", fileStartTime, fileEndTime) +
						string.Format("FFID {0:N} ", fileId));
		}

		Logger.LogInfo(message.ToString());
	}
}
