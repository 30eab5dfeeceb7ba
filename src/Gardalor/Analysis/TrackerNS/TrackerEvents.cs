using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>A track goes on: the object is still followed (its track so far).</summary>
    [Serializable]
    [GardalorSerializable]
    public class TrackResolveEvent : RawEvent
    {
        public Guid TrackGuid;
        public OneTrackBuilder Track;
    }

    /// <summary>A track of the people counter closed: its smoothed places, and whether its object had a person's size.</summary>
    [Serializable]
    [GardalorSerializable]
    public class TrackResolveExEvent : RawEvent
    {
        public GroupDescriptionEx LastBlob;
        public OneTrackBuilder Track;
        public bool IsGoodSize;
    }

    /// <summary>A closed track: its places, and whether the channel took it as an object's track.</summary>
    [Serializable]
    [GardalorSerializable]
    public class SmoothTrackEvent : RawEvent
    {
        public Guid ID;
        public List<BlobEx> Track;
        public bool Accepted;
    }

    /// <summary>Which motion object of the archive a track went through.</summary>
    [Serializable]
    [GardalorSerializable]
    public class TrackMoLinkEvent : RawEvent
    {
        public Guid TrackID;
        public Guid MotionObjectID;
    }

    /// <summary>The channel's alerts (their zones) as they now are.</summary>
    [Serializable]
    [GardalorSerializable]
    public class TrackAlertZonesUpdateEvent : RawEvent
    {
        public List<AlertSettings> Settings;
    }

    /// <summary>An alert's zone, with the alert's settings.</summary>
    [Serializable]
    public class TrackAlertZoneElementEvent : RawEvent
    {
        public Guid AlertZoneID;
        public AlertSettings Settings;
    }

    /// <summary>The tracker begins (true) or ends (false) the work on a frame.</summary>
    [Serializable]
    [GardalorSerializable]
    public class NewFrameProcessedEvent : RawEvent
    {
        public readonly bool IsStarted;

        public NewFrameProcessedEvent(bool isStarted)
        {
            IsStarted = isStarted;
        }
    }

    /// <summary>People counted on a closed track: in and out.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PeopleCountingEventRealTimeEvent : RawEvent
    {
        public long InCount;
        public long OutCount;
    }
}
