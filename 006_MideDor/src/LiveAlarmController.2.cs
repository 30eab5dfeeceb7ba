using System;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Контроллер NVR не поддерживает управление тревогой.
/// Для возможности открытия и закрытия реле подключаемся к каналу IP-камеры (виртуальному!), 
/// который привязвн на Alarm Out порт NVR.
/// </summary>
public class LiveAlarmController : DigitalOutputsControllerBase
{
    // номер канала; 
    // хотя в конфигурации всегда ChannelNum = -1, предусматриваем, что он мб и не -1.
    // По номеру канала NVR генерирует URL для команды, управляющей тревогой.
    private int _alarmChannel;
    
    public LiveAlarmController(ConnectionParameters conParams)
        : base(conParams) 
    {
        // With the configured -1, the request carries channel=-2; a channel of 5 would be sent as
        // 4.
        _alarmChannel = conParams.ChannelNum - 1; // -1, так как номера каналов в запросах и в конфигурациях отличаются
    }

    public override void Reinitialization()
    {
        // Only on/off is offered, not pulse mode.
        Capabilities.ImpulseModeSupports = false;
    }

    /// <summary>
    /// Управление тревогой.
    /// </summary>
    public override void SetOutput(int relay, int state)
    {
        try
        {
            // state goes straight into the on= value.
            string url = string.Format("/cgi-bin/webra_fcgi.fcgi?api=set_live.live.alarm&channel={0}&on={1}",
                _alarmChannel, state);
            string uri = string.Format("http://{0}{1}", Address, url);
            // Failures are only logged, so the caller gets no sign that the relay did not switch.
            HttpDeviceHelper.GetTextWithOptions
                (Credential, uri, false, true, null, "\r\n", false, 15000);
        }
        catch (Exception e)
        {
            ErrorLogger.Error(e, "1FDD6FE6-1CAD-4638-93AA-CEDCFA171674");
        }
    }
}
