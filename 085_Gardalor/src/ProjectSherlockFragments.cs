/*
 * Merges recording fragments into a small set of time spans. Each fragment becomes an open event
 * and a close event, and the sorted events are swept with a count of open fragments to build the
 * union of overlapping spans. Spans whose gap is within a tolerance are then joined. A separate
 * routine combines archive intervals when one ends on the same calendar date that the next one
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;

class ChronologicalEvent : IComparable<ChronologicalEvent>
{
	public readonly DateTime Timestamp;
	public readonly EventType EventKind;
	public ChronologicalEvent(DateTime timestamp, EventType eventKind)
	{
		Timestamp = timestamp;
		EventKind = eventKind;
	}
	/// <summary>
	/// Orders by time first; at equal times the event kind's enum order decides which event the
	/// sweep sees first.
	/// </summary>
	public int CompareTo(ChronologicalEvent other)
	{
		var result = Timestamp.CompareTo(other.Timestamp);
		if (result != 0) return result;
		return EventKind.CompareTo(other.EventKind);
	}
}

partial class FragmentMerger
{
	public static List<RecordFragment> MergeFragments(List<RecordFragment> fragments, double toleranceSeconds)
	{
		// Every output fragment takes the first input's type; an empty list falls back to Video
		// and produces an empty result.
		var fragmentType = fragments.Any() ? fragments.First().FragmentType : FragmentTypes.Video;
		return JoinAdjacent(BuildUnion(ToEvents(fragments), fragmentType), fragmentType, toleranceSeconds);
	}

	public static List<Gardalor.Archiving.ArchiveDateTimeInterval> MergeSameDayIntervals(List<Gardalor.Archiving.ArchiveDateTimeInterval> intervals)
	{
		var sorted = new List<Gardalor.Archiving.ArchiveDateTimeInterval>(intervals);
		sorted.Sort();
		var merged = new List<Gardalor.Archiving.ArchiveDateTimeInterval>();
		foreach(var fragment in sorted)
		{
			// Intervals chain when the last end's date equals the next start's date, so
			// 08:00–10:00 and 12:00–14:00 on one day become 08:00–14:00, carrying the later
			// interval's channel.
			if(merged.Count > 0 && merged.Last().EndArchiveDateTime.Date == fragment.StartArchiveDateTime.Date)
			{
				var combined = new Gardalor.Archiving.ArchiveDateTimeInterval(merged.Last().StartArchiveDateTime, fragment.EndArchiveDateTime, fragment.ChannelId);
				merged.RemoveAt(merged.Count - 1);
				merged.Add(combined);
			}
			else
			{
				merged.Add(fragment);
			}
		}

		return merged;
	}

	static List<RecordFragment> JoinAdjacent(List<RecordFragment> fragments, FragmentTypes fragmentType, double toleranceSeconds)
	{
		var result = new List<RecordFragment>();
		foreach (var source in fragments)
		{
			var current = source;
			if (result.Count> 0)
			{
				var previous = result.Last();
				// With tolerance 5, [10s,30s] and [33s,50s] have a 3-second gap and become
				// [10s,50s]; the merged fragment replaces the previous one, so a run of close
				// spans keeps growing.
				if (Math.Abs((previous.ToTimeUtc - current.FromTimeUtc).TotalSeconds) <= toleranceSeconds)
				{
					result.RemoveAt(result.Count - 1);
					current = new RecordFragment(previous.FromTimeUtc, current.ToTimeUtc, fragmentType);
				}
			}
			result.Add(current);
		}
		return result;
	}

	static List<RecordFragment> BuildUnion(List<ChronologicalEvent> events, FragmentTypes fragmentType)
	{
		var result = new List<RecordFragment>();
		var openCount = 0;
		var current = new RecordFragment(DateTime.MinValue, DateTime.MinValue, fragmentType);
		var hasCurrent = false;
		foreach (var fragment in events)
		{
			// For [10,20], [15,30] and [40,50], the count drops to zero at 30, so the open at 40
			// emits [10,30] and starts a new span.
			if (openCount == 0)
			{
				if (hasCurrent) result.Add(current);
				current = new RecordFragment(fragment.Timestamp, fragment.Timestamp, fragmentType);
				hasCurrent = true;
			}
			// While any fragment is open, each event pushes the span's end forward to its own
			// timestamp.
			if (openCount > 0)
			{
				current = new RecordFragment(current.FromTimeUtc,
					fragment.Timestamp, fragmentType);
			}
			if (fragment.EventKind == EventType.Open)
			{
				++openCount;
			}
			else
			{
				--openCount;
			}
		}
		if(hasCurrent) result.Add(current);
		return result;
	}

	static List<ChronologicalEvent> ToEvents(List<RecordFragment> fragments)
	{
		var events = new List<ChronologicalEvent>();
		foreach(var recordFragment in fragments)
		{
			var from = recordFragment.FromTimeUtc;
			var to = recordFragment.ToTimeUtc;
			// Swapping reversed bounds makes each fragment's open event sort no later than its
			// close.
			if(from > to)
			{
				var swap = from;
				from = to;
				to = swap;
			}
			events.Add(new ChronologicalEvent(from, EventType.Open));
			events.Add(new ChronologicalEvent(to, EventType.Close));
		}
		events.Sort();
		return events;
	}
}
