using Gardalor.RealTimeFrameProviding;

internal class AlarmOutputController : IoDeviceBase
{
  public AlarmOutputController(ConnectionParameters conParams)
    : base(conParams)
  {
  }

  public override void SetAlarmOutput(int output, int status)
  {
    HttpRequestExecutor.ExecuteGetRequest(Transport, ConParams,
      string.Format("/cgi-bin/alarmout_cgi?action=set&Output={0}&user={1}&pwd={2}&Status={3}", output, ConParams.Login, ConParams.Password, status));
  }
}
