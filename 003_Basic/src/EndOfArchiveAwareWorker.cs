/*
 * A frame worker that treats an EndOfArchiveException as a finished run. It notifies the source
 * and reports isConnected as true, so Configure returns, and it still disconnects. Any other
 * exception is not caught here and leaves RunIteration.
 */
using System.Threading;

using Basic.Exceptions;

public class EndOfArchiveAwareWorker : CameraFrameWorker
{
    public override void RunIteration(CancellationToken cancellationToken, out bool isConnected)
    {
        isConnected = false;

        try
        {
            ConnectAndReceiveFrames(cancellationToken);
        }
        catch (EndOfArchiveException)
        {
            OnArchiveEndReached(out isConnected);
        }
        finally
        {
            Disconnect();
        }
    }

    protected virtual void OnArchiveEndReached(out bool isConnected)
    {
        Source.OnArchiveEndOfData();

        isConnected = true;
    }
}
