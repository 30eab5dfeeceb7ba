/// <summary>
/// A source that feeds a frame queue from a channel (ArchiveFramesProvider for live frames, ArchiveFramesProvider2
/// for archive playback); disposing it stops frames entering the queue.
/// </summary>
public interface IFrameSink : System.IDisposable
{
}
