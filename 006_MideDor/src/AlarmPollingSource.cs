/*
 * Makes an alarm flag that clears itself. Each OnResolutionChanged call stores the current tick
 * and sets the flag when c is 1. PlaybackLoop checks every 500 ms and, once the flag has been set
 * for 5000 ms, reports c as 0 through the same override.
 */
using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;


public class AlarmPollingSource : OnvifLiveStream
{
    private const int ResetTimeoutMs = 5000;
    /// <summary>
    /// Volatile so the polling loop sees values written by OnResolutionChanged.
    /// </summary>
    private volatile int _lastChangeTick;
    private volatile bool _isActive;


    public AlarmPollingSource(ConnectionParameters conParams, SubStreamParameters subParams): base(conParams, subParams)
	{
	}


    protected override StreamProviderBase3 CreateClientOptions()
    {
        // PT14S is an ISO 8601 duration of 14 seconds.
        return new StreamProviderBase3(conParams, AllSubParams, "PT14S", true, false, true);
    }


    protected override void OnResolutionChanged(int b, int c)
    {
        _lastChangeTick = Environment.TickCount;
        _isActive = c == 1;
        // The base receives b minus one, so ResetState's 1 arrives as 0.
        b--;
        base.OnResolutionChanged(b, c);
    }


    protected override void PlaybackLoop(CancellationToken b)
    {
        while (!isRunning && !b.IsCancellationRequested && !HasConnectionFailed())
        {
            if (_isActive && TimeoutHelper.IsTimeout(_lastChangeTick, (double)ResetTimeoutMs))
                ResetState();
            Thread.Sleep(500);
        }
	}


    private void ResetState()
    {
        OnResolutionChanged(1, 0);
	}
}
