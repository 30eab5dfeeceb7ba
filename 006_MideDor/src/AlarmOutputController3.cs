using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using System.Net;
using Basic.Utils.Cgi;

/// <summary>
/// Поддержка опроса и настроек реле в камере.
/// </summary>
public class AlarmOutputController3 : DigitalOutputsControllerBase
{
    public AlarmOutputController3(ConnectionParameters conParams) : base(conParams) { }
    /// <summary>
    /// Отправляет камере запрос на включение или отключение реле.
    /// </summary>
    /// <param name="type"></param>
    public override void SetOutput(int type, int channel)
    {
        // Argument order differs from placeholder order: {1} is type and {2} is channel.
        // alarm_output_time=0 is sent with every request.
        RequestSettings loginData = new RequestSettings(ConParams, string.Format("/goform/device?cmd=set&channel={2}&alarmout.type={1}&alarm_output_time=0",
            Address, channel, type));
        loginData.AuthenticationType = WebRequestAuthenticationType.Basic;
        WebRequest request = WebRequestFactory.CreateGetRequest(loginData);
        try
        {
            CommandExecutor.DownloadString(request);
        }finally
        {
            // The request is aborted even on success, to release the connection.
            request.Abort();
        }
    }
}
