using System;

namespace PlateRecognition.Report.Parking.Traffic
{
    /// <summary>A request to open the archive of a channel at a moment (UTC): a traffic report row's entry or exit time.</summary>
    public class ArchiveOpeningEventArgs : EventArgs
    {
        public ArchiveOpeningEventArgs(Guid channelId, DateTime timeUtc)
        {
            ChannelId = channelId;
            TimeUtc = timeUtc;
        }

        public Guid ChannelId { get; }
        public DateTime TimeUtc { get; }
    }
}
