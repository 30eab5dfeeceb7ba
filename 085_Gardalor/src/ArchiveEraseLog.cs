using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// Diagnostic log for archive erasing; every method returns at once when the debug flag is off.
/// </summary>
internal static class ArchiveEraseLog
{
	private const string LoggerName = "ArchiveErase";
	public static readonly Gardalor.IMcLogger Logger;
	private static readonly bool IsEnabled;

	/// <summary>
	/// The flag is read once in the static constructor, so changing it later has no effect until
	/// the process restarts.
	/// </summary>
	static ArchiveEraseLog()
	{
		Logger = LoggerFactory._YTi2o3obT7eW3bC1yuYFJMrGloc(LoggerName);
		IsEnabled = Gardalor.DebugParams.Instance.DebugLoggerParams.EnableLogArchiveDeletingFiles;
	}

	public static void LogFileStatus(FileAccessEvent file, string debugMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		string logMessage = string.Format("SrcId:{0:N}\t", file.Record._ixLlbK7FJU7TGgmo3YLHm6D6Dol.Description._iMJbKRydhURCs0T4nReM95XaVsb._Fas4sizEZV9ZRRm8XQ0lg1KC5Pe) +
			string.Format("N:({0})\t", file.Record._ixLlbK7FJU7TGgmo3YLHm6D6Dol.Description._jZogQUxd07AAn6I91OCvNW9nweq) +
			string.Format("FID {0:N}\t", file.Record._ixLlbK7FJU7TGgmo3YLHm6D6Dol._Pzfpe5DwTAVBWMSYbO7eAh1DEUO) +
			string.Format("FFS [{0:G}]\t", file.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._l3k9Mg6cuPNBkosfTEqz8Ladbh9A._4rnxCFYMYKoBKKkUhMzKGnwP8aW) +
			string.Format("FLS [{0:G}]\t", file.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._D4CqJchAbQbQ7P1agAh7RjGyPlg._4rnxCFYMYKoBKKkUhMzKGnwP8aW) +
			string.Format("[{0}]", debugMessage);

		Logger.LogInfo(logMessage);
	}

	public static void LogCacheDescription(IFileCatalog cache, string operationMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		var description = cache.Description;
		var storageId = description._iMJbKRydhURCs0T4nReM95XaVsb._Fas4sizEZV9ZRRm8XQ0lg1KC5Pe;
		var number = description._jZogQUxd07AAn6I91OCvNW9nweq;
		var groupDescription = (int)description._iMJbKRydhURCs0T4nReM95XaVsb._IL0aN5MxRglEEfCH5MbXLbvOhUiA;
		var mediumDescription = (int)description._iMJbKRydhURCs0T4nReM95XaVsb._Efj8GaAVMoBkGDCrY2O1GzeVkof;

		string message =
			string.Format("N: ({0}/{1}/{2}) ", number, groupDescription, mediumDescription) +
			string.Format("ID: ({0:N}) ", storageId) +
			string.Format("[{0}]", operationMessage);

		Logger.LogInfo(message);
	}

	public static void LogCacheEntries(List<IFileCatalog> caches, string operationMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		var message = new StringBuilder();
		message.AppendLine(operationMessage);

		// One timestamp per call, so every cache in the message is measured against the same
		// moment.
		var dt = DateTime.UtcNow;
		foreach (var cache in caches)
		{
			int cacheItemsCount = 0;
			Guid fileId = Guid.Empty;
			// MaxValue and zero remain in the output when a cache is empty or all of its files are
			// busy.
			DateTime fileStartTime = DateTime.MaxValue;
			DateTime fileEndTime = DateTime.MaxValue;
			double deepMinutes = 0;
			double deepMinArchiveMinutes = 0;
			double minDeep = 0;
			var description = cache.Description;

			var groupDescription = (int)description._iMJbKRydhURCs0T4nReM95XaVsb._IL0aN5MxRglEEfCH5MbXLbvOhUiA;
			var mediumDescription = (int)description._iMJbKRydhURCs0T4nReM95XaVsb._Efj8GaAVMoBkGDCrY2O1GzeVkof;

			lock (cache._SP73k0Y2C7zDYXeRuuIZ4ruXOin)
			{
				cacheItemsCount = cache.Count;
				if (cacheItemsCount != 0)
				{
					// Only the first non-busy file is reported for each cache; the loop stops at
					// the first match.
					foreach (var file in cache._Bg4QtsTtsyBJSUqQMw55KV81FBc)
					{
						if (ArchiveFileChecks.IsFileBusy(file))
						{
							continue;
						}

						fileStartTime = file.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._l3k9Mg6cuPNBkosfTEqz8Ladbh9A._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
						fileEndTime = file.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._D4CqJchAbQbQ7P1agAh7RjGyPlg._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
						fileId = file.Record._ixLlbK7FJU7TGgmo3YLHm6D6Dol._Pzfpe5DwTAVBWMSYbO7eAh1DEUO;

						// The result is in days despite the variable name. Example: an end time 36
						// hours before now gives 1.5.
						deepMinutes = (dt - fileEndTime).TotalDays;
						deepMinArchiveMinutes = cache._1xPTeuzDtxAAes3izIbUhBk2i8n._xczcXu4xTOWyGxIitB3t8nRPRDo;
						minDeep = cache._1xPTeuzDtxAAes3izIbUhBk2i8n._miPdoW7zvkvzMSjCYbW7de9muGF;
						break;
					}
				}
			}

			message.AppendLine(
				string.Format("N: ({0}/{1}/{2}/{3:D5}) ", description._jZogQUxd07AAn6I91OCvNW9nweq, groupDescription, mediumDescription, cacheItemsCount) +
						string.Format("MT({0:G}) ", fileEndTime) +
						string.Format("Deep: ({0:F4} {1:F4} {2:F4}) ", deepMinArchiveMinutes, deepMinutes, minDeep) +
						string.Format("ID: ({0:N}) ", cache.Description._iMJbKRydhURCs0T4nReM95XaVsb._Fas4sizEZV9ZRRm8XQ0lg1KC5Pe) +
						string.Format("FFT: ([{0:G} -- {1:G}]) ", fileStartTime, fileEndTime) +
						string.Format("FFID {0:N} ", fileId));
		}

		Logger.LogInfo(message.ToString());
	}

