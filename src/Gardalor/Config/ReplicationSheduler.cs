using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A server's weekly replication schedule: either one start time and duration for every enabled day
	/// (StartTime, MaxDurationInHoursD), or one per day (StartTime1..7, MaxDurationInHoursD1..7, day 1 is Monday);
	/// and how far back (days) and how recently (hours) video may be copied.
	/// </summary>
	[Serializable]
	public class ReplicationSheduler
	{
		public bool IsActive { get; set; }
		public bool IsNotOneShedulerForAllDaysOfWeak { get; set; }

		public bool IsDay1 { get; set; }
		public bool IsDay2 { get; set; }
		public bool IsDay3 { get; set; }
		public bool IsDay4 { get; set; }
		public bool IsDay5 { get; set; }
		public bool IsDay6 { get; set; }
		public bool IsDay7 { get; set; }

		public DateTime StartTime { get; set; }
		public double MaxDurationInHoursD { get; set; }

		public DateTime StartTime1 { get; set; }
		public DateTime StartTime2 { get; set; }
		public DateTime StartTime3 { get; set; }
		public DateTime StartTime4 { get; set; }
		public DateTime StartTime5 { get; set; }
		public DateTime StartTime6 { get; set; }
		public DateTime StartTime7 { get; set; }

		public double MaxDurationInHoursD1 { get; set; }
		public double MaxDurationInHoursD2 { get; set; }
		public double MaxDurationInHoursD3 { get; set; }
		public double MaxDurationInHoursD4 { get; set; }
		public double MaxDurationInHoursD5 { get; set; }
		public double MaxDurationInHoursD6 { get; set; }
		public double MaxDurationInHoursD7 { get; set; }

		public double MaxDaysBeforeReplicationD { get; set; }
		public double MinHoursAfterReplicationD { get; set; }
	}
}
