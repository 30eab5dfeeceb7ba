/*
 * Builds the device's time zone as a fixed UTC offset, taken from the timezone id in the device's
 * datetime configuration page. GetTimeZone fetches the page, ParseTimeZoneId extracts and
 * range-checks the id, and GetOffset turns it into hours and minutes. Any parsing failure is
 * logged and falls back to the local time zone.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

internal class DeviceTimeZoneReader
{
  /// <summary>
  /// The id must be digits followed by a carriage return or line feed, so an id at the very end of
  /// the text without a line break does not match.
  /// </summary>
  private static readonly Regex TimeZoneRegex = new Regex("timezone=(?<timezoneid>\\d+)[\\r\\n]");
  private readonly ConnectionParameters _connectionParameters;
  /// <summary>
  /// Hour offsets indexed by id minus one; its 94 entries cover exactly the ids 1 to 94 that
  /// ParseTimeZoneId accepts.
  /// </summary>
  private readonly int[] _timeZoneHours = new int[94]{ -12, -11, -10, -9, -8, -8, -7, -7, -7, -6, -6, -6, -6, -5, -5, -5, -4, -4, -4, -4, -3, -3, -3, -3, -3, -2, -1, -1, 0, 0, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 3, 2, 1, 2, 3, 4, 4, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 5, 6, 7, 6, 8, 7, 8, 8, 9, 8, 8, 10, 9, 9, 9, 9, 10, 10, 11, 10, 10, 12, 12, 12, 13, -4, 11, 0, 8, -4, -4, -3, -3, 2, 2, 4 };

  public DeviceTimeZoneReader(ConnectionParameters connectionParameters)
  {
    this._connectionParameters = connectionParameters;
  }

  public TimeZoneInfo GetTimeZone()
  {
    string dateTimeConfig = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutorFactory.Create(), this._connectionParameters, "/config/datetime.cgi");
    int timeZoneId = DeviceTimeZoneReader.ParseTimeZoneId(dateTimeConfig);
    if (timeZoneId == -1)
      return TimeZoneInfo.Local;
    TimeSpan offset = this.GetOffset(timeZoneId);
    // The custom zone has no adjustment rules, so its offset stays the same all year.
    return TimeZoneInfo.CreateCustomTimeZone("DLink Time Zone", offset, string.Empty, string.Empty);
  }

  private static int ParseTimeZoneId(string dateTimeConfig)
  {
    Match match = DeviceTimeZoneReader.TimeZoneRegex.Match(dateTimeConfig);
    if (!match.Success)
    {
      Logger.LogError("Wrong format of device time zone. Local time zone will be used.");
      return -1;
    }
    string idText = match.Groups["timezoneid"].Value;
    int result;
    if (!int.TryParse(idText, out result))
    {
      Logger.LogError(string.Format("Time zone id is not a number ({0}). Local time zone will be used.", (object) idText));
      return -1;
    }
    if (result > 94 || result < 1)
    {
      Logger.LogError(string.Format("Time zone id is not supported ({0}). Local time zone will be used.", (object) result));
      return -1;
    }
    return result;
  }

  private TimeSpan GetOffset(int timeZoneId)
  {
    int hours = this._timeZoneHours[timeZoneId - 1];
    int minutes = 0;
    switch (timeZoneId)
    {
      case 21:
      case 50:
      case 54:
      case 57:
      case 58:
      case 62:
      case 73:
      case 74:
      case 84:
        minutes = 30;
        break;
      case 59:
        minutes = 45;
        break;
    }
    // Minutes take the sign of the hours, so an entry of -3 with 30 minutes gives -3:30 rather
    // than -2:30.
    return new TimeSpan(hours, hours < 0 ? -minutes : minutes, 0);
  }
}
