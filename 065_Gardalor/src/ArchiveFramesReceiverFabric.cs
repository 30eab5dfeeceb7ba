/// <summary>
/// Makes the receivers of archived frames (RemoteArchiveService and the client's ArchiveReceiverFactory implement
/// it; ArchiveEventsReader and the frame sources take it). Its members come in with the receiver types they name.
/// </summary>
public interface ArchiveFramesReceiverFabric
{
}
