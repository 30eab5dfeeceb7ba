/// <summary>
/// Runs the reconnecting loop until the archive ends: an end-of-archive exception signals the
/// receiver and stops Start, other exceptions propagate out, and CleanUp always runs.
/// </summary>
public class ArchiveEndWorker : ReconnectingWorker
{
    public override void TryReadFrame(out bool isFinished)
    {
        isFinished = false;
        try
        {
            ProcessFrames();
        }
        catch (Basic.Exceptions.EndOfArchiveException)
        {
            HandleEndOfArchive(out isFinished);
        }
        finally
        {
            // Trying to close connection even if ProcessFrames failed
            CleanUp();
        }
    }

    protected virtual void HandleEndOfArchive(out bool isFinished)
    {
        receiver.SignalEndOfArchive();
        isFinished = true;
    }
}
