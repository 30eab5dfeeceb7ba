/*
 * Reads an archive once per attempt. An end-of-archive exception marks the source finished and
 * requests a stop, any other exception propagates unlike in the base reader, and Disconnect runs
 * either way.
 */
using Basic.Exceptions;

public class ArchiveFrameReader : FrameReaderBase
{
    public override void TryReadFrame(out bool isStopped)
    {
        isStopped = false;
        try
        {
            Connect();
        }
        catch (EndOfArchiveException)
        {
            OnEndOfArchive(out isStopped);
        }
        finally
        {
            Disconnect();
        }
    }

    protected virtual void OnEndOfArchive(out bool isStopped)
    {
        FrameSource.MarkEndOfArchive();
        isStopped = true;
    }
}
