/*
 * Controls a single camera alarm output through one status variable and one mode setting.
 * Initialize queries the status variable and marks state requests as supported only if the reply
 * looks valid. GetOutputsStates reads the word that follows "ok" in the reply and reports it as
 * port 0. SetOutputState writes an on/off mode and ignores the port index. Both queries and the
 * command throw DigitalOutputsControllerException on an empty reply.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

internal class IpCamEventOutputsController : AlarmControllerBase
{
    private const string OutputsStateUserVarName = "event.alarm.output.status";

    private readonly CameraClient _internalCommandsHelper;

    #region Конструкторы

    public IpCamEventOutputsController(ConnectionParameters conParams) : base(conParams)
    {
        _internalCommandsHelper = new CameraClient(conParams, null);
    }

    #endregion

    #region Методы, переопределенные от вышестоящих классов

    public override void Initialize()
    {
        string response = _internalCommandsHelper.SendCameraQuery(OutputsStateUserVarName, "ipcamera=test");
        if (string.IsNullOrEmpty(response))
        {
            throw new DigitalOutputsControllerException("Couldn't initialize outputs controller - empty response");
        }
        // The check is case-insensitive and matches substrings: a reply containing "invalid" gives
        // false even if "ok" also appears, and a reply such as ["ok","on"] gives true.
        OutputCapabilities.OutputsStatesRequestSupported = response.IndexOf("invalid", System.StringComparison.InvariantCultureIgnoreCase) == -1 && 
                                                    response.IndexOf("ok", System.StringComparison.InvariantCultureIgnoreCase) != -1;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        string response = _internalCommandsHelper.SendCameraQuery(OutputsStateUserVarName, "ipcamera=test");
        if (string.IsNullOrEmpty(response))
        {
            throw new DigitalOutputsControllerException("Error while parsing outputs states - empty response");
        }
        // If the pattern is not found, match.Value is the empty string, so the output is reported
        // as 0.
        var match = OutputsStatesRegex.Match(response);
        string stateString = match.Value;
        int state = stateString.Equals("on", System.StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;
        // Exactly one port, index 0, is always returned.
        var result = new List<DigitalPort> { new DigitalPort(0, state) };
        return result;
    }

    public override void SetOutputState(int portIndex, int portState)
    {
        // Any nonzero portState turns the output on. portIndex is not used, since there is one
        // output.
        string stateString = (portState == 0) ? "off" : "on";
        string itemsString = "event.alarm.output.mode=" + stateString;
        var response = _internalCommandsHelper.SendCameraRequest(itemsString, "ipcamera=test");
        if (string.IsNullOrEmpty(response))
        {
            throw new DigitalOutputsControllerException("Error while changing digital output state - empty response");
        }
    }

    #endregion //Методы, переопределенные от вышестоящих классов

    #region Внутреннее состояние класса

    /// <summary>
    /// The lookbehind needs the literal text event.alarm.output.status":["ok", then optional
    /// whitespace and a quote. It then captures the word characters that follow, for example "on".
    /// </summary>
    private static readonly Regex OutputsStatesRegex = new Regex(@"(?<=event\.alarm\.output\.status"":\[""ok"",\s*"")\w+");

    #endregion //Внутреннее состояние класса
}
