using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>Raised as a system event by the archive's worker once an hour: the archive's write speed, in megabytes a second.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveWriteSpeedEvent : RawEvent
    {
        public ArchiveWriteSpeedEvent(double speedMbPerSecond)
        {
            SpeedMbPerSecond = speedMbPerSecond;
        }

        public double SpeedMbPerSecond { get; private set; }
    }
}
