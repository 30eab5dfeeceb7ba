/*
 * Reads and drives a camera's alarm outputs through text queries sent with CameraClient.
 * Initialize reads each output's idle state ("no" or "nc") into a map keyed by zero-based port
 * index. GetOutputsStates reads each output's physical open/close status and uses that map to turn
 * it into a logical active flag. Initialize must run before GetOutputsStates, because the map is
 * only filled there. SetOutputState sends a trigger command for a single output.
 * AlarmOutputsParser does the regex parsing and throws DigitalOutputsControllerException on empty
 * or unparseable responses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

internal class IpCamDigitalOutputs : AlarmControllerBase
{
    private readonly CameraClient _internalCommandsHelper;
    /// <summary>
    /// Zero-based port index mapped to true when that output's idle state is "nc". Written only by
    /// Initialize and read by every GetOutputsStates call.
    /// </summary>
    private Dictionary<int, bool> _idleOutputStates;

    #region Конструкторы

    public IpCamDigitalOutputs(ConnectionParameters conParams) : base(conParams)
    {
        _internalCommandsHelper = new CameraClient(conParams, null);
    }

    #endregion

    #region Методы, переопределенные от вышестоящих классов

    public override void Initialize()
    {
        // Both outputs' idle-state items are requested in one query, joined with '&'.
        string rawOutputsIdleStates = _internalCommandsHelper.SendCameraQuery("ipcam.event.sink.alarm_out.1.idle_state&ipcam.event.sink.alarm_out.2.idle_state", "ipcamera=test");
        _idleOutputStates = AlarmOutputsParser.ParseIdleStates(rawOutputsIdleStates);
        // The output count is the number of idle-state entries parsed, so a response naming only
        // output 1 gives a count of 1.
        OutputCapabilities.OutputsCount = _idleOutputStates.Count;
        OutputCapabilities.OutputsStatesRequestSupported = true;
    }


    public override List<DigitalPort> GetOutputsStates()
    {
        string rawOutputsStates = _internalCommandsHelper.SendCameraQuery("ipcam.event.sink.alarm_out.1.status&ipcam.event.sink.alarm_out.2.status", "ipcamera=test");
        List<DigitalPort> result = AlarmOutputsParser.ParseOutputStates(rawOutputsStates, _idleOutputStates);
        return result;
    }

    public override void SetOutputState(int portIndex, int portState)
    {
        // Only 1 means on; 0, 2 or any other value sends "off".
        var outputPhysicalState = portState == 1;
        string outputTriggerState = outputPhysicalState ? "on" : "off";
        // The camera numbers outputs from 1, so portIndex 0 builds
        // "ipcam.event.sink.alarm_out.1.trigger=on".
        int realPortIndex = portIndex + 1;
        string itemsString = string.Format("ipcam.event.sink.alarm_out.{0}.trigger={1}", realPortIndex, outputTriggerState);
        var response = _internalCommandsHelper.SendCameraRequest(itemsString, "ipcamera=test");
        // Only a null or empty reply counts as failure; the reply's content is not inspected.
        if (string.IsNullOrEmpty(response))
        {
            throw new DigitalOutputsControllerException("Error while changing digital output state - empty response");
        }
    }
    
    #endregion //Методы, переопределенные от вышестоящих классов
}


internal static class AlarmOutputsParser
{
    public static Dictionary<int, bool> ParseIdleStates(string response)
    {
        if (string.IsNullOrEmpty(response))
        {
            throw new DigitalOutputsControllerException("Couldn't initialize outputs controller - empty idle state response");
        }
        var result = new Dictionary<int, bool>();
        MatchCollection matches = DefaultStatesRegex.Matches(response);
        if (matches.Count == 0)
        {
            throw new DigitalOutputsControllerException("Unable to parse idle outputs states from response - " + response);
        }
        foreach (Match match in matches)
        {
            // Response numbers are 1-based and become zero-based keys. A port number that appears
            // twice makes Dictionary.Add throw.
            int outputIndex = int.Parse(match.Groups["portIndex"].Value) - 1;
            // Only the exact text "nc" gives true; "no" gives false.
            bool defaultOutputState = match.Groups["defaultState"].Value == "nc";
            result.Add(outputIndex, defaultOutputState);
        }
        return result;
    }

    public static List<DigitalPort> ParseOutputStates(string response, IDictionary<int, bool> idleStates)
    {
        if (string.IsNullOrEmpty(response))
        {
            throw new DigitalOutputsControllerException("Error while parsing outputs states - empty response");
        }
        var result = new List<DigitalPort>();
        MatchCollection matches = LogicalOutputStatesNewApiRegex.Matches(response);
        if (matches.Count == 0)
        {
            throw new DigitalOutputsControllerException("Unable to parse outputs states from response - " + response);
        }
        foreach (Match match in matches)
        {
            string physicalStateString = match.Groups["portPhysicalStatus"].Value;
            bool portIsClosed = physicalStateString == "close";
            int portIndex = int.Parse(match.Groups["portIndex"].Value) - 1;
            bool portIsInverted;
            // An output with no idle entry is treated as not inverted.
            if (!idleStates.TryGetValue(portIndex, out portIsInverted))
            {
                portIsInverted = false;
            }
            // For an "nc" output, "close" gives inactive (0) and "open" gives active (1);
            // otherwise "close" gives 1 and "open" gives 0.
            bool isActive = portIsInverted ? !portIsClosed : portIsClosed;
            int stateNumeric = isActive ? 1 : 0;
            var p = new DigitalPort(portIndex, stateNumeric);
            result.Add(p);
        }
        return result;
    }

    #region Внутреннее состояние класса

    /// <summary>
    /// Captures a single-digit index after "alarm_out." and the first "open" or "close" inside the
    /// bracketed list that follows ".status".
    /// </summary>
    private static readonly Regex LogicalOutputStatesNewApiRegex = new Regex(@"alarm_out\.(?<portIndex>\d)\.status[^\]]+?\[[^\]]+?(?<portPhysicalStatus>(open|close))[^\]]+?\]");
    /// <summary>
    /// Captures a single-digit index after "alarm_out." and a quoted "no" or "nc" inside the
    /// bracketed list that follows ".idle_state".
    /// </summary>
    private static readonly Regex DefaultStatesRegex = new Regex(@"alarm_out\.(?<portIndex>\d)\.idle_state[^\]]+?\[[^\]]*?\""(?<defaultState>(no|nc))\""[^\]]*?\]");

    #endregion //Внутреннее состояние класса
}
