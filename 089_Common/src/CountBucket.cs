/*
 * Holds one chart interval's start and end times, its in and out counts and an occupancy value.
 * ToCountRecord turns a bucket into a usage record that keeps the times and both counts but drops
 * occupancy.
 */
using System;

sealed class CountBucket
{
	public CountBucket()
	{
	}

	public CountBucket(DateTime from, DateTime to, long inCount, long outCount, long towardsZeroCount)
	{
		StartTime = from;
		EndTime = to;
		InCount = inCount;
		OutCount = outCount;
		Occupancy = towardsZeroCount;
	}

	public DateTime StartTime { get; set; }

	public DateTime EndTime { get; set; }

	public long InCount { get; set; }

	public long OutCount { get; set; }

	public long Occupancy { get; set; }

	public static PeopleCountingUsageData ToCountRecord(CountBucket bucket)
	{
		return new PeopleCountingUsageData(bucket.StartTime, bucket.EndTime, bucket.InCount, bucket.OutCount);
	}
}
