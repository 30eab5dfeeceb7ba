/*
 * Keeps an in-memory list of activity intervals, growing the last one or starting a new one as
 * activity times arrive. Once part of the first interval has been synced, MergeInterval trims it.
 * Only the last interval is ever grown and only the first two are touched by merging. The list can
 * be saved to XML bytes with XmlSerializer and restored from them. No locking is done here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.Archiving.ExternalSync;

internal class SyncIntervalTracker : ISyncIntervalTracker
{
	private readonly List<SyncInterval> _intervals;

	/// <summary>
	/// Tolerance around the last interval: activity up to this far past its end extends it, and
	/// anything farther from either end starts a new interval.
	/// </summary>
	private readonly TimeSpan _maxGap;

	public SyncIntervalTracker(double maxGapMs)
	{
		_maxGap = TimeSpan.FromMilliseconds(maxGapMs);
		_intervals = new List<SyncInterval>();
	}

	public void RecordActivity(DateTime time)
	{
		if (_intervals.Count != 0)
		{
			SyncInterval last = _intervals.Last();
			// With a 5 s gap and a last interval of 0–10 s: 12 s extends it to 0–12 s, and 20 s
			// starts a new point interval. Times of 3 s or -3 s change nothing. A time of -6 s
			// appends a new interval at the end even though it is earlier.
			bool before = time < last.Start - _maxGap;
			bool after = time > last.End + _maxGap;
			bool extends = time > last.End && time <= last.End + _maxGap;
			if (before | after)
			{
				AddInterval(time);
			}
			else if (extends)
			{
				UpdateInterval(last, last.Start, time);
			}
		}
		else
		{
			AddInterval(time);
		}
	}

	public List<ISyncInterval> GetIntervals()
	{
		return _intervals.ConvertAll<ISyncInterval>((SyncInterval x) => x);
	}

	public void MergeInterval(ISyncInterval interval)
	{
		if (_intervals.Count != 0)
		{
			SyncInterval first = _intervals.First();
			bool startsMatch = first.Start == interval.Start;
			bool endsMatch = first.End == interval.End;
			if (startsMatch)
			{
				// On a start match the synced front is cut off, so a first interval of 0–10 s
				// merged with 0–4 s leaves 4–10 s; if the ends also match, the result is
				// zero-length at the end.
				UpdateInterval(first, interval.End, first.End);
			}
			else if (endsMatch)
			{
				// On an end match the synced tail is cut off, so a first interval of 0–10 s merged
				// with 6–10 s leaves 0–6 s.
				UpdateInterval(first, first.Start, interval.Start);
				if (_intervals.Count > 1)
				{
					// FindIndex finds the first interval at index 0, so this is the second one. If
					// it begins where the merged span began, it takes over the first interval's
					// start and the first interval is dropped.
					SyncInterval next = _intervals[_intervals.FindIndex((SyncInterval x) => (object)x == first) + 1];
					if (next.Start == interval.Start)
					{
						UpdateInterval(next, first.Start, next.End);
						_intervals.Remove(first);
					}
				}
			}
		}
	}

	public byte[] SaveToBytes()
	{
		byte[] result = null;
		try
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SyncInterval>));
				xmlSerializer.Serialize(memoryStream, _intervals);
				result = memoryStream.ToArray();
			}
		}
		catch (Exception e)
		{
			// On failure the error is logged and null is returned instead of bytes.
			ArchiveLogs.ErrorLogger.LogException(e, "usdhduihsudhsu");
		}
		return result;
	}

	public void LoadFromBytes(byte[] data)
	{
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		try
		{
			using (MemoryStream memoryStream = new MemoryStream(data))
			using (XmlReader xmlReader = XmlReader.Create(memoryStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SyncInterval>));
				if (xmlSerializer.Deserialize(xmlReader) is List<SyncInterval> intervals)
				{
					ReplaceIntervals(intervals);
				}
			}
		}
		catch (Exception e)
		{
			// Any parse failure only logs, leaving the current intervals untouched.
			ArchiveLogs.ErrorLogger.LogException(e, "kwddkwkdlwkdlk");
		}
	}

	protected void ReplaceIntervals(List<SyncInterval> intervals)
	{
		if (intervals == null)
		{
			throw new ArgumentNullException("intervals");
		}
		// Clearing before adding makes the given list fully replace the old contents.
		_intervals.Clear();
		_intervals.AddRange(intervals);
	}

	private void AddInterval(DateTime time)
	{
		AddInterval(time, time);
	}

	private void AddInterval(DateTime start, DateTime end)
	{
		_intervals.Add(new SyncInterval(start, end));
	}

	private static void UpdateInterval(SyncInterval interval, DateTime start, DateTime end)
	{
		interval.Set(start, end);
	}
}
