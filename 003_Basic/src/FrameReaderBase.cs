/*
 * Runs a reconnect loop over a frame source. Run repeats TryReadFrame until the source reports end
 * of stream or an attempt requests a stop, and a Throttler spaces the attempts apart. Each attempt
 * waits with doubling backoff until the source is ready, then connects and starts receiving.
 * Afterwards it always stops receiving and clears the buffer. The base attempt logs and swallows
 * any exception. CurrentDelayMs carries over between waits and is reset to InitialDelayMs once the
 * source is ready.
 */
using System;
using System.Threading;

public class FrameReaderBase : IFrameReader
{
    protected IFrameSource FrameSource;
    protected int CurrentDelayMs = 1000;
    protected int ReconnectDelay = 15000;

    protected const int MaxDelayMs = 32000;
    protected const int InitialDelayMs = 1000;

    public void Run(IFrameSource frameSource)
    {
        this.FrameSource = frameSource;
        // Jitter added once to the throttle interval, so with the default delay the interval is
        // 15000 plus a random value starting at 500.
        int initIntervalMs = RandomSource.NextRandom(500, InitialDelayMs);

        Throttler reconnector = null;
        while (!this.FrameSource.IsEndOfStream)
        {
            if (reconnector == null)
            {
                // The first pass runs without throttling, and every later pass goes through
                // Throttle first.
                reconnector = new Throttler(ReconnectDelay + initIntervalMs);
            }
            else
            {
                reconnector.Throttle();
            }

            bool isProcessingStopRequested;
            TryReadFrame(out isProcessingStopRequested);

            if (isProcessingStopRequested)
            {
                return;
            }
        }
    }

    public virtual void TryReadFrame(out bool isStopped)
    {
        isStopped = false;
        try
        {
            try
            {
                Connect();
            }
            finally
            {
                Disconnect();
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при подключении или получнеии кадров");
        }
    }

    protected virtual void Connect()
    {
        WaitWithBackoff();

        FrameSource.Connect();
        FrameSource.StartReceiving();
    }

    protected void WaitWithBackoff()
    {
        while (!FrameSource.IsReady())
        {
            FrameSource.ClearBuffer();
            FrameSource.WaitFor(CurrentDelayMs);

            Thread.Sleep(CurrentDelayMs + RandomSource.NextRandom(50, 500));

            // Doubling stops once 32000 is reached, giving waits of 1000, 2000, 4000, 8000, 16000
            // and then 32000 on every further pass.
            if (CurrentDelayMs < MaxDelayMs)
            {
                CurrentDelayMs *= 2;
            }
        }

        CurrentDelayMs = InitialDelayMs;
    }

    protected virtual void Disconnect()
    {
        FrameSource.StopReceiving();
        FrameSource.ClearBuffer();
    }
}
