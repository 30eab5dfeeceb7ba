/// <summary>
/// Bundles four cgi strings for one alarm-output API: the key read to query output state, the
/// assignment prefix a caller completes with a value, and the set and get command names. The
/// private constructor leaves the two static fields as the only built sets.
/// </summary>
internal struct AlarmOutputKeys
{
  public readonly string EventName;
  public readonly string SetPrefix;
  public readonly string SetCommand;
  public readonly string GetCommand;

  #region ================================================================================================

  private AlarmOutputKeys(string eventName, string setPrefix, string setCommand, string getCommand)
  {
    SetPrefix = setPrefix;
    EventName = eventName;

    SetCommand = setCommand;
    GetCommand = getCommand;
  }

  public static readonly AlarmOutputKeys ModernAlarmOutput =
    new AlarmOutputKeys("event.alarm.output.status", "event.alarm.output.mode=", "set?", "get?");

  public static readonly AlarmOutputKeys CameraAlarmOutput =
    new AlarmOutputKeys("ipcam.event.sink.alarm_out.1.enable", "ipcam.event.sink.alarm_out.1.enable=", "camset?", "camget?");

  #endregion
}
