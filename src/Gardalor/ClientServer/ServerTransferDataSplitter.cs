using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The mark an archive frames stream puts after a batch of one channel's frames (each frame followed by its
    /// FrameLink): IsVideoData says whether the batch was video (true) or sound (false), null for neither; IsEndOfData
    /// that the archive ends there. ArchiveFramesSyncReader puts it in the stream, the frames receivers read it.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerTransferDataSplitter
    {
        public ServerTransferDataSplitter(Guid channelId, bool? isVideoData, bool? isEndOfData = null)
        {
            ChannelId = channelId;
            IsVideoData = isVideoData;
            IsEndOfData = isEndOfData;
        }

        public Guid ChannelId { get; private set; }

        public bool? IsVideoData { get; private set; }

        public bool? IsEndOfData { get; private set; }
    }
}
