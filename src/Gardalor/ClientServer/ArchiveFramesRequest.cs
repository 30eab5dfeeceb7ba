using System;
using Gardalor.Archiving;
using Gardalor.NewArchive;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request for one channel's archive frames (RemoteArchiveFramesReceiver sends it,
    /// ArchiveFramesRequestProcessor answers it with a stream of frames, their links and splitters).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveFramesRequest : ServerRequest
    {
        public ArchiveFramesRequest(string serverUrl, ArchiveFramesReceiverParams receiverParams, int maxBufferedVideoFrames,
            AuthInfo authInfo, ArchiveTypes archiveType)
            : base(serverUrl, authInfo)
        {
            ReceiverParams = receiverParams;
            ChannelId = receiverParams.ChannelId;
            MaxBufferedVideoFrames = maxBufferedVideoFrames;
            ArchiveType = archiveType;
        }

        public ArchiveFramesReceiverParams ReceiverParams { get; private set; }

        public int MaxBufferedVideoFrames { get; private set; }

        public ArchiveTypes ArchiveType { get; private set; }
    }
}
