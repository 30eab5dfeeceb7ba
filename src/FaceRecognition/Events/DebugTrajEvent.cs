/*
 * Wraps a list of FaceDebugData in a serializable RawEvent. The constructor keeps the caller's
 * list itself, not a copy, and DebugDatas returns that same instance, so later changes to the list
 * show through.
 */
namespace FaceRecognition.Events
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;
    using Common;


    [GardalorSerializable]
    [Serializable, Guid("9DBC26CC-B3B3-47D8-A33B-A2502E90F34C")]
    public class DebugTrajEvent : RawEvent
    {
        readonly List<FaceDebugData> _debugDatas;

        public DebugTrajEvent(List<FaceDebugData> debugDatas)
        {
            _debugDatas = debugDatas;
        }

        public List<FaceDebugData> DebugDatas => _debugDatas;
    }
}
