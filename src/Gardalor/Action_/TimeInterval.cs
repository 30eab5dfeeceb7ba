using System;

namespace Gardalor.Action_
{
	/// <summary>
	/// Time-of-day interval of a report schedule; only the time part is meant (TimeFrom after
	/// TimeTo means the interval passes midnight).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class TimeInterval
	{
		public TimeInterval(DateTime timeFrom, DateTime timeTo)
		{
			TimeFrom = timeFrom;
			TimeTo = timeTo;
		}

		public DateTime TimeFrom { get; set; }

		public DateTime TimeTo { get; set; }

		/// <summary>
		/// True when the two intervals share at least one moment.
		/// </summary>
		public bool IsIntersected(TimeInterval other)
		{
			return TimeFrom <= other.TimeTo && other.TimeFrom <= TimeTo;
		}

		/// <summary>
		/// This interval (within one day) as times of day on the first day, as the normalized report intervals are
		/// (TimeIntervalNormalizer): a period ending at the next midnight ends at 24:00.
		/// </summary>
		public TimeInterval GetNormalizedInterval()
		{
			var day = TimeFrom.Date;
			return new TimeInterval(DateTime.MinValue.AddTicks((TimeFrom - day).Ticks), DateTime.MinValue.AddTicks((TimeTo - day).Ticks));
		}

		/// <summary>The part of this interval (within one day) that lies inside the given times of day.</summary>
		public TimeInterval GetIntersectedPeriod(TimeInterval timesOfDay)
		{
			var day = TimeFrom.Date;
			var from = day.AddTicks(timesOfDay.TimeFrom.Ticks);
			var to = day.AddTicks(timesOfDay.TimeTo.Ticks);
			return new TimeInterval(from > TimeFrom ? from : TimeFrom, to < TimeTo ? to : TimeTo);
		}
	}
}
