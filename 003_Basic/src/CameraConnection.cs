using System.Threading;

/// <summary>
/// A camera stream as its worker state (CameraFrameWorker and the states derived from it) drives it: connect,
/// receive, report the connection's changes, stop.
/// </summary>
public interface CameraConnection
{
    /// <summary>The stream is being stopped.</summary>
    bool IsStarted { get; }

    bool CheckCanConnect(CancellationToken token);

    void HandleConnected();

    void WorkingCycle(CancellationToken token);

    void HandleDisconnected();

    void HandleConnectionLost();

    void OnReconnectingInSec(int seconds);

    void OnArchiveEndOfData();
}
