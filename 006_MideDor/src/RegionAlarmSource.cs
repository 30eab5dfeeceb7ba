/// <summary>
/// Tracks entrance, exit and loitering alarms, each with a polygon from its own query in Reset.
/// HandleEvent checks every alarm against the status text and notifies at once when that alarm's
/// status changes to true.
/// </summary>
class RegionAlarmSource : PolygonAreaAnalyst
{
    private System.Collections.Generic.List<AnalystBase> _cameraBuiltInAreaMonitoringAlarms = new System.Collections.Generic.List<AnalystBase>();

    public RegionAlarmSource(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, CgiCommandExecutor cgiCommandExecutor) : base(connectionParameters, cgiCommandExecutor)
    {

    }

    public override void Reset()
    {
        // The new list is assigned only at the end. If any LoadPolygon call throws, the previous
        // alarms stay active.
        var cameraBuiltInAreaMonitoringAlarms = new System.Collections.Generic.List<AnalystBase>();


        var regionEntranceArea = LoadPolygon("get.vca.regionentrance", "region_entrance");
        var regionEntranceAlarmBase = new RegionEntranceAlarm(regionEntranceArea);
        cameraBuiltInAreaMonitoringAlarms.Add(regionEntranceAlarmBase);

        var regionExitArea = LoadPolygon("get.vca.regionexit", "region_exit");
        var regionExitingAlarmBase = new RegionExitAlarm(regionExitArea);
        cameraBuiltInAreaMonitoringAlarms.Add(regionExitingAlarmBase);

        var loiteringArea = LoadPolygon("get.vca.loitering", "loitering");
        var loiteringAlarm = new LoiteringAlarm(loiteringArea);
        cameraBuiltInAreaMonitoringAlarms.Add(loiteringAlarm);


        _cameraBuiltInAreaMonitoringAlarms = cameraBuiltInAreaMonitoringAlarms;
    }

    public override void HandleEvent(string str)
    {
        foreach (var alarm in _cameraBuiltInAreaMonitoringAlarms)
        {
            var alarmStatus = AnalystEventSource.ParseStatusFlag(str, alarm.Name);

            // Reports only a change to true. A change to false updates the stored state without
            // sending an event.
            if (!alarm.HasState(alarmStatus))
            {
                alarm.SetState(alarmStatus);

                if (alarmStatus)
                {
                    var @event = alarm.GetAlarmEvent();
                    NotifyEventReceiver(@event);
                }
            }
        }
    }
}
