/*
 * Switches a camera alarm output on or off by reading the alarm-port settings, editing them and
 * writing them back. SetOutput first fetches the current settings into _res with a get_setup POST.
 * It then replaces the out_oper field with useron or useroff and posts the whole text back with
 * set_setup. Request errors are logged and swallowed. A failed or empty read skips the write.
 */
using System;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public class AlarmPortOutputController : DigitalOutputsControllerBase
{
	private const string ON_CMD_STRING = "out_oper=useron&";
	private const string OFF_CMD_STRING = "out_oper=useroff&";

	/// <summary>
	/// Holds the last fetched settings text. GetCapabilities clears it, and SetOutput refills it
	/// before each use.
	/// </summary>
	private string _res;

	public AlarmPortOutputController(ConnectionParameters conParams)
		: base(conParams)
	{
	}

    public override void Reinitialization()
    {
        Capabilities.ImpulseModeSupports = false;
    }

	public override DigitalOutputsCapabilities GetCapabilities()
	{
		_res = null;

        return Capabilities;
	}

    public override void SetOutput(int number, int state)
    {
        // SetOutputParams runs first and fills _res. An empty reply also ends the call, so an
        // empty settings string is never posted.
        if (!SetOutputParams() || string.IsNullOrEmpty(_res))
        {
            return;
        }

        string cmdString;
        switch (state)
        {
            case 0:
                cmdString = OFF_CMD_STRING;
                break;
            case 1:
                cmdString = ON_CMD_STRING;
                break;
            default:
                Logger.Warn("Неизвестное значение тревожного входа");
                return;
        }

        // The lazy .*? stops at the first '&'. For example, for state 1, "out_oper=useroff&"
        // becomes "out_oper=useron&". If no out_oper field exists, _res is sent back unchanged.
        _res = Regex.Replace(_res, "out_oper=.*?&", cmdString);
        // The fetched text is appended right after the menu name, with no separator added.
        SetOutputSettings("action=set_setup&menu=event.alarm_port" + _res);
    }

	private void SetOutputSettings(string str)
	{
		try
		{
			const string uri = "/cgi-bin/action.fcgi";
			string requestString = string.Format("http://{0}{1}", Address, uri);
			HttpDeviceHelper.SendRequest(Credential, requestString, str, System.Text.Encoding.ASCII);
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Ошибка при установке тревожного выхода на камере");
		}
	}

	private bool SetOutputParams()
	{
		try
		{
			const string path = "/cgi-bin/action.fcgi";
			string requestString = string.Format("http://{0}{1}", Address, path);
			string post = "action=get_setup&menu=event.alarm_port";
			_res = HttpDeviceHelper.SendRequest(Credential, requestString, post, System.Text.Encoding.ASCII);
			return true;
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Ошибка при получении настроек тревожного выхода");
			return false;
		}
	}
}
