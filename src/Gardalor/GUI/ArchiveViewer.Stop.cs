using System;

namespace Gardalor.GUI
{
    public partial class ArchiveViewer
    {
        /// <summary>Stops the viewer's playback (the bridge's monitor before it goes back to live video): it leaves the channel.</summary>
        public void StopAction(bool clear)
        {
            ChannelId = Guid.Empty;
        }
    }
}
