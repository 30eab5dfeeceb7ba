using System;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// The SDK's live viewer for a plug-in's settings window: the channel it plays (Play) until disposed. The client's
    /// live video pipeline that would draw the channel's frames in it is not in the source.
    /// </summary>
    public class PluginRtVideoViewer : UserControl, IDisposable
    {
        public Guid ChannelId { get; private set; }

        public void Play(Guid channelId)
        {
            ChannelId = channelId;
        }

        public void Dispose()
        {
            ChannelId = Guid.Empty;
        }
    }
}
