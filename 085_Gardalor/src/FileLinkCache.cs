/*
 * Holds four types used around archive files. FileLinkCache stores a folder snapshot for each file
 * pointer, split into timestamp and date-range arrays kept in binary form, all under one lock.
 * FileAccessEvent pairs a record with its pointer. BinaryDateRange converts date ranges to and
 * from DateTime binary longs. DriveLoadReporter accumulates per-drive statistics that are logged
 * and cleared on a ten-second interval.
 */
using System;
using System.Collections.Generic;
using Gardalor.Util;

/// <summary>
/// Хранит информацию о файлах и фрагментах по указателю на файл.
/// </summary>
internal class FileLinkCache : ILinkTable
{
	/// <summary>
	/// Both maps share the same pointer keys, and a snapshot is readable only while both hold an
	/// entry.
	/// </summary>
	private readonly UnmanagedArrayDictionary<IntPtr, BinaryTimeStamp> _fileToFileLinks = new UnmanagedArrayDictionary<IntPtr, BinaryTimeStamp>();
	private readonly UnmanagedArrayDictionary<IntPtr, BinaryDateRange> _fileToFragments = new UnmanagedArrayDictionary<IntPtr, BinaryDateRange>();
	private readonly object _syncRoot = new object();
	#region Implementation of ILinkTable
	/// <summary>
	/// Сохраняет указатель на файл и информацию о нём.
	/// </summary>
	/// <param name="p">Указатель на файл.</param>
	/// <param name="fi"> Информация о файле и фрагментах. </param>
	public void SetLinks(IntPtr p, FolderSnapshot fi)
	{
		lock (_syncRoot)
		{
			// Both writes happen under the lock, so readers never see one map updated without the
			// other.
			_fileToFileLinks[p] = BinaryTimeStamp.Convert(fi.Files);
			_fileToFragments[p] = BinaryDateRange.FromDateRanges(fi.Folders);
		}
	}

	/// <summary>
	/// Возвращает информацию о файле и фрагментах.
	/// </summary>
	/// <param name="p"> Указатель на файл. </param>
	/// <returns>Информация о файле и фрагментах.</returns>
	public FolderSnapshot GetLinks(IntPtr p)
	{
		lock (_syncRoot)
		{
			BinaryTimeStamp[] fileLink;

			if (!_fileToFileLinks.TryGetValue(p, out fileLink))
			{
				return null;
			}

			BinaryDateRange[] fragments;

			// A pointer present in one map but not the other also yields null.
			if (!_fileToFragments.TryGetValue(p, out fragments))
			{
				return null;
			}

			// Fragments are rebuilt into a new DateRange array on every call.
			return new FolderSnapshot(
				BinaryTimeStamp.Convert(fileLink),
				BinaryDateRange.ToDateRanges(fragments));
		}
	}

	/// <summary>
	/// Удаляет информацию с переданным указателем.
	/// </summary>
	/// <param name="p"> Указатель на файл. </param>
	public void RemoveLinks(IntPtr p)
	{
		lock (_syncRoot)
		{
			_fileToFileLinks.Remove(p);
			_fileToFragments.Remove(p);
		}
	}

	#endregion
}

/// <summary>
/// Pointer is what ArchiveTracker stores, while Record supplies the drive id that
/// ArchiveTrackerRegistry routes by.
/// </summary>
internal class FileAccessEvent
{
	public readonly ArchiveRecord Record;
	public readonly IntPtr Pointer;

	public FileAccessEvent(ArchiveRecord a, IntPtr b)
	{
		Record = a;
		Pointer = b;
	}
}

/// <summary>
/// ToBinary and FromBinary keep the DateTime Kind along with the ticks, so a UTC range round-trips
/// as UTC.
/// </summary>
struct BinaryDateRange
{
	public long StartBinary;

	public long EndBinary;

	/// <param name="a">Время начала фрагмента в формате UTC.</param>
	/// <param name="b">Время конца фрагмента в формате UTC.</param>
	public BinaryDateRange(long a, long b)
	{
		StartBinary = a;
		EndBinary = b;
	}


	public static DateRange ToDateRange(BinaryDateRange a)
	{
		return new DateRange(
			DateTime.FromBinary(a.StartBinary),
			DateTime.FromBinary(a.EndBinary));
	}

	public static BinaryDateRange FromDateRange(DateRange a)
	{
		return new BinaryDateRange(a.Start.ToBinary(), a.End.ToBinary());
	}

