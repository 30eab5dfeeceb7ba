/*
 * Keeps a camera connection going: Configure calls RunIteration again and again, paced by a
 * Throttle, until the token is cancelled or the source reports that it has started. Each iteration
 * waits with exponential backoff until the source can connect, then runs its working cycle, and
 * always disconnects afterwards, logging any failure. CurrentRetryDelay is state shared across
 * backoff rounds and is reset once waiting ends.
 */
using System;
using System.Threading;

public class CameraFrameWorker : StreamState
{
    protected CameraConnection Source;

    protected const int MinRetryDelay = 1000;
    protected const int MaxRetryDelay = 32000;

    public void Configure(
        CameraConnection cameraService,
        CancellationToken cancellationToken
    )
    {
        this.Source = cameraService;

        var genDelay = ThreadSafeRandom.GetRandom(500, MinRetryDelay);

        Throttle timer = null;

        while (
            !cancellationToken.IsCancellationRequested &&
            !Source.IsStarted
        )
        {
            // The first pass only creates the throttle, with a period of InitialRetryDelay plus
            // genDelay. Later passes wait on it before they retry.
            if (null == timer)
            {
                timer = new Throttle(
                    System.Convert.ToInt32(InitialRetryDelay + genDelay)
                );
            }
            else
            {
                timer.WaitIfNeeded();
            }

            bool isConnected;
            // The base RunIteration never sets isConnected to true, so with it this loop ends only
            // on cancellation or Source.IsStarted. Subclasses can return early by setting the
            // flag.
            RunIteration(cancellationToken, out isConnected);
            if (isConnected)
            {
                return;
            }
        }
    }

    public virtual void RunIteration(
        CancellationToken cancellationToken,
        out bool isConnected
    )
    {
        isConnected = false;

        try
        {
            try
            {
                ConnectAndReceiveFrames(cancellationToken);
            }
            finally
            {
                Disconnect();
            }
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(
                ex,
                "Ошибка при подключении или получнеии кадров"
            );
        }
    }

    protected virtual void ConnectAndReceiveFrames(CancellationToken cancellationToken)
    {
        WaitWithBackoff(cancellationToken);

        Source.HandleConnected();

        Source.WorkingCycle(cancellationToken);
    }

    protected void WaitWithBackoff(CancellationToken cancellationToken)
    {
        while (
            !cancellationToken.IsCancellationRequested &&
            !Source.CheckCanConnect(cancellationToken)
        )
        {
            Source.HandleConnectionLost();

            Source.OnReconnectingInSec(CurrentRetryDelay / 1000);

            System.Threading.Thread.Sleep(CurrentRetryDelay + ThreadSafeRandom.GetRandom(50, 500));
            // The delay goes 1000, 2000, 4000 and so on up to 32000, then stays there.
            // OnReconnectingInSec gets whole seconds, so it receives 1, then 2, and so on.
            if (CurrentRetryDelay < MaxRetryDelay)
            {
                CurrentRetryDelay *= 2;
            }
        }

        // This line is reached on success or on cancellation, so the next outage starts again from
        // one second.
        CurrentRetryDelay = MinRetryDelay;
    }

    protected virtual void Disconnect()
    {
        Source.HandleDisconnected();

        Source.HandleConnectionLost();
    }

    protected int CurrentRetryDelay = MinRetryDelay;

    protected int InitialRetryDelay = 15000;
}
