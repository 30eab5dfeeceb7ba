/*
 * Chooses where a new frame link is inserted among duplicate links. Links of the new link's group
 * come first. When any exist, the new link is placed among them in ascending color distance, and
 * that position is shifted by the number of links before the group. Otherwise it goes before the
 * first group whose leading link has a larger distance.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;

public class
    FrameLinkSorter : FramePartLinkLocator
{
    public override int FindInsertionIndex(FramePartLink link, List<FramePartLink> duplicageLinks)
    {
        int leftExcludeCount;
        // The helper returns the same-group sub-list and, through leftExcludeCount, how many links
        // precede it, so the local index can be mapped back to the full list.
        var distanceIdx = FramePartLinkLocator.SelectSameGroupLinks(duplicageLinks, link, out leftExcludeCount);
        if (distanceIdx.Count != 0)
        {
            var insertIdx = FindLinkGroupIndexByDistance(distanceIdx, link);
            // For example, with 3 links before the group, group distances 0.2 and 0.5, and a new
            // distance of 0.4, the local index is 1 and the result is 4.
            insertIdx = insertIdx + leftExcludeCount;
            return insertIdx;
        }

        return SortLinkGroups(duplicageLinks, link);
    }

    private static int FindLinkGroupIndexByDistance(List<FramePartLink> links, FramePartLink link)
    {
        var count = links.Count;
        if (count == 0)
        {
            return 0;
        }
        if (links[0].ColorDistance > link.ColorDistance)
        {
            return 0;
        }
        // A distance equal to the last one goes after it, so ties land behind existing links.
        if (links[count - 1].ColorDistance <= link.ColorDistance)
        {
            return count;
        }
        // Finds the first adjacent pair that brackets the new distance and inserts between them.
        for (var i = 0; i < count - 1; i++)
        {
            if (links[i].ColorDistance <= link.ColorDistance && links[i + 1].ColorDistance >= link.ColorDistance)
            {
                return i + 1;
            }
        }

        return -1;
    }

    private static int SortLinkGroups(List<FramePartLink> links, FramePartLink link)
    {
        var count = links.Count;
        var groupId = Guid.Empty;
        // Only the first link of each run of equal GroupId is compared, and a leading run with an
        // empty GroupId matches the initial value and is skipped. With groups A (0.3, 0.9) and B
        // (0.6) and a new distance of 0.5, the result is 2, before B.
        for (var i = 0; i < count; i++)
        {
            if (groupId != links[i].GroupId)
            {
                groupId = links[i].GroupId;
                if (links[i].ColorDistance > link.ColorDistance)
                {
                    return i;
                }
            }
        }

        // If no group's leading link is farther away, the link is appended at the end.
        return count;
    }
}
