using System;
using System.Collections;
using System.Collections.Generic;

namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>
    /// One track being built from the groups the tracking channel gives for one object, frame after frame: its places
    /// (TrackList, oldest first), the group last seen (LastBlob) and the alerts raised on it (AlertsList, the alert
    /// processors' records).
    /// </summary>
    [Serializable, GardalorSerializable]
    public class OneTrackBuilder
    {
        public Guid Guid { get; } = Guid.NewGuid();

        public List<BlobEx> TrackList { get; } = new List<BlobEx>();

        // The alert processors' own records (they hold the processor): kept on the server, not sent with the track.
        [field: NonSerialized]
        public ArrayList AlertsList { get; } = new ArrayList();

        public GroupDescriptionEx LastBlob { get; private set; }

        /// <summary>The group's track was closed by the channel.</summary>
        public bool IsLost { get; private set; }

        internal void Add(GroupDescriptionEx group)
        {
            LastBlob = group;
            IsLost = group.IsFlagRaised(TrackFlagsBitIndex.TrackClosed);
            long lastTime = TrackList.Count > 0 ? TrackList[TrackList.Count - 1].Blob.time : long.MinValue;
            foreach (BlobEx blob in group.AllObjects)
            {
                if (blob.Blob.time > lastTime)
                    TrackList.Add(blob);
            }
        }
    }

    /// <summary>The tracks being built, one for each group id of the channel.</summary>
    public class TrackBuilder
    {
        private readonly Dictionary<int, OneTrackBuilder> _tracks = new Dictionary<int, OneTrackBuilder>();

        /// <summary>Adds the group's new places to its track (a new track for a new group).</summary>
        public OneTrackBuilder Add(GroupDescriptionEx group)
        {
            OneTrackBuilder track;
            if (!_tracks.TryGetValue(group.Group.id, out track))
            {
                track = new OneTrackBuilder();
                _tracks.Add(group.Group.id, track);
            }
            track.Add(group);
            return track;
        }

        /// <summary>Closes the group's track and gives it (null for a group never added).</summary>
        public OneTrackBuilder Delete(GroupDescriptionEx group)
        {
            OneTrackBuilder track;
            if (!_tracks.TryGetValue(group.Group.id, out track))
                return null;
            _tracks.Remove(group.Group.id);
            track.Add(group);
            return track;
        }
    }
}
