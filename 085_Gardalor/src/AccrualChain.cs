/*
 * Tracks the total days covered by a chain of disks, counting each disk's duration plus only the
 * short gaps between neighbours. The running sum holds every disk's duration except the last, plus
 * the gaps between consecutive disks. ComputeTotal adds the last disk's duration on demand.
 * AddLast and RemoveItem adjust the sum as neighbours change, which is why both read neighbours
 * from the shared handle list.
 */
using System;
using System.Collections.ObjectModel;


internal class AccrualChain
{
	private const double MaxGapDays = 1.0;

	private readonly ReadOnlyCollection<IntPtr> _handles;

	private double _accumulatedDays;

	public AccrualChain(ReadOnlyCollection<IntPtr> handles)
	{
		_handles = handles;
		_accumulatedDays = 0.0;
	}

	public double ComputeTotal()
	{
		double result = _accumulatedDays;
		if (_handles.Count > 0)
		{
			// The last disk is kept out of the running sum, so its duration is added here.
			result += DurationDays((DiskDescriptor)FileHandleInfo.FromHandle(System.Linq.Enumerable.Last(_handles)));
		}
		return result;
	}

	/// <summary>
	/// Treats the current last handle as the predecessor of item, so item must not yet be in the
	/// list; with an empty list nothing is added.
	/// </summary>
	public void AddLast(FileHandleRecord item)
	{
		if (_handles.Count > 0)
		{
			DiskDescriptor argument = (DiskDescriptor)FileHandleInfo.FromHandle(System.Linq.Enumerable.Last(_handles));
			_accumulatedDays += DurationDays(argument);
			_accumulatedDays += GapDays(argument, item.Disk);
		}
	}

	public void RemoveItem(FileHandleRecord item)
	{
		DiskDescriptor mEntry = item.Disk;
		int num = _handles.IndexOf(item.Handle);
		if (num == -1)
		{
			return;
		}
		// A lone item is the last one, so its duration was never in the sum.
		if (_handles.Count == 1)
		{
			return;
		}
		if (num == 0)
		{
			_accumulatedDays -= DurationDays(mEntry);
			_accumulatedDays -= GapDays(mEntry, (DiskDescriptor)FileHandleInfo.FromHandle(_handles[num + 1]));
			return;
		}
		// The predecessor becomes the new last, so its duration leaves the running sum.
		if (num == _handles.Count - 1)
		{
			DiskDescriptor argument = (DiskDescriptor)FileHandleInfo.FromHandle(_handles[num - 1]);
			_accumulatedDays -= DurationDays(argument);
			_accumulatedDays -= GapDays(argument, mEntry);
			return;
		}
		DiskDescriptor mEntry2 = (DiskDescriptor)FileHandleInfo.FromHandle(_handles[num - 1]);
		DiskDescriptor mEntry3 = (DiskDescriptor)FileHandleInfo.FromHandle(_handles[num + 1]);
		_accumulatedDays -= DurationDays(mEntry);
		_accumulatedDays -= GapDays(mEntry2, mEntry);
		_accumulatedDays -= GapDays(mEntry, mEntry3);
		// Bridging the neighbours directly adds back the gap between them.
		_accumulatedDays += GapDays(mEntry2, mEntry3);
	}

	private static double DurationDays(DiskDescriptor disk)
	{
		try
		{
			return Math.Max(0.0, (disk.Range.End.Time - disk.Range.Start.Time).TotalDays);
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLoggers.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			return 0.0;
		}
	}

	public static double GapDays(DiskDescriptor first, DiskDescriptor second)
	{
		try
		{
			// Negative gaps clamp to zero, and a gap of a full day or more counts as zero: 6 hours
			// gives 0.25, while 2 days gives 0.
			double num = Math.Max(0.0, (second.Range.Start.Time - first.Range.End.Time).TotalDays);
			if (num >= 1.0)
			{
				num = 0.0;
			}
			return num;
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLoggers.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			return 0.0;
		}
	}

	public static double ElapsedDaysAt(DiskDescriptor disk, DateTime time)
	{
		try
		{
			// Uses the same rule as GapDays, measured from the disk's end to the given time.
			double num = Math.Max(0.0, (time - disk.Range.End.Time).TotalDays);
			if (num >= 1.0)
			{
				num = 0.0;
			}
			return num;
		}
		catch (ArgumentOutOfRangeException ex)
		{
			ArchiveLoggers.ErrorLogger.LogInfoException(ex, "Ошибка в DateTime.Subtract()");
			return 0.0;
		}
	}
}
