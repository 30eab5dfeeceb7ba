/// <summary>
/// Three area alarms, for entrance, exit and loitering. Each binds its own status key to
/// AnalystBase and reports a camera built-in area event carrying the polygon it was constructed
/// with. They differ only in key and event type. RegionAlarmSource builds one of each, with its own
/// polygon, on every Reset.
/// </summary>
sealed class RegionEntranceAlarm : AnalystBase
{
    private const string Command = "region_entrance_alarm_status";

    public RegionEntranceAlarm(System.Collections.Generic.List<System.Drawing.PointF> area) :
            base(area, Command)
    {

    }

    public override Gardalor.RealTimeFrameProviding.RawEvent GetAlarmEvent()
        => new Basic.Device.Analysts.AreaMonitoring.CameraBuiltInAreaEntranceEvent(Polygon);
}

sealed class RegionExitAlarm : AnalystBase
{
    private const string Command = "region_exit_alarm_status";

    public RegionExitAlarm(System.Collections.Generic.List<System.Drawing.PointF> area) :
            base(area, Command)
    {

    }

    public override Gardalor.RealTimeFrameProviding.RawEvent GetAlarmEvent()
        => new Basic.Device.Analysts.AreaMonitoring.CameraBuiltInAreaExitingEvent(Polygon);
}
sealed class LoiteringAlarm : AnalystBase
{
    /// <summary>
    /// The key passed to the base keeps the "entrance" wording even though this class reports
    /// loitering events.
    /// </summary>
    private const string Command = "loitering_entrance_alarm_status";

    public LoiteringAlarm(System.Collections.Generic.List<System.Drawing.PointF> area) :
            base(area, Command)
    {

    }

    public override Gardalor.RealTimeFrameProviding.RawEvent GetAlarmEvent()
        => new Basic.Device.Analysts.AreaMonitoring.CameraBuiltInAreaLoiteringEvent(Polygon);
}
