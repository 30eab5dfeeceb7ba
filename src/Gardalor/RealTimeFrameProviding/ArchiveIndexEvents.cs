using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// A frame link of the old archive, kept in the LINKS table: the frame's type and where the frame lies (file and
    /// position). FirebirdArchiveDbManager finds the link nearest a time by the frame type (column 4).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.DataStorage, "links")]
    public class OldArchiveLinksEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0)]
        public int FrameType;

        [EventFieldSaveableOrScenariesUsable(1)]
        public Guid FileId;

        [EventFieldSaveableOrScenariesUsable(2)]
        public long FilePos;
    }

    /// <summary>
    /// A recorded fragment of the old archive, kept in the FRAGMENTS table: its start (the event's time, file and
    /// position) and its end. FirebirdArchiveDbManager finds fragments ending after a time by the end (column 5).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.DataStorage, "fragments")]
    public class OldArchiveFragmentsEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0)]
        public Guid Id;

        [EventFieldSaveableOrScenariesUsable(1)]
        public DateTime Endtimestmp;

        [EventFieldSaveableOrScenariesUsable(2)]
        public Guid FileId;

        [EventFieldSaveableOrScenariesUsable(3)]
        public long FilePos;

        [EventFieldSaveableOrScenariesUsable(4)]
        public Guid Endfileid;

        [EventFieldSaveableOrScenariesUsable(5)]
        public long Endfilepos;
    }

    /// <summary>
    /// A face found in a frame, kept in the FACES table: its box (left, top, right, bottom) and its id.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.DataStorage, "faces")]
    public class FaceDetectedEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0)]
        public double L;

        [EventFieldSaveableOrScenariesUsable(1)]
        public double T;

        [EventFieldSaveableOrScenariesUsable(2)]
        public double R;

        [EventFieldSaveableOrScenariesUsable(3)]
        public double B;

        [EventFieldSaveableOrScenariesUsable(4)]
        public Guid Id;
    }

    /// <summary>
    /// A moving object found in a frame, kept in the MOTIONOBJECTS table: its box, its index data (column 8, null
    /// for an object without) and its id.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.DataStorage, "motionobjects")]
    public class MotionObjectEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0)]
        public double L;

        [EventFieldSaveableOrScenariesUsable(1)]
        public double T;

        [EventFieldSaveableOrScenariesUsable(2)]
        public double R;

        [EventFieldSaveableOrScenariesUsable(3)]
        public double B;

        [EventFieldSaveableOrScenariesUsable(4)]
        public byte[] Data;

        [EventFieldSaveableOrScenariesUsable(5)]
        public Guid Id;

        /// <summary>The object's class and subclass, its track and its feature vector, as 088's PostgreSQL store keeps them
        /// (columns objtype, objsubtype, trackid; the table moembeddings).</summary>
        public int ObjType;
        public int ObjSubType;
        public Guid Trackid;
        public float[] Embedding;
    }
}
