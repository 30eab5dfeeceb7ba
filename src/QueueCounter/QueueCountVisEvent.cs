using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

namespace QueueCounter
{
    /// <summary>One zone's count as the visualiser draws it: its rectangle (0..1 of the frame), its count and limits.</summary>
    [Serializable]
    [GardalorSerializable]
    public struct QueueCountZoneData
    {
        public Rect ZoneRect;
        public int Cnt;
        public int MaxCnt;
        public int MedCnt;
        public string Name;
    }

    /// <summary>The queue counter's per-frame counts of all zones, for the client's visualiser (not in scenarios).</summary>
    [Serializable]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    [EventSource("AFB97843-1E21-432D-92D7-B7A8E271B321")]
    public class QueueCountVisEvent : RawEvent
    {
        public List<QueueCountZoneData> Data = new List<QueueCountZoneData>();

        public QueueCountVisEvent(string comment)
        {
            Comment = comment;
        }
    }
}
