/*
 * Appends a copy of a fragment to a list, merging it into the last entry when their edges lie
 * under maxGap seconds apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;

partial class FragmentMerger
{
    public static void AppendMerged(List<RecordFragment> destination, RecordFragment source, double maxGap)
    {
        var fragment = new RecordFragment(source.FromTimeUtc, source.ToTimeUtc, source.FragmentType);
        if (destination.Count > 0)
        {
            var lastFragment = destination.Last();
            // Math.Abs lets overlaps merge too: last ending 10:00:00, source starting 10:00:03,
            // maxGap 5 give one fragment from last's start to source's end.
            if (Math.Abs((lastFragment.ToTimeUtc - source.FromTimeUtc).TotalSeconds) < maxGap)
            {
                destination.RemoveAt(destination.Count - 1);
                fragment = new RecordFragment(lastFragment.FromTimeUtc, fragment.ToTimeUtc, fragment.FragmentType);
            }
        }

        destination.Add(fragment);
    }
}
