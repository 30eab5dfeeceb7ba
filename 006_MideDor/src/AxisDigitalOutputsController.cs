/*
 * Drives a device's digital outputs through HTTP CGI requests. Reinitialization downloads the
 * IOPort parameter listing and fills a map from a zero-based output index to the matching port
 * number plus one. GetOutputsStates asks for all mapped ports in one check request and numbers the
 * returned states in response order. SetOutput first hands three reserved numbers above 1000 to
 * the call-state monitor. For ordinary numbers it looks the index up in the map and sends an
 * action, so Reinitialization must run before any output is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

public class AxisIoPortOutputsController
: DigitalOutputsControllerBase
{
    private readonly CallStateMonitor _callStateMonitor;

    private const int ThermoBtnInputPort = 1001;
    private const int FirewireBtnInputPort = 1002;
    private const int PanelBtnInputPort = 1003;

    private const string SlashSeparator = "/";
    private const string BackSlashSeparator = "\\";
    private readonly Dictionary<int, int> _outputPortIndexes = new Dictionary<int, int>();
    /// <summary>
    /// Captures the digits directly before the single character that precedes "Direction=output";
    /// for example "I3.Direction=output" yields 3.
    /// </summary>
    private readonly Regex _outputPortsRegex = new Regex(@"(?<portNum>\d+).Direction=output");

    public AxisIoPortOutputsController(ConnectionParameters conParams)
        : base(conParams)
    {
        Capabilities.OutputsStatesRequestSupported = true;
        // Each controller gets its own monitor for the same connection, and the monitor's
        // constructor resets the shared accepted flag for that connection id to false.
        _callStateMonitor = new CallStateMonitor(conParams);
    }

    /// <summary>
    /// Adds one to a port number from the listing, so port 0 becomes 1; subclasses can override the
    /// mapping.
    /// </summary>
    protected virtual int ToOneBasedIndex(int b)
    {
        return b += 1;
    }

    protected virtual string OperatorPath => "/axis-cgi/operator";

    protected virtual string PortCgiPath => "/axis-cgi/io/port.cgi";
    public override void Reinitialization()
    {
        var requestSettings = new RequestSettings(ConParams, $"{OperatorPath}/param.cgi?action=list&group=IOPort");
        var request = WebRequestFactory.CreateGetRequest(requestSettings);
        var response = CommandExecutor.DownloadString(request);

        if (string.IsNullOrEmpty(response))
            throw new Basic.Device.Alarm.DigitalOutputs.DigitalOutputsControllerException("Ошибка при получении списка тревожных выходов");
        var portMatches = _outputPortsRegex.Matches(response);
        // The map is cleared before each reload, so only ports in the current listing remain.
        _outputPortIndexes.Clear();
        // Output indexes are counted by the order of matches, not taken from the port numbers;
        // listing outputs I0 and I2 gives the map {0:1, 1:3}.
        int outputIndex = 0;
        foreach (Match portMatch in portMatches)
        {
            if (!portMatch.Groups["portNum"].Success)
                continue;
            var portNumber = int.Parse(portMatch.Groups["portNum"].Value);
            _outputPortIndexes[outputIndex] = ToOneBasedIndex(portNumber);
            ++outputIndex;
        }
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        List<DigitalPort> ports = new List<DigitalPort>();
        // Builds a comma-separated list of mapped port numbers, for example "?check=1,3"; the
        // comma flag keeps a separator from appearing before the first number.
        var url = new StringBuilder(PortCgiPath + "?check=");
        bool needsComma = false;
        foreach (KeyValuePair<int, int> port in _outputPortIndexes)
        {
            if (needsComma) url.Append(',');
            url.Append(port.Value);
            needsComma = true;
        }

        var requestSettings = new RequestSettings(ConParams, url.ToString());
        var request = WebRequestFactory.CreateGetRequest(requestSettings);
        var response = CommandExecutor.DownloadString(request);

        if (string.IsNullOrEmpty(response))
            throw new Basic.Device.Alarm.DigitalOutputs.DigitalOutputsControllerException("Ошибка при получении статуса тревожных выходов");

        // The lookbehind keeps only the value after each "portN=", so "port1=0" yields 0.
        MatchCollection stateMatches = Regex.Matches(response, @"(?<=port\d+=)\d+");

        // Returned ports are numbered 0, 1, 2 by their position in the response, not by the port
        // number in the text.
        var portIndex = 0;
        foreach (Match outputsStatesMatch in stateMatches.Cast<Match>().Where(stateMatch => stateMatch.Success))
        {
            ports.Add(new DigitalPort(portIndex, int.Parse(outputsStatesMatch.Value)));
            ++portIndex;
        }

        return ports;
    }

    public override void SetOutput(int outPortNumber, int outputState)
    {
        // The reserved numbers act only when the state is 1; any other state on them does nothing.
        if (outPortNumber == ThermoBtnInputPort && outputState == 1)
        {
            _callStateMonitor.AcceptCall();
        }

        if (outPortNumber == FirewireBtnInputPort && outputState == 1)
        {
            _callStateMonitor.CloseCall();
        }

        if (outPortNumber == PanelBtnInputPort && outputState == 1)
        {
            _callStateMonitor.DenyCall();
        }
        // Every number above 1000, including the three reserved ones, stops here, so no port
        // request is sent for them.
        if (outPortNumber > 1000) return;

        // With the map {1:3}, output 1 set to state 1 produces "?action=3:/", and any other state
        // produces "?action=3:\".
        string outputActionParam = string.Format(PortCgiPath + "?action={0}:{1}",
            (GetOutputPortIndex(outPortNumber)), GetPathSeparator((outputState)));

        var requestSettings = new RequestSettings(ConParams, outputActionParam);
        var request = WebRequestFactory.CreateGetRequest(requestSettings);
        CommandExecutor.DownloadString(request);
    }

    protected virtual int GetOutputPortIndex(int portNumber)
    {
        // Throws KeyNotFoundException for a number that Reinitialization did not register.
        return _outputPortIndexes[portNumber];
    }

    /// <summary>
    /// Returns "/" only for 1; 0 and every other value map to the backslash.
    /// </summary>
    protected string GetPathSeparator(int num)
    {
        if (num == 1)
            return SlashSeparator;
        return BackSlashSeparator;
    }
}
