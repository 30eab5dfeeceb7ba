/*
 * Keeps a running total of days covered by a sequence of native records. Each record adds its own
 * duration, plus the gap to the following record when that gap is shorter than the allowed limit.
 * The accumulated field holds every record's contribution except the last record's duration, which
 * ComputeTotal adds live. AddItem and RemoveItem update that field incrementally rather than
 * rescanning the collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

internal class DayGapCalculator
{
	public DayGapCalculator(ReadOnlyCollection<IntPtr> records, double allowedGapDays)
	{
		this._records = records;
		this._accumulatedDays = 0.0;
		this._allowedGapDays = allowedGapDays;
	}

	public double ComputeTotal()
	{
		// The last record's duration is never stored in the accumulator, so adding it here
		// completes the sum.
		double total = this._accumulatedDays;
		if (this._records.Count > 0)
		{
			total += DayGapCalculator.DurationDays(ArchiveRecord.FromNative(Enumerable.Last<IntPtr>(this._records)));
		}
		return total;
	}

	/// <summary>
	/// The current last record is treated as the one before the new event, so this must run before
	/// the event's pointer is appended; with an empty collection nothing is added.
	/// </summary>
	public void AddItem(FileAccessEvent fileEvent)
	{
		if (this._records.Count > 0)
		{
			ArchiveRecord last = ArchiveRecord.FromNative(Enumerable.Last<IntPtr>(this._records));
			this._accumulatedDays += DayGapCalculator.DurationDays(last);
			this._accumulatedDays += DayGapCalculator.ClippedSpanDays(last, fileEvent.Record, this._allowedGapDays);
		}
	}

	public void RemoveItem(FileAccessEvent fileEvent)
	{
		ArchiveRecord removed = fileEvent.Record;
		int index = this._records.IndexOf(fileEvent.Pointer);
		if (index == -1)
		{
			return;
		}
		if (this._records.Count == 1)
		{
			return;
		}
		// The first record has no predecessor, so only its duration and its gap to the next record
		// leave the sum.
		if (index == 0)
		{
			this._accumulatedDays -= DayGapCalculator.DurationDays(removed);
			this._accumulatedDays -= DayGapCalculator.ClippedSpanDays(removed, ArchiveRecord.FromNative(this._records[index + 1]), this._allowedGapDays);
			return;
		}
		if (index != this._records.Count - 1)
		{
			ArchiveRecord previous = ArchiveRecord.FromNative(this._records[index - 1]);
			ArchiveRecord next = ArchiveRecord.FromNative(this._records[index + 1]);
			this._accumulatedDays -= DayGapCalculator.DurationDays(removed);
			this._accumulatedDays -= DayGapCalculator.ClippedSpanDays(previous, removed, this._allowedGapDays);
			this._accumulatedDays -= DayGapCalculator.ClippedSpanDays(removed, next, this._allowedGapDays);
			// Bridging: for a 3-day limit, gaps of 1 and 1.5 days are removed and the direct
			// 2.5-day gap is added back. A 3.5-day bridge would add 0 instead.
			this._accumulatedDays += DayGapCalculator.ClippedSpanDays(previous, next, this._allowedGapDays);
			return;
		}
		// The record before the removed last one becomes the new last. Its duration is then
		// supplied by ComputeTotal, so it is taken out of the accumulator.
		ArchiveRecord beforeLast = ArchiveRecord.FromNative(this._records[index - 1]);
		this._accumulatedDays -= DayGapCalculator.DurationDays(beforeLast);
		this._accumulatedDays -= DayGapCalculator.ClippedSpanDays(beforeLast, removed, this._allowedGapDays);
	}

	private static double DurationDays(ArchiveRecord fileInfo)
	{
		double result;
		try
		{
			// Negative spans are clamped to 0. A failed subtraction is logged and counts as 0.
			result = Math.Max(0.0, fileInfo.GetVersion().Volume.Time.Subtract(fileInfo.GetVersion().Created.Time).TotalDays);
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			result = 0.0;
		}
		return result;
	}

	public static double ClippedSpanDays(ArchiveRecord first, ArchiveRecord second, double allowedGaps)
	{
		double result;
		try
		{
			double gapDays = second.GetVersion().Created.Time.Subtract(first.GetVersion().Volume.Time).TotalDays;
			gapDays = Math.Max(0.0, gapDays);
			// A gap at or above the limit is dropped entirely, not capped. With a 3-day limit, 2.5
			// stays 2.5 and 4 becomes 0.
			if (gapDays >= allowedGaps)
			{
				gapDays = 0.0;
			}
			result = gapDays;
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			result = 0.0;
		}
		return result;
	}

	public static double ClippedSpanToDate(ArchiveRecord fileInfo, DateTime nextEvent, double allowedGaps)
	{
		double result;
		try
		{
			// Same rule as ClippedSpanDays, but the end is a given date rather than another
			// record's creation time.
			double gapDays = nextEvent.Subtract(fileInfo.GetVersion().Volume.Time).TotalDays;
			gapDays = Math.Max(0.0, gapDays);
			if (gapDays >= allowedGaps)
			{
				gapDays = 0.0;
			}
			result = gapDays;
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			result = 0.0;
		}
		return result;
	}

	private readonly double _allowedGapDays;

	private readonly ReadOnlyCollection<IntPtr> _records;

	private double _accumulatedDays;
}
