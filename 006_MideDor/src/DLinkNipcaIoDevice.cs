/*
 * Reads and sets the alarm outputs of a D-Link NIPCA device over HTTP through its /config/io.cgi
 * endpoint. SetOutput sends one GET that switches a single output, and GetOutputsStates fetches
 * the whole I/O page and parses every outN=state line into a DigitalPort. The constructor marks
 * output-state requests as supported.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс описывающий настройки подключения и управления DLink NIPCA
/// для работы с тревожными выходами
/// </summary>
internal class DLinkNipcaIoDevice : IoDeviceBase
{
	public DLinkNipcaIoDevice(ConnectionParameters conParams) : base(conParams)
	{
		Capabilities.OutputsStatesRequestSupported = true;
	}

	public override void SetOutput(int index, int value)
	{
		string stateString;
		// Only 1 means on; 0 and any other value, such as 2 or -1, switch the output off.
		switch (value)
		{
			case 0:
				stateString = "off";
				break;
			case 1:
				stateString = "on";
				break;
			default:
				stateString = "off";
				break;
		}

		// The index is zero-based and the device numbers outputs from 1, so index 0 with value 1
		// gives /config/io.cgi?out1=on.
		string relativeUri = string.Format("/config/io.cgi?out{0}={1}", index + 1, stateString);
		string requestUri = string.Format("http://{0}{1}", Address, relativeUri);
		HttpDeviceHelper.GetTextWithOptions(Credential, requestUri, false, true, null, "\r\n", false, 15000);
	}

	public override List<DigitalPort> GetOutputsStates()
	{
		const string relativeUri = "/config/io.cgi";
		string requestUri = string.Format("http://{0}{1}", Address, relativeUri);
		string response = HttpDeviceHelper.GetTextWithOptions(Credential, requestUri, true, true, null, "\n", false, 15000);

		// A failed or empty request gives null rather than an empty list, so callers must tell "no
		// answer" from "no outputs".
		if (string.IsNullOrEmpty(response))
		{
			LogHelper.LogError("Не удалось запросить состояние выходов", "747A9228-80D8-4643-9274-26520C32DEB7");

			return null;
		}

		MatchCollection matchCollection = outRegex.Matches(response);
		var outs = new List<DigitalPort>();

		foreach (Match match in matchCollection)
		{
			string outState = match.Groups["outState"].Value;
			// An empty state is only logged; the port is still added and counts as off.
			if (string.IsNullOrEmpty(outState))
			{
				LogHelper.LogError(string.Format("Состояние тревожного выхода №{0} пусто. Исходная строка: {1}",
					match.Groups["outIndex"].Value, response), "311DF557-F88F-4291-9FE1-294A1B7A3450");
			}

			int stateValue = outState.Equals("on", StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;
			// The index is kept as the device reports it, one-based, with no shift back by one; a
			// value that does not parse becomes 0.
			int outIndex = Basic.ConvertHelper.StringToInt(match.Groups["outIndex"].Value, 0);
			outs.Add(new DigitalPort(outIndex, stateValue));
		}

		return outs;
	}

	/// <summary>
	/// Multiline lets $ match at each line end, so every outN line matches separately; RightToLeft
	/// scans from the end of the text, so the list comes out in reverse line order.
	/// </summary>
	private static readonly Regex outRegex = new Regex(@"out(?<outIndex>\d+)\s*=\s*(?<outState>.*)\r?$",
			RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.RightToLeft);
}
