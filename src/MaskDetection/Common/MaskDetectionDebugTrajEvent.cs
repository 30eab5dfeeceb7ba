/*
 * Event carrying a list of per-trajectory debug records. The list reference is kept as given, not
 * copied, so changes the sender makes later show through DebugDatas.
 */
namespace MaskDetection.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [DistributeEventOnArchiveServer(true, false)]
    [Guid("39BA0563-6BD4-4C19-93E8-036D0BA43B2E")]
    [GardalorSerializable]
    public class MaskDetectionDebugTrajEvent : RawEvent
    {
        private readonly List<TrajectoryDebugData> _debugDatas;

        public MaskDetectionDebugTrajEvent(List<TrajectoryDebugData> debugDatas)
        {
            _debugDatas = debugDatas;
        }

        public List<TrajectoryDebugData> DebugDatas { get { return _debugDatas; } }
    }
}
