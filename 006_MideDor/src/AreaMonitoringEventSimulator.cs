/*
 * Simulates area-monitoring analytics by sending appearing, entrance, exiting, loitering and
 * intrusion events in a fixed order, with no real stream opened and no sources to clear. Events
 * are half a second apart, and each cycle ends with a two-second pause, about four seconds per
 * cycle.
 */
using System.Collections.Generic;
using System.Drawing;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.AreaMonitoring;

class AreaMonitoringEventSimulator : CameraStreamBase
{
    public AreaMonitoringEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
        // The loop condition is tested once per cycle and Thread.Sleep ignores the token, so
        // stopping waits for the current cycle's sleeps.
        while (!isRunning && !token.IsCancellationRequested)
        {
            // A fresh empty boundary is shared by the five events of one cycle.
            var boundary = new List<PointF>();
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaAppearingEvent(boundary));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaEntranceEvent(boundary));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaExitingEvent(boundary));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaLoiteringEvent(boundary));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInIntrusionDetectionEvent(boundary));
            Thread.Sleep(2 * 1000);
        }
    }
}
