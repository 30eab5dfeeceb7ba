/*
 * Plugs ISAPI specifics into the base alert stream: the connection helper made in the constructor
 * supplies the root used both for the alert stream path and for each detection helper, so the two
 * always share one root.
 */
using System;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;
using MideDor.DevCon.PSIA;
using MideDor.DevCon.VeldeDor.Models;
using MideDor.DevCon.PSIA.Detection;

internal class AlertStreamService : AlertStreamBase
{
    public AlertStreamService(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        isapiConnection = new IsapiConnectionHelper(conParams, null);
    }

    protected override PSIA_DetectionHelper CreateDetectionHelper(string uri)
    {
        return new IsapiDetectionHelper(ConParams, _RegisterDetection, _ResetDetection, uri, isapiConnection.IsapiRoot);
    }

    protected override string GetAlertStreamPath()
    {
        return String.Format("/{0}/Event/notification/alertStream", isapiConnection.IsapiRoot);
    }
}
