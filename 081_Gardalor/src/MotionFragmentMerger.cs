/*
 * Builds per-channel motion fragments from motion events in input order. Each channel keeps one
 * open fragment. A new event extends that fragment when it starts no later than the fragment's end
 * plus the tolerance. Otherwise the fragment is closed into the result and replaced. The open
 * fragments left at the end fill whatever room remains under the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.RawProcessors.MotionFragments;
using Gardalor.RealTimeFrameProviding;

class MotionFragmentMerger
{
	public List<MotionFragment> MergeFragmentParts(IEnumerable<IArchiveEvent> fragments, int fragmentsCountLimit = int.MaxValue)
	{
		return MergeFragments(fragments, fragmentsCountLimit, 0);
	}

	public List<MotionFragment> MergeFragmentParts(IEnumerable<IArchiveEvent> fragments, int mergeToleranceMs, int fragmentsCountLimit = int.MaxValue)
	{
		return MergeFragments(fragments, fragmentsCountLimit, mergeToleranceMs);
	}

	/// <summary>
	/// Every RawEvent must be a MotionDetectedEvent, or the cast throws InvalidCastException.
	/// </summary>
	private List<MotionFragment> MergeFragments(IEnumerable<IArchiveEvent> motionEvents, int fragmentsCountLimit, int mergeToleranceMs = 0)
	{
		Dictionary<Guid, MotionFragment> openFragments = new Dictionary<Guid, MotionFragment>();
		List<MotionFragment> mergedFragments = new List<MotionFragment>();
		foreach (IArchiveEvent motionEvent in motionEvents)
		{
			MotionDetectedEvent motionDetectedEvent = (MotionDetectedEvent)motionEvent.RawEvent;
			if (!openFragments.TryGetValue(motionEvent.ChannelId, out var fragment))
			{
				fragment = new MotionFragment
				{
					ChannelId = motionEvent.ChannelId,
					StartTimeUtc = motionDetectedEvent.StartMotionTimeUtc,
					EndTimeUtc = motionDetectedEvent.EndMotionTimeUtc
				};
				openFragments.Add(motionEvent.ChannelId, fragment);
				continue;
			}
			// With the end at 10:00:05 and a tolerance of 500 ms, an event starting at 10:00:05.4
			// merges, while one starting at 10:00:05.6 closes the fragment.
			if (motionDetectedEvent.StartMotionTimeUtc <= fragment.EndTimeUtc.AddMilliseconds(mergeToleranceMs))
			{
				// The end only grows, so a later event that ends earlier keeps the fragment's end.
				if (motionDetectedEvent.EndMotionTimeUtc > fragment.EndTimeUtc)
					openFragments[motionEvent.ChannelId].EndTimeUtc = motionDetectedEvent.EndMotionTimeUtc;
				continue;
			}
			// The limit is checked before adding. Once it is reached, the method returns early and
			// the still-open fragments are dropped.
			if (mergedFragments.Count >= fragmentsCountLimit)
			{
				return mergedFragments;
			}
			mergedFragments.Add(fragment);
			openFragments.Remove(motionEvent.ChannelId);
			fragment = new MotionFragment
			{
				ChannelId = motionEvent.ChannelId,
				StartTimeUtc = motionDetectedEvent.StartMotionTimeUtc,
				EndTimeUtc = motionDetectedEvent.EndMotionTimeUtc
			};
			openFragments.Add(motionEvent.ChannelId, fragment);
		}
		// This count never goes negative because of the early return. The leftover open fragments
		// come in dictionary order, not time order.
		int remainingCount = fragmentsCountLimit - mergedFragments.Count;
		IEnumerable<MotionFragment> remainingFragments = openFragments.Values.Take(remainingCount);
		mergedFragments.AddRange(remainingFragments);
		return mergedFragments;
	}
}
