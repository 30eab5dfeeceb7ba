/*
 * Holds a start and end pair that serves both as a sync interval and, through explicit interface
 * members, as an archive time range; Set accepts the two values in any order.
 */
using System;

namespace Gardalor.Archiving.ExternalSync
{
	[Serializable]
	[GardalorSerializable]
	public class SyncInterval : ISyncInterval, IArchiveTimeRange
	{
		#region public
		public DateTime Start { get; set; }
		
		public DateTime End { get; set; }

		public SyncInterval()
		{
		}

		public void Set(DateTime start, DateTime end)
		{
			Start = start;
			End = end;
		}

		public SyncInterval(DateTime start, DateTime end)
		{
			Set(start, end);
		}

		DateTime IArchiveTimeRange.StartTime => Start;

		DateTime IArchiveTimeRange.EndTime => End;
		#endregion
	}
}
