/*
 * Sends alarm commands to the camera as CGI GET requests, using one CgiWebClient and the stored
 * connection parameters. Output modes are written through configManager.cgi and must get a reply
 * containing OK. Counts and state masks are read from alarm.cgi and taken from the reply's result=
 * field.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

internal class DynacolorAlarmClient
{
	const String alarm_action_action_ =
		"/cgi-bin/alarm.cgi?action={0}";

	const String configmanager_action_setconfig_alarmout_mode_ =
		"/cgi-bin/configManager.cgi?action=setConfig&AlarmOut[{0}].Mode={1}";

	readonly ConnectionParameters _conParams;
	readonly CgiWebClient httpClient;
	readonly Regex resultRegex =
		new Regex("result=(?<count>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	public DynacolorAlarmClient(ConnectionParameters conParams)
	{
		_conParams = conParams;
		httpClient = new CgiWebClient();
	}

	/// <summary>
	/// For id 1 and state 0 the URL ends in AlarmOut[1].Mode=0. A reply containing OK, in any case,
	/// counts as success. Any other reply is thrown with its raw text in the exception message.
	/// </summary>
	public void SetAlarmOutput(int id, int state)
	{
		string url =
			String.Format(configmanager_action_setconfig_alarmout_mode_, id, state);

		var respose =
			HttpRequestExecutor.ExecuteGetRequest(httpClient, _conParams, url);

		if (respose.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) == -1)
			throw new DigitalOutputsControllerException(
				String.Format("Неверный ответ с камеры: {0}", respose));
	}

	public int RequestValue(string command)
	{
		string url =
			String.Format(alarm_action_action_, command);

		var response =
			HttpRequestExecutor.ExecuteGetRequest(httpClient, _conParams, url);

		return ParseResult(response);
	}

	/// <summary>
	/// A reply without a result= field yields 0, and "result=6" yields 6.
	/// </summary>
	int ParseResult(String response)
	{
		var m = resultRegex.Match(response);
		if (m.Success == false)
			return 0;

		return Int32.Parse(m.Groups["count"].Value);
	}
}
