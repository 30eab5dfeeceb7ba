/// <summary>
/// Watches device status text for left-object and removed-object alarms, which share one polygon
/// loaded by Reset. HandleEvent reports an alarm only when its status changes to true. A removed
/// event is sent at once. A left event starts a task that asks the camera for the object's bounds
/// before notifying.
/// </summary>
class ObjectLeftAlarmSource : PolygonAreaAnalyst
{
    /// <summary>
    /// Empty until Reset runs, so HandleEvent does nothing before then. Reset swaps in a whole new
    /// list instead of changing this one.
    /// </summary>
    private System.Collections.Generic.List<AnalystBase> _cameraBuiltInAreaMonitoringAlarms = new System.Collections.Generic.List<AnalystBase>();

    public ObjectLeftAlarmSource(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, CgiCommandExecutor cgiCommandExecutor) : base(connectionParameters, cgiCommandExecutor)
    {

    }

    public override void Reset()
    {
        var alarms = new System.Collections.Generic.List<AnalystBase>();

        // Both alarms share the polygon read from the "region" field.
        var areas = LoadPolygon("get.vca.leftremove", "region");

        var leftObject = new ObjectLeftAlarm(areas);
        alarms.Add(leftObject);

        var removeObject = new ObjectRemovedAlarm(areas);
        alarms.Add(removeObject);


        _cameraBuiltInAreaMonitoringAlarms = alarms;
    }

    public override void HandleEvent(string str)
    {
        foreach (var alarm in _cameraBuiltInAreaMonitoringAlarms)
        {
            var alarmStatus = AnalystEventSource.ParseStatusFlag(str, alarm.Name);

            // The same status repeated is ignored. A change to false only records the new state.
            if (!alarm.HasState(alarmStatus))
            {
                alarm.SetState(alarmStatus);

                if (alarmStatus)
                {
                    if (alarm is ObjectLeftAlarm)
                    {
                        // The HTTP query runs off the calling thread, and the task is never
                        // awaited.
                        var task = new System.Threading.Tasks.Task(state => LeftObjectEvent(state), alarm);
                        task.Start();
                    }
                    else
                    {
                        var @event = alarm.GetAlarmEvent();
                        NotifyEventReceiver(@event);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nothing observes the task, so request and parsing failures are only logged here. A null or
    /// unmatched reply still yields the polygon event.
    /// </summary>
    private void LeftObjectEvent(object state)
    {
        try
        {
            var alarm = (ObjectLeftAlarm)state;

            var response = HttpRequestExecutor.ExecuteGetRequest(cgiExecutor, ConnectionParameters, "/vb.htm?vcaleftpoint");

            var raw = alarm.GetAlarmEvent(response);
            NotifyEventReceiver(raw);
        }
        catch (System.Exception exc)
        {
            Logger.LogException(exc, "Can not send object left event.");
        }
    }
}
