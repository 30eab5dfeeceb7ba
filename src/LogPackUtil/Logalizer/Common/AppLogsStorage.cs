/*
 * Keeps one app's logging sessions in a set ordered by session number and answers queries over all
 * their records: whether any exist, which binary channel IDs occur and which plot types have
 * values. RemoveTextLogRecords keeps only binary and performance records and then drops sessions
 * left empty.
 */
using System.Collections.Generic;
using System.Linq;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Common
{
	public class AppLogsStorage
	{
		private readonly SortedSet<AppLoggingSession> _appLoggingSessions;

		public AppLogsStorage(string appName)
		{
			AppName = appName;
			_appLoggingSessions = new SortedSet<AppLoggingSession>();
		}

		public string AppName { get; }
		public IReadOnlyCollection<AppLoggingSession> LoggingSessions => _appLoggingSessions;

		public void AddLoggingSession(SortedSet<LogRecord> records)
		{
			// The number is the current count, so sessions get 0, 1, 2 in order of adding. After
			// sessions are dropped the count shrinks and a new number may equal an existing one,
			// which the set still keeps because CompareTo never returns 0.
			var loggingSession = new AppLoggingSession(records, _appLoggingSessions.Count);
			_appLoggingSessions.Add(loggingSession);
		}

		public bool IsLogsExists()
		{
			return LoggingSessions.Any(session => session.Records.Any());
		}

		public void RemoveTextLogRecords()
		{
			foreach (var loggingSession in LoggingSessions)
			{
				loggingSession.RemoveByPredicate(IsNotBinaryOrPerformanceType);
			}

			// The set is rebuilt rather than filtered in place, because sessions never compare
			// equal and removal by item cannot find them.
			var nonEmptySessions = _appLoggingSessions.Where(session => session.Records.Any()).ToList();
			_appLoggingSessions.Clear();
			_appLoggingSessions.UnionWith(nonEmptySessions);
		}

		public IEnumerable<string> GetGuidsFromBinaryLogs()
		{
			// The query runs lazily on each enumeration. The cast expects every BinaryChannelInfo
			// record to be a BinaryChannelInfoLogRecord, otherwise it throws InvalidCastException.
			return LoggingSessions.SelectMany(session => session.Records)
				.Where(record => record.LogType == LogType.BinaryChannelInfo)
				.Select(record => ((BinaryChannelInfoLogRecord)record).ChannelId)
				.Distinct();
		}

		public List<PlotType> GetPlotTypes()
		{
			// Enum.GetValues returns members in ascending order of value, so the result keeps that
			// order.
			return ((PlotType[])PlotType.GetValues(typeof(PlotType)))
				.Where(IsExistsRecordsWithPlotType).ToList();
		}

		private bool IsNotBinaryOrPerformanceType(LogRecord record)
		{
			return record.LogType != LogType.BinaryChannelInfo &&
				   record.LogType != LogType.BinaryArchCounters &&
				   record.LogType != LogType.Performance;
		}

		private bool IsExistsRecordsWithPlotType(PlotType plotType)
		{
			double tempValue;

			// Stops at the first record that yields a value for the type.
			return LoggingSessions.SelectMany(session => session.Records)
				.Any(record => record.TryGetValue(plotType, out tempValue));
		}
	}
}
