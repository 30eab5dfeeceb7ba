using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;

// The archive list of the LTV RNE recorder (MideDorMultiChanDevice.cs ArchiveQueryBase2)
// merges its fragments with it.
public static class ArchiveFragmentMerger {
    /// <summary>
    /// Touching ends count as overlapping, so back-to-back fragments are merged too.
    /// </summary>
    static bool Overlaps(ArchiveFragment first, ArchiveFragment second) {
        if (first.EndTime < second.StartTime || second.EndTime < first.StartTime) {
            return false;
        }

        return true;
    }

    static ArchiveFragment Merge(ArchiveFragment first, ArchiveFragment second) {
        return new ArchiveFragment(
            first.StartTime < second.StartTime ? first.StartTime : second.StartTime,
            first.EndTime > second.EndTime ? first.EndTime : second.EndTime);
    }

    /// <summary>
    /// Merges in place. Each later item is folded into the nearest earlier one it overlaps and then
    /// removed, walking from the end so that removals do not shift indices still to be visited.
    /// There is no sort and only a single pass, so a merged item can end up overlapping others that
    /// were already checked. Empty and single-item lists are left unchanged.
    /// </summary>
    public static void MergeOverlapping(List<ArchiveFragment> fragments) {
        for (var i = fragments.Count - 1; i > 0; i--) {
            for (var j = i - 1; j > -1; j--) {
                if (!Overlaps(fragments[j], fragments[i])) {
                    continue;
                }

                fragments[j] = Merge(fragments[j], fragments[i]);
                fragments.RemoveAt(i);
                break;
            }
        }
    }
}
