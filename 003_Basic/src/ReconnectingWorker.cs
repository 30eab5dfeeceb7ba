/*
 * Runs a receiver in a retry loop: Start repeats TryReadFrame until the receiver reports stopped
 * or an attempt reports it finished. Each attempt waits with a doubling delay until connected,
 * then opens the connection and streams. It always closes and resets afterwards, and errors are
 * logged so the loop can retry.
 */
using System;
using System.Threading;

public class ReconnectingWorker : IWorker
{
    protected IReceiverControl receiver;
    protected int currentRetryDelay = 1000;
    protected const int InitialRetryDelay = 1000;
    protected int retryDelay = 15000;
    protected const int MaxRetryDelay = 32000;

    public void Start(IReceiverControl receiverControl)
    {
        receiver = receiverControl;
        const int minJitter = 500;
        var jitter = RandomHelper.NextInRange(
            minJitter, InitialRetryDelay);
        DelayTimer timer = null;
        while (!receiver.IsStopped)
        {
            // The first pass runs at once, and later passes call Wait on the timer built from
            // retryDelay plus jitter, for example 15000 + 700.
            if (timer==null)
            {
                timer = new DelayTimer(retryDelay + jitter);
            }
            else
            {
                timer.Wait();
            }

            bool finished;
            TryReadFrame(out finished);
            if (finished)
            {
                return;
            }
        }
    }

    public virtual void TryReadFrame(out bool isFinished)
    {
        isFinished = false;
        try
        {
            try
            {
                ProcessFrames();
            }
            finally
            {
                CleanUp();
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e,
                                                                           "Ошибка при подключении или получнеии кадров");
        }
    }

    protected virtual void ProcessFrames()
    {
        WaitForConnection();
        receiver.OpenConnection();
        receiver.StartStreaming();
    }

    protected void WaitForConnection()
    {
        while (!receiver.IsConnected())
        {
            receiver.ResetState();
            receiver.SetTimeout(currentRetryDelay);
            Thread.Sleep(currentRetryDelay +
                         RandomHelper.NextInRange(50, 500));
            // The delay doubles through 1000, 2000, 4000 and so on up to 32000, then stays at
            // 32000, and a successful connection resets it to 1000.
            if (currentRetryDelay < MaxRetryDelay)
            {
                currentRetryDelay *= 2;
            }
        }

        currentRetryDelay = InitialRetryDelay;
    }

    protected virtual void CleanUp()
    {
        receiver.CloseConnection();
        receiver.ResetState();
    }
}
