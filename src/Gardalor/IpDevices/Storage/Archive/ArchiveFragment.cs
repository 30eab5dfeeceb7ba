using System;

namespace Gardalor.IpDevices.Storage.Archive
{
    /// <summary>A stretch of time a device holds recorded video for.</summary>
    [Serializable]
    public class ArchiveFragment
    {
        public ArchiveFragment(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public TimeSpan Duration
        {
            get { return EndTime - StartTime; }
        }
    }
}
