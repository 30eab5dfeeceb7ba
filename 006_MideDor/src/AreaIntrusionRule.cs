/*
 * Turns the camera's intrusion-detection rule events into entrance or exit events that carry the
 * polygon of the area that fired. LoadAreas fetches the area list with a GET request, keeps only
 * enabled areas and caches their points by area id, scaled to fractions. ProcessEventInternal
 * reads IsInside and AreaIndex from the event's Data items and looks up the cached polygon,
 * reloading the cache once if the index is unknown. LoadAreas must run before the first event,
 * since the cache is not created until then.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;
using Newtonsoft.Json;
using MideDor.DevCon.Uniview.Models.UniviewCam.Analysts.CommonDto.JsonResponse;

internal class AreaIntrusionRule : RuleAnalystBase
{
    /// <summary>
    /// Polygon points of enabled areas, keyed by the area id the camera reports.
    /// </summary>
    private Dictionary<int, List<PointF>> _areasPoints;

    public AreaIntrusionRule(
        ConnectionParameters connectionParameters,
        CgiCommandExecutor cgiCommandExecutor)
        : base(connectionParameters, cgiCommandExecutor)
    {
    }

    protected override string RuleName => "MyFieldDetectorRule";

    public override void LoadAreas()
    {
        // A new dictionary on each call, so areas disabled or removed on the camera since the last
        // load disappear from the cache.
        _areasPoints = new Dictionary<int, List<PointF>>();

        var response = HttpRequestExecutor.ExecuteGetRequest(
            CgiCommandExecutor,
            ConnectionParameters,
            "/LAPI/V1.0/Channels/0/Smart/IntrusionDetection/Areas");

        var polygonsResponse = JsonConvert.DeserializeObject
            <UniviewApiJson<AreaListResponse>>(response);

        foreach (var polygonsInfo in polygonsResponse.Response.Data.AreaList)
        {
            var isEnabled = polygonsInfo.Enabled;
            if (isEnabled)
            {
                var polygonNumber = polygonsInfo.Id;
                var polygonsPoints = GetPolygonsFromUniviewPoints(polygonsInfo.PointList);

                // Add throws if the response lists two enabled areas with the same id.
                _areasPoints.Add(polygonNumber, polygonsPoints);
            }
        }
    }

    protected override RawEvent ProcessEventInternal(RuleEventMessage eventInfo)
    {

        // по парам Область - Тип срабатывания
        var isEnteringStr = eventInfo.Data.FirstOrDefault(dataItem => dataItem.Name.ToLower() == "isinside")?.Value?.ToLower();
        // Null when no item named isinside (compared case-insensitively) exists or its value is
        // null.
        if (isEnteringStr == null)
        {
            throw new ArgumentException("Can't get IsInside parameter for area intrusion detection");
        }

        // Any other value after lowercasing, such as "false" or "1", is treated as exiting.
        var isEntering = isEnteringStr == "true";

        var areaIndexParam = eventInfo.Data.FirstOrDefault(dataItem => dataItem.Name.ToLower() == "areaindex");
        var areaIndexStr = areaIndexParam?.Value;
        if (!int.TryParse(areaIndexStr, out var activePolygonNumber))
        {
            throw new ArgumentException("Can't get AreaIndex parameter for area intrusion detection");
        }

        var polygonFound = _areasPoints.TryGetValue(activePolygonNumber, out var polygonPoints);
        if (!polygonFound)
        {
            // перезагрузка
            LoadAreas();
            // After the reload the indexer throws KeyNotFoundException if the area is still absent
            // or disabled.
            polygonPoints = _areasPoints[activePolygonNumber];
        }

        CameraBuiltInIntrusionDetectionEvent resultEvent;
        if (isEntering)
        {
            resultEvent = new CameraBuiltInAreaEntranceEvent(polygonPoints);
        }
        else
        {
            resultEvent = new CameraBuiltInAreaExitingEvent(polygonPoints);
        }

        return resultEvent;
    }

    /// <summary>
    ///     Создание коллекции точек полигона зоны
    /// </summary>
    /// <param name="univiewPoints">Точки на камере</param>
    /// <returns>Коллекция сконвертированных точек</returns>
    private static List<PointF> GetPolygonsFromUniviewPoints(IEnumerable<AreaPoint> univiewPoints)
    {
        var polygonsPoints = univiewPoints
            .Select(areaPoint =>
            {
                // Camera coordinates are integers scaled by 10000, so 5000 becomes 0.5f; the float
                // divisor avoids integer division.
                var x = areaPoint.X / 10000f;
                var y = areaPoint.Y / 10000f;
                return new PointF(x, y);
            })
            .ToList();
        return polygonsPoints;
    }
}
