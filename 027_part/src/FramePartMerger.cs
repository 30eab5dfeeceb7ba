/*
 * Turns found frame links into merged time intervals. SortAndMergeFrameParts sorts the input in
 * place by link timestamp with a heap sort, then wraps each link in an interval reaching
 * FramePartHalfWindow to either side. It then trims overlaps between neighbours in that time
 * order, collapses runs of same-channel intervals, and drops short ones. The MergedFramePart
 * objects are changed in place along the way, and an empty input yields an empty list.
 */
using Gardalor.Archiving;
using System;
using System.Collections.Generic;

internal class FramePartMerger
{
	public static List<MergedFramePart> SortAndMergeFrameParts(List<FramePartWithReqId> links)
	{
		HeapSortFramePartsByTime(links);
		List<MergedFramePart> list = new List<MergedFramePart>();
		foreach (FramePartWithReqId item in links)
		{
			MergedFramePart mergedPart = new MergedFramePart(((FrameLink)item.Link).srcid, ((FrameLink)item.Link).timestmp - SearchConstants.FramePartHalfWindow, ((FrameLink)item.Link).timestmp + SearchConstants.FramePartHalfWindow, Guid.NewGuid());
			list.Add(mergedPart);
		}
		AdjustOverlappingTimes(list);
		return MergeDuplicateParts(list);
	}

	public static void HeapSortFramePartsByTime(List<FramePartWithReqId> currentItemsList)
	{
		int count;
		// Builds a max-heap on timestmp, then repeatedly swaps the largest item to the end, which
		// leaves the list in ascending time order. Items with equal timestamps can change their
		// relative order.
		for (int num = (count = currentItemsList.Count) / 2 - 1; num >= 0; num--)
		{
			SiftDown(currentItemsList, num, count);
		}
		for (int num = count - 1; num >= 1; num--)
		{
			FramePartWithReqId first = currentItemsList[0];
			currentItemsList[0] = currentItemsList[num];
			currentItemsList[num] = first;
			SiftDown(currentItemsList, 0, num);
		}
	}

	private static void SiftDown(List<FramePartWithReqId> currentItemsList, int i, int n)
	{
		bool flag = false;
		while (i * 2 + 1 < n && !flag)
		{
			// Picks the later-timed child. When i*2+1 is the last index only a left child exists,
			// so the right child is not read.
			int num = (i * 2 + 1 != n - 1) ? ((((FrameLink)currentItemsList[i * 2 + 1].Link).timestmp > ((FrameLink)currentItemsList[i * 2 + 2].Link).timestmp) ? (i * 2 + 1) : (i * 2 + 2)) : (i * 2 + 1);
			if (((FrameLink)currentItemsList[i].Link).timestmp < ((FrameLink)currentItemsList[num].Link).timestmp)
			{
				FramePartWithReqId current = currentItemsList[i];
				currentItemsList[i] = currentItemsList[num];
				currentItemsList[num] = current;
				i = num;
			}
			else
			{
				flag = true;
			}
		}
	}

	public static void AdjustOverlappingTimes(List<MergedFramePart> objectGroupLinks)
	{
		for (int i = 0; i < objectGroupLinks.Count - 1; i++)
		{
			MergedFramePart current = objectGroupLinks[i];
			MergedFramePart next = objectGroupLinks[i + 1];
			// Neighbours are compared in overall time order, whatever their channel. An overlap of
			// 10 ticks moves the current end back 7 ticks and the next start forward 7, leaving a
			// 4-tick gap. The moved start is then compared with the following interval.
			if (current.GetEndTime() > next.GetStartTime())
			{
				long num = (current.GetEndTime() - next.GetStartTime()).Ticks;
				current.SetEndTime(current.GetEndTime().AddTicks(-1 * num / 2 - 2));
				next.SetStartTime(next.GetStartTime().AddTicks(num / 2 + 2));
			}
		}
	}

	public static List<MergedFramePart> MergeDuplicateParts(List<MergedFramePart> compressedGroupLinks)
	{
		List<MergedFramePart> list = new List<MergedFramePart>();
		int i = 0;
		while (i < compressedGroupLinks.Count)
		{
			int num = i;
			// A run continues while the next interval has the same channel and starts less than
			// one second after this one ends; a gap of exactly one second splits the run. Example:
			// [0s,4s] and [4.5s,8s] on one channel become [0s,8s].
			while (num < compressedGroupLinks.Count - 1 && compressedGroupLinks[num].GetChannelId().Equals(compressedGroupLinks[num + 1].GetChannelId()) && !(compressedGroupLinks[num].GetEndTime() <= compressedGroupLinks[num + 1].GetStartTime().Subtract(new TimeSpan(0, 0, 0, 1))))
			{
				num++;
			}
			if (num != i)
			{
				compressedGroupLinks[i].SetEndTime(compressedGroupLinks[num].GetEndTime());
			}
			// Only the first interval of each run is kept, with its own start, and it is returned
			// only if it lasts longer than MinMergedPartDuration.
			if (IsLongEnough(compressedGroupLinks[i]))
			{
				list.Add(compressedGroupLinks[i]);
			}
			i = num + 1;
		}
		return list;
	}

	public static bool IsLongEnough(MergedFramePart gripGroup)
	{
		return gripGroup.GetEndTime() - gripGroup.GetStartTime() > SearchConstants.MinMergedPartDuration;
	}
}
