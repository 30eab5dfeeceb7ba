/*
 * Raises a person detection event when the human alarm flag in polled status text turns from off
 * to on. Repeated on statuses and off transitions send nothing, and Reset clears the remembered
 * flag so the next on status fires again.
 */
#region Person detection

internal class PersonDetectionAnalyst
        : AnalystEventSource
{
    private bool _isCurrentEventStatusOn;

    public override void Reset()
    {
        _isCurrentEventStatusOn = false;
    }

    public override void HandleEvent(string eventData)
    {
        bool isAlarmStateOn = ParseStatusFlag(
                eventData,
                "human_alarm_status");

        if (isAlarmStateOn == _isCurrentEventStatusOn)
        {
            return;
        }

        _isCurrentEventStatusOn = isAlarmStateOn;

        if (isAlarmStateOn)
        {
            Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPersonDetectionEvent eventArgs =
                    new Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPersonDetectionEvent();

            NotifyEventReceiver(eventArgs);
        }
    }
}

#endregion
