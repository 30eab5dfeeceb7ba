using System;
using System.Collections.Generic;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Common
{
	/// <summary>
	/// Ordered by session number only; record contents take no part in comparison.
	/// </summary>
	public class AppLoggingSession : IComparable<AppLoggingSession>
	{
		private readonly SortedSet<LogRecord> _records;
		public int SessionNumber { get; }
		public IReadOnlyCollection<LogRecord> Records => _records;

		public AppLoggingSession(SortedSet<LogRecord> records, int sessionNumber)
		{
			_records = records;
			SessionNumber = sessionNumber;
		}

		public void RemoveByPredicate(Predicate<LogRecord> predicate)
		{
			_records.RemoveWhere(predicate);
		}

		public int CompareTo(AppLoggingSession comparedSession)
		{
			if (comparedSession == null)
				return 1;

			// Never returns 0, so sessions with equal numbers are both kept in a SortedSet.
			return SessionNumber < comparedSession.SessionNumber
				? -1
				: 1;
		}
	}
}
