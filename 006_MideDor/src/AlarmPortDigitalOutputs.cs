/*
 * Switches a camera's alarm output over HTTP by rewriting its alarm-port settings. SetOutput first
 * posts a get_setup request to the device's action.fcgi endpoint and keeps the response text. It
 * then rewrites every out_oper value in that text and posts the whole text back as a set_setup
 * request. The settings text sits in one field shared by the load and send steps, and
 * GetCapabilities clears it. Network failures are logged and swallowed, so callers get no error
 * signal.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public class AlarmPortDigitalOutputs : DigitalOutputsControllerBase
{
    const String OutputOnParameter = "out_oper=useron&";
    const String OutputOffParameter = "out_oper=useroff&";

    private String alarmPortSettings;

    public AlarmPortDigitalOutputs(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.ImpulseModeSupports = false;
    }

    public override DigitalOutputsCapabilities GetCapabilities()
    {
        alarmPortSettings = null;
        return Capabilities;
    }

    public override void SetOutput(int outputId, int state)
    {
        // A failed load or an empty response leaves the output as it was, and no set request is
        // sent.
        if (!LoadAlarmPortSettings() || String.IsNullOrEmpty(alarmPortSettings))
        {
            return;
        }

        String stateString;

        switch (state)
        {
            case 0:
                {
                    stateString = OutputOffParameter;
                    break;
                }
            case 1:
                {
                    stateString = OutputOnParameter;
                    break;
                }
            default:
                {
                    ErrorLogger.LogError("Неизвестное значение тревожного входа");
                    return;
                }
        }

        // The lazy pattern runs from each out_oper= to the nearest following &, so every
        // occurrence is replaced. For state 1, for example, ...out_oper=useroff&... becomes
        // ...out_oper=useron&.... Settings text with no out_oper= is sent back unchanged.
        alarmPortSettings = Regex.Replace(alarmPortSettings, "out_oper=.*?&", stateString);
        // The loaded text is appended right after the menu name, so the body is the request prefix
        // followed by the camera's own settings text.
        SendAlarmPortSettings(String.Format("action=set_setup&menu=event.alarm_port{0}", alarmPortSettings));
    }

    private void SendAlarmPortSettings(String content)
    {
        try
        {
            String url = String.Format("http://{0}{1}", Address, "/cgi-bin/action.fcgi");
            HttpDeviceHelper.PostFormText(Credential, url, content, Encoding.ASCII);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при установке тревожного выхода на камере");
        }
    }

    private Boolean LoadAlarmPortSettings()
    {
        try
        {
            String url = String.Format("http://{0}{1}", Address, "/cgi-bin/action.fcgi");
            String content = "action=get_setup&menu=event.alarm_port";
            alarmPortSettings = HttpDeviceHelper.PostFormText(Credential, url, content, Encoding.ASCII);
            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при получении настроек тревожного выхода");
            return false;
        }
    }
}
