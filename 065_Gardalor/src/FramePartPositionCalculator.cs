/*
 * Chooses where a newly found frame part goes in an ordered result list. Parts of one group stay
 * together and are ordered by timestamp. A part whose group is not yet present goes before the
 * first group whose leading part is later than it.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;


public class FramePartPositionCalculator : IFramePartIndexer
{
	public int GetInsertIndex(FramePartWithReqId fpr, List<FramePartWithReqId> parts)
	{
		var index = 0;
		
		// index receives the list position of the first same-group part, so the offset inside the
		// group is added to it to give a list index; this relies on a group's parts being
		// contiguous.
		var parts1 = GetFramesWithTheSameGroupAndActiveDateEarlierThan(parts, fpr, out index);
		int lastIndex;
		if (parts1.Count != 0)
			lastIndex = GetLastIndexAndActiveDateWithTimeStampEarlierThan(parts1, fpr) + index;
		else
		{
			lastIndex = GetLastIndexAndActiveDateWithTimeStampGreaterThan(parts, fpr);
		}
		return lastIndex;
	}

	private static List<FramePartWithReqId> GetFramesWithTheSameGroupAndActiveDateEarlierThan(List<FramePartWithReqId> parts,
		FramePartWithReqId part, out int firstIndex)
	{
		var partsCount = parts.Count;
		firstIndex = -1;
		var restlt = new List<FramePartWithReqId>();


		for (var i = 0; i < partsCount; i++)
		{
			if (parts[i].Link.GroupId.Equals(part.Link.GroupId))
			{
				if (firstIndex == -1)
				{
					firstIndex = i;

				}
				restlt.Add(parts[i]);
			}
		}
		return restlt;
	}

	private static int GetLastIndexAndActiveDateWithTimeStampEarlierThan(List<FramePartWithReqId> parts, FramePartWithReqId part)
	{
		var count = parts.Count;
		if (count == 0) return 0;

		if (parts[0].Link.timestmp > part.Link.timestmp)
		{
			return 0;
		}
		if (parts[count - 1].Link.timestmp < part.Link.timestmp)
		{
			return count;
		}

		// Example: group stamps 10, 20, 30 and a new stamp 25 match at i = 1 and return 2, so the
		// part lands between 20 and 30.
		for (var i = 0; i < count - 1; i++)
		{
			if (parts[i].Link.timestmp <= part.Link.timestmp &&
			parts[i + 1].Link.timestmp >= part.Link.timestmp)
			{
				return i+1;
			}
		}
		return -1;
	}

	private static int GetLastIndexAndActiveDateWithTimeStampGreaterThan(List<FramePartWithReqId> parts, FramePartWithReqId part)
	{
		var count = parts.Count;
		var previousObjGuid = Guid.Empty;
		// Only the first part of each run of one group is compared, so groups are ordered by their
		// leading timestamp.
		for (var i = 0; i < count; i++)
		{
			if (previousObjGuid != parts[i].Link.GroupId)
			{
				previousObjGuid = parts[i].Link.GroupId;
				if (parts[i].Link.timestmp > part.Link.timestmp)
					return i;
			}
		}
		return count;
	}
}
