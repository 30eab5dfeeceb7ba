/*
 * Finds where a frame part link should be inserted into a list that keeps links grouped by GroupId
 * and ordered by timestamp inside each group. A link joins its own group by timestamp or, if its
 * group is new, goes before the first group that starts later.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;

public class FramePartLinkLocator : FramePartLinkLocatorBase
{
	public virtual int FindInsertionIndex(FramePartLink link, List<FramePartLink> links)
	{
		int groupStart;
		// groupStart is the index of the group's first member; adding the in-group position to it
		// assumes the group's members sit next to each other.
		List<FramePartLink> groupLinks = SelectSameGroupLinks(links, link, out groupStart);
		if (groupLinks.Count == 0)
		{
			return FindGroupInsertionIndex(links, link);
		}
		return FindIndexInGroup(groupLinks, link) + groupStart;
	}

	protected static List<FramePartLink> SelectSameGroupLinks(List<FramePartLink> links, FramePartLink link, out int firstIndex)
	{
		firstIndex = -1;
		List<FramePartLink> result = new List<FramePartLink>();
		for (int i = 0; i < links.Count; i++)
		{
			if (!links[i].GroupId.Equals(link.GroupId))
			{
				continue;
			}
			if (firstIndex == -1)
			{
				firstIndex = i;
			}
			result.Add(links[i]);
		}
		return result;
	}

	private static int FindIndexInGroup(List<FramePartLink> groupLinks, FramePartLink link)
	{
		int count = groupLinks.Count;
		if (count == 0 || groupLinks[0].timestmp > link.timestmp)
		{
			return 0;
		}
		if (groupLinks[count - 1].timestmp < link.timestmp)
		{
			return count;
		}
		// Example: group times 10, 20, 30 and a link at 25 fail both end checks, then 20 <= 25 <=
		// 30 at i = 1 gives 2.
		for (int i = 0; i < count - 1; i++)
		{
			bool fitsBetween = groupLinks[i].timestmp <= link.timestmp &&
			                   groupLinks[i + 1].timestmp >= link.timestmp;
			if (fitsBetween)
			{
				return i + 1;
			}
		}
		return -1;
	}

	private static int FindGroupInsertionIndex(List<FramePartLink> links, FramePartLink link)
	{
		Guid currentGroup = Guid.Empty;
		for (int i = 0; i < links.Count; i++)
		{
			// Only the first link of each run of equal GroupId is compared, and since currentGroup
			// starts as Guid.Empty, an empty GroupId at index 0 is skipped. Example: A at 10, A at
			// 20, B at 30 and a new link at 25 returns 2.
			if (currentGroup == links[i].GroupId)
			{
				continue;
			}
			currentGroup = links[i].GroupId;
			if (links[i].timestmp > link.timestmp)
			{
				return i;
			}
		}
		// No group starts later, so the link goes at the end.
		return links.Count;
	}
}