	public static DateRange[] ToDateRanges(BinaryDateRange[] a)
	{
		// A null array throws NullReferenceException at Length, and an empty one gives an empty
		// result.
		DateRange[] other = new DateRange[a.Length];
		for (int i = 0; i < a.Length; i++)
		{
			other[i] = ToDateRange(a[i]);
		}
		return other;
	}

	public static BinaryDateRange[] FromDateRanges(DateRange[] a)
	{
		BinaryDateRange[] other = new BinaryDateRange[a.Length];
		for (int i = 0; i < a.Length; i++)
		{
			other[i] = FromDateRange(a[i]);
		}
		return other;
	}
}

/// <summary>
/// Statistics are accumulated per drive between reports, and SortedDictionary makes each report
/// list drives in Guid order.
/// </summary>
internal class DriveLoadReporter : IChannelStateListener
{
	private const int LogIntervalMs = 10000;
	private readonly SortedDictionary<Guid, int> _lowPriorityCounts = new SortedDictionary<Guid, int>();
	private readonly SortedDictionary<Guid, double> _writtenGigabytes = new SortedDictionary<Guid, double>();
	private readonly SortedDictionary<Guid, DateTime> _minArchiveTimes = new SortedDictionary<Guid, DateTime>();
	private readonly object _syncRoot = new object();
	private int _lastLogTick = Environment.TickCount;
	#region Implementation of IChannelStateListener

	/// <summary>
	/// Регестрирует драйв в режиме пониженного приоритета.
	/// </summary>
	public void OnChannelRemoved(Guid id)
	{
		lock (_syncRoot)
		{
			// Only this callback and OnChannelCountChanged trigger reporting; OnChannelTimeUpdated
			// never does.
			LogStatisticsIfDue();

			int timeInLowPriority;

			if (!_lowPriorityCounts.TryGetValue(id, out timeInLowPriority))
			{
				timeInLowPriority = 0;
			}

			_lowPriorityCounts[id] = timeInLowPriority + 1;
		}
	}

	/// <summary>
	/// Регестрирует записанный драйвом размер.
	/// </summary>
	public void OnChannelCountChanged(Guid id, long size)
	{
		lock (_syncRoot)
		{
			LogStatisticsIfDue();

			double gbWrited;

			if (!_writtenGigabytes.TryGetValue(id, out gbWrited))
			{
				gbWrited = 0;
			}

			// Bytes are converted to gigabytes by dividing by 1024 three times: 536,870,912 bytes
			// adds 0.5.
			_writtenGigabytes[id] = gbWrited + (size / 1024.0 / 1024 / 1024);
		}
	}

	/// <summary>
	/// Регестрирует минимальное UTC время фрагментов.
	/// </summary>
	public void OnChannelTimeUpdated(Guid id, DateTime minArchiveTime)
	{
		lock (_syncRoot)
		{
			// Overwrites rather than keeping the smallest value, so the latest time reported
			// before a log wins.
			_minArchiveTimes[id] = minArchiveTime;
		}
	}

	#endregion

	private void LogStatisticsIfDue()
	{
		if (TimeoutChecks.RestartIfElapsed(ref _lastLogTick, LogIntervalMs))
		{
			// Taking the lock that the callers already hold is allowed because a C# lock is
			// reentrant for the same thread.
			lock (_syncRoot)
			{
				#region timeInLowPriority

				string report = "drive Id - Times In Low Priority:" + Environment.NewLine;

				foreach (var pair in _lowPriorityCounts)
				{
					report += string.Format("{0} - {1}", pair.Key, pair.Value) + Environment.NewLine;
				}

				report += Environment.NewLine;

				#endregion

				#region gbWrited

				report += "drive Id - writed GB" + Environment.NewLine;

				foreach (var pair in _writtenGigabytes)
				{
					// Gigabytes are printed with five decimals, so 0.5 appears as 0.50000.
					report += string.Format("{0} - {1:0.00000}", pair.Key, pair.Value) + Environment.NewLine;
				}

				report += Environment.NewLine;

				#endregion

				#region minArchiveTime

				report += "drive Id - Min Archive UTC Time" + Environment.NewLine;

				foreach (var pair in _minArchiveTimes)
				{
					report += string.Format("{0} - {1}", pair.Key, pair.Value) + Environment.NewLine;
				}

				report += Environment.NewLine;

				#endregion

				ArchiveLogs.WorkLogger.LogInfo(report);

				// Clearing makes each report cover only the interval since the previous one, and
				// drives with no new callbacks drop out of the next report.
				_lowPriorityCounts.Clear();
				_writtenGigabytes.Clear();
				_minArchiveTimes.Clear();
			}
		}
	}
}
