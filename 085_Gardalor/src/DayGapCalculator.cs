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
		double num = this._accumulatedDays;
		if (this._records.Count > 0)
		{
			num += DayGapCalculator.DurationDays((ArchiveFileInfo)ArchiveRecord.FromNative(Enumerable.Last<IntPtr>(this._records)));
		}
		return num;
	}

	public void AddItem(FileAccessEvent fileEvent)
	{
		if (this._records.Count > 0)
		{
			ArchiveRecord last = ArchiveRecord.FromNative(Enumerable.Last<IntPtr>(this._records));
			this._accumulatedDays += DayGapCalculator.DurationDays((ArchiveFileInfo)last);
			this._accumulatedDays += DayGapCalculator.ClippedSpanDays((ArchiveFileInfo)last, fileEvent.Record, this._allowedGapDays);
		}
	}

	public void RemoveItem(FileAccessEvent fileEvent)
	{
		ArchiveFileInfo removed = fileEvent.Record;
		int num = this._records.IndexOf(fileEvent.Handle);
		if (num == -1)
		{
			return;
		}
		if (this._records.Count == 1)
		{
			return;
		}
		if (num == 0)
		{
			this._accumulatedDays -= DayGapCalculator.DurationDays(removed);
			this._accumulatedDays -= DayGapCalculator.ClippedSpanDays(removed, (ArchiveFileInfo)ArchiveRecord.FromNative(this._records[num + 1]), this._allowedGapDays);
			return;
		}
		if (num != this._records.Count - 1)
		{
			ArchiveRecord previous = ArchiveRecord.FromNative(this._records[num - 1]);
			ArchiveRecord next = ArchiveRecord.FromNative(this._records[num + 1]);
			this._accumulatedDays -= DayGapCalculator.DurationDays(removed);
			this._accumulatedDays -= DayGapCalculator.ClippedSpanDays((ArchiveFileInfo)previous, removed, this._allowedGapDays);
			this._accumulatedDays -= DayGapCalculator.ClippedSpanDays(removed, (ArchiveFileInfo)next, this._allowedGapDays);
			this._accumulatedDays += DayGapCalculator.ClippedSpanDays((ArchiveFileInfo)previous, (ArchiveFileInfo)next, this._allowedGapDays);
			return;
		}
		ArchiveRecord beforeLast = ArchiveRecord.FromNative(this._records[num - 1]);
		this._accumulatedDays -= DayGapCalculator.DurationDays((ArchiveFileInfo)beforeLast);
		this._accumulatedDays -= DayGapCalculator.ClippedSpanDays((ArchiveFileInfo)beforeLast, removed, this._allowedGapDays);
	}

	private static double DurationDays(ArchiveFileInfo fileInfo)
	{
		double result;
		try
		{
			result = Math.Max(0.0, fileInfo.Period.End.Time.Subtract(fileInfo.Period.Start.Time).TotalDays);
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			result = 0.0;
		}
		return result;
	}

	public static double ClippedSpanDays(ArchiveFileInfo first, ArchiveFileInfo second, double allowedGaps)
	{
		double result;
		try
		{
			double num = second.Period.Start.Time.Subtract(first.Period.End.Time).TotalDays;
			num = Math.Max(0.0, num);
			if (num >= allowedGaps)
			{
				num = 0.0;
			}
			result = num;
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			result = 0.0;
		}
		return result;
	}

	public static double ClippedSpanToDate(ArchiveFileInfo fileInfo, DateTime nextEvent, double allowedGaps)
	{
		double result;
		try
		{
			double num = nextEvent.Subtract(fileInfo.Period.End.Time).TotalDays;
			num = Math.Max(0.0, num);
			if (num >= allowedGaps)
			{
				num = 0.0;
			}
			result = num;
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
