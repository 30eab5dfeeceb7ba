using System;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// The SDK's archive viewer for a plug-in's settings window: the channel and moment it shows (SwitchToChannel) until
    /// disposed. The client's archive pipeline that would draw the recorded frames in it is not in the source.
    /// </summary>
    public class ArchiveVideoViewer : UserControl, IDisposable
    {
        public Guid ChannelId { get; private set; }

        public DateTime Position { get; private set; }

        public void SwitchToChannel(Guid channelId, DateTime position)
        {
            ChannelId = channelId;
            Position = position;
        }

        public void Dispose()
        {
            ChannelId = Guid.Empty;
        }
    }
}
