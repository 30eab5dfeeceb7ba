/*
 * Hands out shared-memory frame writers as decoding systems and counts how many are still running,
 * so that Dispose can wait for them to stop. Each created writer increments the count. Its Stopped
 * event decrements the count and signals an auto-reset event that wakes the waiting Dispose.
 */
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.Util;
using System;
using System.Threading;

internal class SharedMemoryDecodingSystemFactory : IDisposable, IDecodingSystemFactory
{
    public IFrameDecodingSystem CreateDecodingSystem(ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode, IFrameSubscriber subscriber)
    {
        var frameWriter = new SharedMemoryFrameWriter(streamType, srcId, maxRawFramesInQueue, rotationMode);
        // Interlocked keeps the count exact when creation and Stopped handling run on different
        // threads.
        Interlocked.Increment(ref _activeSystemsCount);
        frameWriter.Stopped += OnDecodingSystemStopped;
        return frameWriter;
    }

    public void Dispose()
    {
        int startTime = Environment.TickCount;
        while (_activeSystemsCount != 0)
        {
            // Gives up once StopTimeoutMs (5000 ms) has passed since startTime, logging a warning
            // and leaving any remaining writers running.
            if (FrameRateHelper.CheckForchangeValueHasPassedTimeout(startTime, StopTimeoutMs))
            {
                ErrorLogger.Warning("Не дождались завершения всех систем декодирования через разделяемую память");
                return;
            }
            // Pumps pending dispatcher events on the calling thread, then waits at most 100 ms for
            // a stop signal before checking the count again; with two writers running and one
            // stopping, the count drops to 1 and the loop keeps waiting.
            DispatcherHelper.DoEvents();
            _systemStoppedEvent.WaitOne(100);
        }
    }

    private void OnDecodingSystemStopped(object sender, EventArgs e)
    {
        Interlocked.Decrement(ref _activeSystemsCount);
        _systemStoppedEvent.Set();
    }

    private const double StopTimeoutMs = 5000d;
    private int _activeSystemsCount;
    private readonly AutoResetEvent _systemStoppedEvent = new AutoResetEvent(false);
}
