/*
 * Holds an immutable interval between two DateTime values and orders periods only by their length,
 * not by where they fall in time.
 */
using System;

public class TimePeriod : IComparable
{
	private readonly DateTime _start;
	private readonly DateTime _end;

	public TimePeriod(DateTime start, DateTime end)
	{
		// Equal start and end are accepted and give a zero Duration.
		if (start > end)
			throw new ArgumentException(string.Format("The start time {0} of the period can not be longer than the end time {1}", start, end));
		_start = start;
		_end = end;
	}

	public DateTime Start
	{
		get
		{
			return _start;
		}
	}

	public DateTime End
	{
		get
		{
			return _end;
		}
	}

	public TimeSpan Duration
	{
		get
		{
			return End - Start;
		}
	}

	#region IComparable Members

	public int CompareTo(object obj)
	{
		TimePeriod span = obj as TimePeriod;
		// A null argument compares as less than any period.
		if (obj == null)
			return 1;
		// Any non-null object that is not a TimePeriod throws rather than comparing.
		if (span == null)
			throw new InvalidCastException(obj.ToString());

		// Periods of equal length compare as 0 even when they start at different times, for
		// example 9:00 to 10:00 and 14:00 to 15:00.
		if (span.Duration == Duration)
			return 0;

		return Duration > span.Duration ? 1 : -1;
	}

	#endregion
}
