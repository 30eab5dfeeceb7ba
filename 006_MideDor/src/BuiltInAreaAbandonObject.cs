/// <summary>
/// Two alarm types for left and removed objects. Each passes a fixed status key to AnalystBase and
/// by default builds its camera event from the polygon it was given. The left-object alarm can also
/// build its event from a device reply. A regex takes four pixel bounds from the reply, divides x
/// by 320 and y by 240, and turns them into a rectangle. If the reply is null or does not match, it
/// falls back to the configured polygon.
/// </summary>
class ObjectLeftAlarm : AnalystBase
{
    private const string Command = "object_left_alarm_status";

    public ObjectLeftAlarm(System.Collections.Generic.List<System.Drawing.PointF> area) : base(area, Command)
    {

    }

    public override Gardalor.RealTimeFrameProviding.RawEvent GetAlarmEvent() => new 
        Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInLeftObjectDetectionEvent(Polygon);

    /// <summary>
    /// Either fallback returns the polygon event, so callers always get an event. The regex skips
    /// the first two colon-separated fields, which may be negative, and captures the last four as
    /// unsigned digit runs.
    /// </summary>
    public Gardalor.RealTimeFrameProviding.RawEvent GetAlarmEvent(string objectLeftAreaCoordinatesData)
    {
        if (objectLeftAreaCoordinatesData == null)
            return GetAlarmEvent();

        var match = System.Text.RegularExpressions.Regex.Match(objectLeftAreaCoordinatesData, "OK vcaleftpoint=-?\\d+:-?\\d+:(?<left>\\d+):(?<top>\\d+):(?<right>\\d+):(?<bottom>\\d+)");
        if (!match.Success)
            return GetAlarmEvent();

        var areas = GetAreas(match);

        var objectLeftEvent = new Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInLeftObjectDetectionEvent(areas);

        return objectLeftEvent;
    }

    /// <summary>
    /// For example, left=80, top=60, right=240 and bottom=180 give corners (0.25,0.25),
    /// (0.75,0.25), (0.75,0.75) and (0.25,0.75), in the order top-left, top-right, bottom-right,
    /// bottom-left. A digit run too large for int makes int.Parse throw.
    /// </summary>
    private static System.Collections.Generic.List<System.Drawing.PointF> GetAreas(System.Text.RegularExpressions.Match match)
    {
        var left = match.Groups["left"].Value;
        var xLeft = int.Parse(left) / 320f;

        var top = match.Groups["top"].Value;
        var yTop = int.Parse(top) / 240f;

        var right = match.Groups["right"].Value;
        var xRight = int.Parse(right) / 320f;

        var bottom = match.Groups["bottom"].Value;
        var yBottom = int.Parse(bottom) / 240f;

        var areas = new System.Collections.Generic.List<System.Drawing.PointF>()
        {
              new System.Drawing.PointF(xLeft,yTop),
              new System.Drawing.PointF(xRight,yTop),
              new System.Drawing.PointF(xRight,yBottom),
              new System.Drawing.PointF(xLeft,yBottom),
        };

        return areas;
    }
}

/// <summary>
/// Has no coordinate variant, so its event always carries the configured polygon.
/// </summary>
class ObjectRemovedAlarm : AnalystBase
{
    private const string Command = "object_remove_alarm_status";

    public ObjectRemovedAlarm(System.Collections.Generic.List<System.Drawing.PointF> area) : base(area, Command)
    {

    }

    public override Gardalor.RealTimeFrameProviding.RawEvent GetAlarmEvent() => new
        Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInRemovedObjectDetectionEvent(Polygon);
}
