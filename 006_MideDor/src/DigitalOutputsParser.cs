/*
 * Converts the camera's text replies into output data. ParseIdleStates maps each zero-based port
 * index to whether its idle state is "nc". ParseOutputsStates reads each port's physical open or
 * close status and applies that map. Both methods throw DigitalOutputsControllerException on an
 * empty reply or when nothing matches.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalOutputs;

static class DigitalOutputsParser
{
	/// <summary>
	/// Captures a one-digit port number and the first open or close found inside the bracketed
	/// value after that port's status key.
	/// </summary>
	static readonly Regex OutputsStatesRegex = new Regex(@"alarm_out\.(?<portIndex>\d)\.status[^\]]+?\[[^\]]+?(?<portPhysicalStatus>(open|close))[^\]]+?\]");
	/// <summary>
	/// Captures a quoted no or nc inside the bracketed value after a port's idle_state key. The two
	/// captured words are the only ones possible.
	/// </summary>
	static readonly Regex IdleStatesRegex = new Regex(@"alarm_out\.(?<portIndex>\d)\.idle_state[^\]]+?\[[^\]]*?""(?<defaultState>(no|nc))""[^\]]*?\]");

	public static Dictionary<int, bool> ParseIdleStates(string response)
	{
		if (string.IsNullOrEmpty(response))
		{
			throw new DigitalOutputsControllerException("Couldn't initialize outputs controller - empty idle state response");
		}

		Dictionary<int, bool> idleStates = new Dictionary<int, bool>();

		MatchCollection matches = IdleStatesRegex.Matches(response);
		if (matches.Count == 0)
		{
			throw new DigitalOutputsControllerException(string.Format("Unable to parse idle outputs states from response - {0}", response));
		}

		foreach (Match match in matches)
		{
			// A port number repeated in one reply makes Dictionary.Add throw. A port number of 0
			// gives index -1.
			int portIndex = int.Parse(match.Groups["portIndex"].Value) - 1;
			bool isNormallyClosed = match.Groups["defaultState"].Value == "nc";
			idleStates.Add(portIndex, isNormallyClosed);
		}

		return idleStates;
	}

	public static List<DigitalPort> ParseOutputsStates(string response, IDictionary<int, bool> idleStates)
	{
		if (string.IsNullOrEmpty(response))
		{
			throw new DigitalOutputsControllerException("Error while parsing outputs states - empty response");
		}

		List<DigitalPort> ports = new List<DigitalPort>();

		MatchCollection matches = OutputsStatesRegex.Matches(response);
		if (matches.Count == 0)
		{
			throw new DigitalOutputsControllerException(string.Format("Unable to parse outputs states from response - {0}", response));
		}

		foreach (Match match in matches)
		{
			string physicalStatus = match.Groups["portPhysicalStatus"].Value;
			bool isClosed = physicalStatus == "close";

			int portIndex = int.Parse(match.Groups["portIndex"].Value) - 1;

			bool isNormallyClosed;
			// A port missing from the idle map is treated as normally open, so its physical state
			// is reported as it is.
			if (!idleStates.TryGetValue(portIndex, out isNormallyClosed))
			{
				isNormallyClosed = false;
			}

			// Being active means the contact differs from its idle position. A normally closed
			// port reporting open gives state 1, and a normally open port reporting close also
			// gives 1.
			bool isActive = isNormallyClosed ? !isClosed : isClosed;

			int state = isActive ? 1 : 0;

			DigitalPort port = new DigitalPort(portIndex, state);

			ports.Add(port);
		}

		return ports;
	}
}
