/*
 * Switches a device alarm output by sending one HTTP GET to a CGI endpoint, with the output
 * number, status and URL-escaped credentials in the query.
 */
using Gardalor.RealTimeFrameProviding;

internal class AlarmOutCgiController : IoDeviceBase
{
  public AlarmOutCgiController(ConnectionParameters conParams)
    : base(conParams)
  {
  }

  public override void SetOutput(int output, int status)
  {
    // A null login or password is sent as an empty value.
    HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams,
      string.Format("/cgi-bin/alarmout_cgi?action=set&Output={0}&user={1}&pwd={2}&Status={3}", output, System.Uri.EscapeDataString(ConParams.Login ?? string.Empty), System.Uri.EscapeDataString(ConParams.Password ?? string.Empty), status));
  }
}
