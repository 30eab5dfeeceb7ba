using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// One message of an archive playback (ArchiveFrameSource.Play): a frame, or, with no frame, the notice that the
    /// archive ended, with the time it ended at (FrameTime).
    /// </summary>
    public class FrameMessage
    {
        public readonly FrameRef frame;

        public FrameMessage(FrameRef frame, DateTime? frameTime)
        {
            this.frame = frame;
            FrameTime = frameTime;
        }

        public DateTime? FrameTime { get; private set; }
    }
}
