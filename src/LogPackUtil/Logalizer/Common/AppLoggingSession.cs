using System;
using System.Collections.Generic;
using System.Linq;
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

		/// <summary>
		/// Rebuilds the set from the records kept: records never compare equal, so a removal by
		/// item (as RemoveWhere does) cannot find them.
		/// </summary>
		public void RemoveByPredicate(Predicate<LogRecord> predicate)
		{
			var keptRecords = _records.Where(record => !predicate(record)).ToList();
			_records.Clear();
			_records.UnionWith(keptRecords);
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
