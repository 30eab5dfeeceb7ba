/*
 * Turns camera rule events into line-crossing events by matching the event's line index against
 * line geometry read from the camera. LoadAreas fetches the configured lines over HTTP and caches
 * only the enabled ones. ProcessEventInternal, reached through the base class's rule filter, looks
 * up the cached line and builds the event from its endpoints. LoadAreas must run before the first
 * event, because the cache starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LineCrossing;
using CameraLineCrossingDetectionEvent = Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent;

internal class LineCrossingAnalyst2 : RuleAnalystBase
{
    private List<LineInfo> _crossingLines;

    public LineCrossingAnalyst2(ConnectionParameters connectionParameters, CgiCommandExecutor cgiCommandExecutor)
        : base(connectionParameters, cgiCommandExecutor)
    {
    }

    protected override string RuleName
    {
        get { return "MyLineDetectorRule"; }
    }

    public override void LoadAreas()
    {
        string responseText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConnectionParameters, "/LAPI/V1.0/Channels/0/Smart/CrossLineDetection/Areas");
        var response = Newtonsoft.Json.JsonConvert.DeserializeObject<MideDor.DevCon.Uniview.Models.UniviewCam.Analysts.CommonDto.JsonResponse.UniviewApiJson<LineCrossingConfig>>(responseText);
        // Disabled lines are dropped here, so an event that names a disabled line is treated as
        // unknown and causes a reload.
        _crossingLines = response.Response.Data.LineInfoList.Where(line => line.IsEnabled).ToList();
    }

    protected override RawEvent ProcessEventInternal(RuleEventMessage eventInfo)
    {
        int lineIndex;
        var eventDataItem = eventInfo.Data.FirstOrDefault(dataItem => dataItem.Name.ToLower() == "lineindex");
        string lineIndexString = eventDataItem?.Value;

        if (!int.TryParse(lineIndexString, out lineIndex))
        {
            throw new ArgumentException("Can't get LineIndex for line crossing detection");
        }
        // On a miss the cache is refreshed once; if the index is still absent, First throws
        // InvalidOperationException.
        var configLineInfo = _crossingLines.FirstOrDefault(line => line.Id == lineIndex);
        if (configLineInfo == null)
        {
            LoadAreas();
            configLineInfo = _crossingLines.First(line => line.Id == lineIndex);
        }
        var basicLineCrossingDetectionEvent = new CameraLineCrossingDetectionEvent(configLineInfo.StartPoint.X, configLineInfo.StartPoint.Y, configLineInfo.EndPoint.X,
            configLineInfo.EndPoint.Y, configLineInfo.Id, true, 10000, 10000);

        return basicLineCrossingDetectionEvent;
    }
}
