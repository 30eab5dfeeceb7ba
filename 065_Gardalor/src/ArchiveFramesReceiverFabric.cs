/// <summary>
/// Makes the receivers of archived frames (RemoteArchiveService and the client's ArchiveReceiverFactory implement
/// it; ArchiveEventsReader and the frame sources take it).
/// </summary>
public interface ArchiveFramesReceiverFabric
{
    /// <summary>
    /// A receiver of one channel's archive frames as receiverParams ask for them; it hands them to framesDistributor
    /// once Run. user null means the current client user; forceServerUrl, when set, is the server asked.
    /// </summary>
    Gardalor.Archiving.ArchiveFramesReceiverBase GetFramesReceiver(Gardalor.Archiving.ArchiveFramesReceiverParams receiverParams,
        Gardalor.Archiving.FrameCallback framesDistributor, int maxBufferedVideoFrames, Gardalor.Config.User user = null,
        string forceServerUrl = null);
}
