/*
 * Specialises the PSIA detection stream for ISAPI devices. The connection helper built in the
 * constructor supplies the path prefix for both the alert stream path and each detection helper,
 * which reports motion rectangles and motion stop.
 */
using System;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;
using MideDor.DevCon.PSIA.Detection;

internal class AlarmEventStream : PsiaDetectionStream
{
    public AlarmEventStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        connectionHelper = new IsapiSourceBase(conParams);
    }

    protected override PSIA_DetectionHelper CreateDetectionHelper(string relUri)
    {
        return new IsapiDetectionHelper(ConParams, new Action<Rect[]>(OnMotionDetected), new Action(OnMotionStopped), relUri, connectionHelper.PathPrefix);
    }

    protected override string GetAlertStreamPath()
    {
        // For example, a prefix of ISAPI gives /ISAPI/Event/notification/alertStream.
        return string.Format("/{0}/Event/notification/alertStream", connectionHelper.PathPrefix);
    }
}
