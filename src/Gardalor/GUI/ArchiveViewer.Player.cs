using System;

namespace Gardalor.GUI
{
    /// <summary>What 033's archive player asks of the viewer beside 051's calls: emptying it and the time shown.</summary>
    public partial class ArchiveViewer
    {
        /// <summary>The time of the last video frame the viewer came to (the moment it was moved to; no frames here).</summary>
        public DateTime LastVideoComingFrameTime
        {
            get { return TimeUtc == default(DateTime) ? DateTime.UtcNow : TimeUtc; }
        }

        /// <summary>Shows no channel any more.</summary>
        public void ClearViewer()
        {
            ChannelId = Guid.Empty;
            TimeUtc = default(DateTime);
        }
    }
}
