/*
 * Drives an IWorker frame source in a retry loop. RunWorker stores the source and keeps calling
 * ReceiveFrames until cancellation or until the source reports running. ReceiveFrames waits for
 * the source with doubling delays, resumes and runs it, and then always cancels and pauses it.
 * Exceptions are logged and swallowed so the loop tries again, and a true isStreamStoppedEarlier
 * from an override ends it. frameSource is set only by RunWorker, so the other methods need it to
 * run first.
 */
using System;
using System.Threading;
using Basic.Threads;
using Basic.Helpers;
using Basic.Exceptions;

/// <summary>
///     Класс получения кадров из источника с повторным подключением
/// </summary>
public class StreamFrameReceiver : IWorkerRunner
{
    protected IWorker frameSource;

    protected const int TimeBeforeMainUnlicensed = 1000;
    protected const int MaxReconnectDelay = 32000;

    /// <summary>
    /// Doubles after each failed TryWait while under 32000 ms (1000, 2000, 4000, 8000, 16000,
    /// 32000), then stays there; it is reset to 1000 when the wait loop ends.
    /// </summary>
    protected int reconnectDelay = TimeBeforeMainUnlicensed;
    /// <summary>
    /// Added to a random delay drawn with bounds 500 and 1000 to give the timer period, e.g. 15000
    /// + 700 = 15700; ShortRetryFrameReader lowers it to 1000.
    /// </summary>
    protected int requestTimeout = 15000;

    /// <summary>
    /// Метод принимает источник кадров и получает из него кадры, пока работа не отменена
    /// </summary>
    public void RunWorker(IWorker worker, CancellationToken cancellationToken)
    {
        frameSource = worker;

        var retryDelay = RandomHelper.Next(500, TimeBeforeMainUnlicensed);
        ReceiveTimeoutTimer retryTimer = null;

        while (!cancellationToken.IsCancellationRequested && !frameSource.IsRunning)
        {
            // The first pass only creates the timer; every later pass waits on it before receiving
            // again.
            if (retryTimer == null)
            {
                retryTimer = new ReceiveTimeoutTimer(requestTimeout + retryDelay);
            }
            else
            {
                retryTimer.Wait();
            }
            bool isStreamStoppedEarlier;
            ReceiveFrames(cancellationToken, out isStreamStoppedEarlier);

            if (isStreamStoppedEarlier)
                return;
        }
    }

    /// <summary>
    /// Метод запуска и подключения к получению 
    /// </summary>
    public virtual void ReceiveFrames(
        CancellationToken cancellationToken, out bool isStreamStoppedEarlier)
    {
        isStreamStoppedEarlier = false;
        try
        {
            try
            {
                ConnectAndReceive(cancellationToken);
            }
            finally
            {
                // Runs before the outer catch logs, so the source is cancelled and paused even
                // when connecting or running throws.
                AfterDisconnectedAction();
            }
        }
        catch (Exception exep)
        {
            LogHelper.LogException(exep, "Error connected or receiving frames");
        }
    }

    protected virtual void ConnectAndReceive(CancellationToken cancellationToken)
    {
        ReconnectWithBackoff( cancellationToken );

        frameSource.Resume();

        frameSource.Run(cancellationToken);
    }

    protected void ReconnectWithBackoff(CancellationToken cancellationToken)
    {
        // Cancellation also ends this loop, so Resume and Run below are still reached in that
        // case.
        while (!cancellationToken.IsCancellationRequested && !frameSource.TryWait(cancellationToken))
        {
            frameSource.Pause();
            frameSource.SetPriority(reconnectDelay);

            Thread.Sleep(reconnectDelay + RandomHelper.Next(50, 500));

            if (reconnectDelay < MaxReconnectDelay)
            {
                reconnectDelay *= 2;
            }
        }

        reconnectDelay = TimeBeforeMainUnlicensed;
    }

    /// <summary>
    /// Метод, вызываемый после того, как задача была обработана, при этом не важно в штатном или аварийном режиме
    /// </summary>
    protected virtual void AfterDisconnectedAction()
    {
        frameSource.Cancel();
        frameSource.Pause();
    }

}
