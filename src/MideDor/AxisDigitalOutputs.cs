/*
 * Drives a device's digital outputs through HTTP CGI requests. Reinitialization must run first: it
 * reads the IO port parameter listing and builds a map from zero-based output index to device port
 * number, which both GetOutputsStates and SetOutput use. SetOutput treats indexes above 1000 as
 * call commands for a CallStateMonitor instead of port switches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalOutputs;
using Basic.Network.ServiceModel.Discovery;

namespace MideDor
{
	public class AxisDigitalOutputs : DigitalOutputsControllerBase
	{
		private readonly CallStateMonitor _callStateMonitor;
		private const string ActivateSeparator = "/";
		private const string DeactivateSeparator = "\\";
		/// <summary>
		/// Keys are consecutive output indexes starting at 0; values are device port numbers
		/// already passed through MapPortNumber.
		/// </summary>
		private readonly Dictionary<int, int> _portNumbers = new Dictionary<int, int>();
		/// <summary>
		/// Yields one match per output port, capturing the digits before any single character
		/// followed by Direction=output.
		/// </summary>
		private readonly Regex _outputPortRegex = new Regex("(?<portNum>\\d+).Direction=output");

		public AxisDigitalOutputs(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
		{
			Capabilities.OutputsStatesRequestSupported = true;
			_callStateMonitor = new CallStateMonitor(conParams);
		}

		/// <summary>
		/// Returns b plus one, so a listed port 0 becomes device port 1; subclasses may override
		/// the mapping.
		/// </summary>
		protected virtual int MapPortNumber(int b)
		{
			return b = ++b;
		}

		protected virtual string OperatorCgiPath => "/axis-cgi/operator";

		protected virtual string PortCgiPath => "/axis-cgi/io/port.cgi";

		public override void Reinitialization()
		{
			var requestSettings = new RequestSettings(ConParams, $"{OperatorCgiPath}/param.cgi?action=list&group=IOPort");
			var request = WebRequestFactory.CreateGetRequest(requestSettings);
			var response = CommandExecutor.DownloadString(request, null);
			// A null or empty body throws before the map is cleared, so the previous map stays in
			// place.
			if (string.IsNullOrEmpty(response))
			{
				throw new DigitalOutputsControllerException("Ошибка при получении списка тревожных выходов");
			}
			var portMatches = _outputPortRegex.Matches(response);
			var outputIndex = 0;
			// Indexes count only output ports, in listing order. The map is cleared before each reload,
			// so only ports in the current listing remain.
			_portNumbers.Clear();
			foreach (Match portMatch in portMatches)
			{
				if (portMatch.Groups["portNum"].Success)
				{
					_portNumbers.Add(outputIndex, MapPortNumber(int.Parse(portMatch.Groups["portNum"].Value)));
					outputIndex++;
				}
			}
		}

		public override List<DigitalPort> GetOutputsStates()
		{
			var ports = new List<DigitalPort>();
			// Builds a comma-separated list of mapped port numbers, e.g. ports 1 and 2 give
			// ?check=1,2; an empty map leaves the list empty.
			var url = new StringBuilder(PortCgiPath + "?check=");
			var needsComma = false;
			foreach (var port in _portNumbers)
			{
				if (needsComma)
				{
					url.Append(',');
				}
				url.Append(port.Value);
				needsComma = true;
			}
			var requestSettings = new RequestSettings(ConParams, url.ToString());
			var request = WebRequestFactory.CreateGetRequest(requestSettings);
			var response = CommandExecutor.DownloadString(request, null);
			if (string.IsNullOrEmpty(response))
			{
				throw new DigitalOutputsControllerException("Ошибка при получении статуса тревожных выходов");
			}
			// States are numbered from 0 in reply order, so an index here follows its position in
			// the response, not a map key.
			var stateMatches = Regex.Matches(response, "(?<=port\\d+=)\\d+");
			var portIndex = 0;
			foreach (var stateMatch in stateMatches.Cast<Match>().Where((Match outputsStatesMatch) => outputsStatesMatch.Success))
			{
				ports.Add(new DigitalPort(portIndex, int.Parse(stateMatch.Value)));
				portIndex++;
			}
			return ports;
		}

		public override void SetOutput(int b, int c)
		{
			// These call actions run only when c equals 1.
			if (b == 1001 && c == 1)
			{
				_callStateMonitor.Accept();
			}
			if (b == 1002 && c == 1)
			{
				_callStateMonitor.SendPortCommand();
			}
			if (b == 1003 && c == 1)
			{
				_callStateMonitor.Reject();
			}
			// Every index above 1000 stops here without a port request, including 1001 to 1003
			// when c is not 1.
			if (b > 1000)
			{
				return;
			}
			// The doubled braces leave placeholders for Format: index 0 mapped to port 1 with c
			// equal to 1 yields ?action=1:/.
			var url = string.Format($"{PortCgiPath}?action={{0}}:{{1}}", GetPortNumber(b), GetSeparatorFor(c));
			var requestSettings = new RequestSettings(ConParams, url);
			var request = WebRequestFactory.CreateGetRequest(requestSettings);
			CommandExecutor.DownloadString(request, null);
		}

		protected virtual int GetPortNumber(int b)
		{
			// Throws KeyNotFoundException for an index not in the map, such as any call made
			// before Reinitialization.
			return _portNumbers[b];
		}

		protected string GetSeparatorFor(int b)
		{
			// Only 1 selects the activate separator; every other value deactivates.
			if (b == 1)
			{
				return "/";
			}
			return "\\";
		}
	}
}