	public static void LogCacheEntriesWithDepth(List<_ZrCBAe2nVP0y7BF6nCASD24AFgZ> drives, bool minDeepnessExceed, List<IFileCatalog> processingCaches, string operationMessage)
	{
		if (!IsEnabled)
		{
			return;
		}

		var message = new StringBuilder();
		// The header line carries the exceeded flag for the whole batch, followed by one line per
		// cache.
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
			var description = cache.Description;

			var groupDescription = (int)description._iMJbKRydhURCs0T4nReM95XaVsb._IL0aN5MxRglEEfCH5MbXLbvOhUiA;
			var mediumDescription = (int)description._iMJbKRydhURCs0T4nReM95XaVsb._Efj8GaAVMoBkGDCrY2O1GzeVkof;

			lock (cache._SP73k0Y2C7zDYXeRuuIZ4ruXOin)
			{
				cacheItemsCount = cache.Count;
				if (cacheItemsCount != 0)
				{
					// Files that are busy or that lie on none of the given drives are skipped;
					// each skip is also logged per file.
					foreach (var file in cache._Bg4QtsTtsyBJSUqQMw55KV81FBc)
					{
						if (ArchiveFileChecks.IsFileBusy(file) || !ArchiveFileChecks.HasStorageDriveFor(file, drives))
						{
							continue;
						}

						fileStartTime = file.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._l3k9Mg6cuPNBkosfTEqz8Ladbh9A._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
						fileEndTime = file.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._D4CqJchAbQbQ7P1agAh7RjGyPlg._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
						fileId = file.Record._ixLlbK7FJU7TGgmo3YLHm6D6Dol._Pzfpe5DwTAVBWMSYbO7eAh1DEUO;

						deepMinutes = (dt - fileEndTime).TotalDays;
						deepMinArchiveMinutes = cache._1xPTeuzDtxAAes3izIbUhBk2i8n._xczcXu4xTOWyGxIitB3t8nRPRDo;
						minDeep = cache._1xPTeuzDtxAAes3izIbUhBk2i8n._miPdoW7zvkvzMSjCYbW7de9muGF;
						break;
					}
				}
			}

			// The fifth array element is not referenced by the format string and is not printed.
			message.AppendLine(
				string.Format("N: ({0}/{1}/{2}/{3:D5}) ", new object[] { description._jZogQUxd07AAn6I91OCvNW9nweq, groupDescription, mediumDescription, cacheItemsCount, fileEndTime }) +
						string.Format("MT({0:G}) ", fileEndTime) +
						string.Format("Deep: ({0:F4} {1:F4} {2:F4}) ", new object[] { deepMinArchiveMinutes, deepMinutes, minDeep }) +
						string.Format("CUR > MIN ({0}) ", deepMinutes > deepMinArchiveMinutes) +
						string.Format("ID: ({0:N}) ", cache.Description._iMJbKRydhURCs0T4nReM95XaVsb._Fas4sizEZV9ZRRm8XQ0lg1KC5Pe) +
						string.Format("FFT: ([{0:G} -- {1:G}]) ", fileStartTime, fileEndTime) +
						string.Format("FFID {0:N} ", fileId));
		}

		Logger.LogInfo(message.ToString());
	}
}
