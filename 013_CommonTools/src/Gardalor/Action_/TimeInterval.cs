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

		public DateTime TimeFrom { get; }

		public DateTime TimeTo { get; }

		/// <summary>
		/// True when the two intervals share at least one moment.
		/// </summary>
		public bool IsIntersected(TimeInterval other)
		{
			return TimeFrom <= other.TimeTo && other.TimeFrom <= TimeTo;
		}
	}
}
