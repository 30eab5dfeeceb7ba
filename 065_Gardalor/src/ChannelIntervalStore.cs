/*
 * Keeps archive intervals per channel in one dictionary. AddIntervals groups incoming intervals by
 * ChannelId and reduces each group with ArchiveIntervalMerger.MergeIntervals. It then stores the
 * result for a new channel, or merges it with that channel's stored list. AllIntervals flattens
 * every channel's list into one.
 */
using System.Linq;

public sealed class ChannelIntervalStore {
    /// <summary>
    /// A channel gets a key only once an interval for it has been added, and its list is replaced
    /// wholesale on each later merge.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>> _intervalsByChannel;
	
    public ChannelIntervalStore() {
        _intervalsByChannel = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>>();
    }

    public System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> AllIntervals {
        get {
            // Builds a new flattened list on every read, so adding to or removing from it leaves
            // the stored lists unchanged; order follows dictionary enumeration, then each
            // channel's stored order.
            return _intervalsByChannel.SelectMany(channelToIntervals => channelToIntervals.Value).ToList();
        }
    }

    public void AddIntervals(System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> intervals) {
        // An empty list changes nothing, and a null list throws from GroupBy; because GroupBy keys
        // are unique, ToDictionary cannot hit a duplicate key here.
        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>>> mergedByChannel = MergeGroups(intervals.GroupBy(interval => interval.ChannelId).ToDictionary(channelToInterval => channelToInterval.Key));
        foreach (System.Collections.Generic.KeyValuePair<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>> pair in mergedByChannel) {
            System.Guid channelId = pair.Key;
            System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> channelIntervals = pair.Value;
            // Known channels go through the two-list merge, while new channels keep the already
            // merged group as is.
            if (_intervalsByChannel.ContainsKey(channelId)) {
                MergeIntoExisting(channelId, channelIntervals);
            }
            else {
                _intervalsByChannel[channelId] = channelIntervals;
            }
        }
    }

    private static System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>> MergeGroups(System.Collections.Generic.Dictionary<System.Guid, System.Linq.IGrouping<System.Guid, Gardalor.Archiving.ArchiveDateTimeInterval>> groups) {
        System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>> result = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval>>();
        foreach (System.Collections.Generic.KeyValuePair<System.Guid, System.Linq.IGrouping<System.Guid, Gardalor.Archiving.ArchiveDateTimeInterval>> group in groups) {
            System.Guid channelId = group.Key;
            // Merges each channel's group on its own, so intervals of different channels are never
            // combined.
            System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> merged = ArchiveIntervalMerger.MergeIntervals(group.Value.ToList());
            result[channelId] = merged;
        }
        return result;
    }

    private void MergeIntoExisting(System.Guid channelId, System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> intervals) {
        // The merged result replaces the stored list rather than being appended to it.
        System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> merged = ArchiveIntervalMerger.MergeIntervals(_intervalsByChannel[channelId], intervals);
        _intervalsByChannel[channelId] = merged;
    }
}
