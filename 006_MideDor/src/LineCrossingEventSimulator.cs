/*
 * Simulates line-crossing analytics for three object ids. Each id gets a pair of events that
 * differ only in a boolean flag, sent three seconds apart. A full cycle takes 3 × 6 s plus a 5 s
 * pause, 23 s in all.
 */
using Gardalor.Config;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Analysts.LineCrossing;
using CameraLineCrossingDetectionEvent = Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent;

public class LineCrossingEventSimulator : CameraStreamBase
{
    public LineCrossingEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        return true;
    }

    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        while (!isRunning && !token.IsCancellationRequested)
        {
            // The object id and the first and third constructor arguments step together: 1 with
            // 250, 2 with 500, 3 with 750.
            _GenerateEvent(1, 250);
            _GenerateEvent(2, 500);
            _GenerateEvent(3, 750);
            Thread.Sleep(5 * 1000);
        }
    }

    private void _GenerateEvent(int objectId, int index)
    {
        // The second and fourth arguments stay at 250 and 750 and the last two at 1000; only the
        // flag changes, from true here to false below.
        var e = new CameraLineCrossingDetectionEvent(index, 250, index, 750, objectId, true, 1000, 1000);
        SendCameraBuiltInAnalystEvent(e);
        Thread.Sleep(3 * 1000);

        e = new CameraLineCrossingDetectionEvent(index, 250, index, 750, objectId, false, 1000, 1000);
        SendCameraBuiltInAnalystEvent(e);
        Thread.Sleep(3 * 1000);
    }

}
