/*
 * Simulates left-object and removed-object analytics as a pair of events half a second apart,
 * repeated every two and a half seconds, with no real stream behind it.
 */
using System.Collections.Generic;
using System.Drawing;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.LeftAndRemovedObjects;

class LeftObjectEventSimulator : CameraStreamBase
{
    public LeftObjectEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
            // Both events of a cycle share one new empty boundary list, and the condition above is
            // checked only after the 2.5 s of sleeps.
            var boundary = new List<PointF>();

            SendCameraBuiltInAnalystEvent(new CameraBuiltInLeftObjectDetectionEvent(boundary));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInRemovedObjectDetectionEvent(boundary));
            Thread.Sleep(2 * 1000);
        }
    }
}
