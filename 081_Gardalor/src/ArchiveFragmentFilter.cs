/*
 * Caps an archive's list of recorded fragments at 100 entries by merging neighbours, and
 * separately folds time-ordered fragments into unbroken stretches. ReduceFragments repeats
 * CorrectSinglePass until the count fits. Each pass works on triples of neighbours in list order.
 * In each triple it replaces the pair with the smaller gap by one new Continuous fragment that
 * spans both, so that gap is covered by the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.NewArchive;

static class ArchiveFragmentFilter
{
    const int MaxFragments = 100;

    public static IEnumerable<VideoFragment> ReduceFragments(List<VideoFragment> videoFragments)
    {
        // At or under the cap the caller's own list is returned, not a copy.
        if (videoFragments.Count <= MaxFragments)
            return videoFragments;

        var correctedFragments = new List<VideoFragment>(videoFragments);

        // Each pass removes one entry per triple it handles and stops as soon as the count reaches
        // the cap, so the loop ends at exactly 100. Example: 103 fragments merge three triples in
        // one pass (102, 101, 100) and return.
        while (correctedFragments.Count > MaxFragments)
        {
            correctedFragments = CorrectSinglePass(correctedFragments);
        }

        return correctedFragments;
    }

    /// <summary>
    /// The time-ordered fragments joined where one begins no later than the one before it ends, so each group is one
    /// unbroken stretch of the archive.
    /// </summary>
    public static List<VideoFragment> ToContinuousGroupsWithWhiteList(List<VideoFragment> videoFragments)
    {
        var groups = new List<VideoFragment>();
        foreach (var fragment in videoFragments.OrderBy(x => x.begLink.timestmp))
        {
            var last = groups.Count == 0 ? null : groups[groups.Count - 1];
            if (last != null && fragment.begLink.timestmp <= last.endLink.timestmp)
            {
                // A fragment lying wholly inside the current group changes nothing; one reaching
                // further replaces the group by a new one from the group's start to its end.
                if (fragment.endLink.timestmp > last.endLink.timestmp)
                    groups[groups.Count - 1] = new VideoFragment(Guid.NewGuid(), last.begLink, fragment.endLink, FragmentTypes.Continuous);
            }
            else
                groups.Add(fragment);
        }
        return groups;
    }

    private static List<VideoFragment> CorrectSinglePass(List<VideoFragment> videoFragments)
    {
        var result = new List<VideoFragment>();

        int i = 0;
        // Steps three at a time and never takes the last three entries into a triple; they and any
        // other leftovers are copied unchanged at the end.
        for (; i < (videoFragments.Count - 3); i += 3)
        {
            var dirtyPeriodLeft = videoFragments[i + 1].begLink.timestmp - videoFragments[i].endLink.timestmp;
            var dirtyPeriodRight = videoFragments[i + 2].begLink.timestmp - videoFragments[i + 1].endLink.timestmp;

            VideoFragment fragment;
            // Equal gaps merge the right-hand pair.
            if (dirtyPeriodLeft < dirtyPeriodRight)
            {
                fragment = new VideoFragment(
                    Guid.NewGuid(),
                    videoFragments[i].begLink,
                    videoFragments[i + 1].endLink,
                    FragmentTypes.Continuous);
                result.Add(fragment);
                result.Add(videoFragments[i + 2]);
            }
            else
            {
                fragment = new VideoFragment(
                    Guid.NewGuid(),
                    videoFragments[i + 1].begLink,
                    videoFragments[i + 2].endLink,
                    FragmentTypes.Continuous);
                result.Add(videoFragments[i]);
                result.Add(fragment);
            }

            // The size the list would have if the rest were copied now: the untouched tail plus
            // what result already holds.
            var resultCount = videoFragments.Count - i - 3 + result.Count;
            if (resultCount == MaxFragments)
            {
                var rangeBeginIndex = i + 3;
                var tailCount = videoFragments.Count - rangeBeginIndex;
                var tail = videoFragments.GetRange(rangeBeginIndex, tailCount);
                result.AddRange(tail);
                return result;
            }
        }

        result.AddRange(videoFragments.GetRange(i, videoFragments.Count - i));

        return result;
    }
}
