/// <summary>
/// Provides real-time external device data stream for an IP camera
/// </summary>
public class AlarmInputMonitor : CameraEventMonitor
{
    private const string ALARM_IN = "Alarm_in";
    private const int GENERAL_DATA_SOURCE_ID = 0;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="AlarmInputMonitor"/> class
    /// </summary>
    /// <param name="conParams">The camera connection parameters</param>
    /// <param name="subParams">The substream parameters</param>
    public AlarmInputMonitor(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Value of this key in the camera's event-info response that the base polling loop passes to
    /// HandleEventValue.
    /// </summary>
    protected override string EventKey => ALARM_IN;

    protected override void HandleEventValue(string value)
    {
        AddAlarmInput(value);
    }

    /// <summary>
    /// Processes the alarm input event and notifies consumers
    /// </summary>
    /// <param name="alarmInputStr">Alarm-input event data</param>
    void AddAlarmInput(string alarmInputStr)
    {
        // An integer value is forwarded as the alarm state under source id 0; anything else is
        // only logged, and no notification is sent.
        if (int.TryParse(alarmInputStr, out var alarmInput))
        {
            OnInputSignalLevelChanged(GENERAL_DATA_SOURCE_ID, alarmInput);
        }
        else
        {
            Logger.Log("419D2580-A791-4058-88CB-F9FFBEDE653C");
        }
    }

    /// <summary>
    /// There is nothing to release here; polling ends when the base loop's token is cancelled.
    /// </summary>
    protected override void ClearSources()
    {
    }
}
