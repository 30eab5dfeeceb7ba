/*
 * Reads and sets the camera's relay outputs through CGI GET requests. Reading fetches one text
 * reply, takes the output count from it, then parses the per-output logical states and keeps at
 * most that many ports, sorted by index. A missing reply, count or state list yields an empty list
 * and a logged warning instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

class MilesightIoDevice : AlarmControllerBase
{
    readonly CgiCommandExecutor _cgiCommandExecutor;

    public MilesightIoDevice(ConnectionParameters connParams): base(connParams)
    {
        _cgiCommandExecutor = CommandExecutor;
        Capabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>
    /// Chains to the first constructor, then replaces the executor it took from CommandExecutor
    /// with the one passed in.
    /// </summary>
    public MilesightIoDevice(ConnectionParameters connectionParameters, CgiCommandExecutor cgiCommandExecutor)
        : this(connectionParameters)
    {
        _cgiCommandExecutor = cgiCommandExecutor;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        const string path = "/cgi-bin/operator/operator.cgi?action=get.event.io&format=inf";

        string response = HttpHelper2.ExecuteGetRequest(_cgiCommandExecutor, ConParams, path);

        if (response == null)
        {
            Logger.Warning(
                $"Can not get outputs states from camera. Camera does not respond to request.");

            return new List<DigitalPort>();
        }

        int count = ParseAlarmOutputsCount(response);

        var ports = ParseAlarmOutputs(response, count);

        return ports;
    }

    public override void SetOutput(int index, int state)
    {
        string subPath = $"/cgi-bin/operator/operator.cgi?action=trigger.event.io&trigger_alarm_output_{index}={state}";

        string result = HttpHelper2.ExecuteGetRequest(_cgiCommandExecutor, ConParams, subPath);

        // Success means a reply starting with OK in any letter case; anything else, including no
        // reply, is only logged.
        var b = result != null && result.StartsWith("OK", StringComparison.InvariantCultureIgnoreCase);

        if (b)
            return;

        string message =
           $"Camera did not return positive response after changing state of output {index}. " +
           $"Response:{Environment.NewLine}{result}";

        Logger.Warning(message);
    }

    static int ParseAlarmOutputsCount(string response)
    {
        Match match = Regex.Match(response, @"io_relayoutput_num=(?<count>\d+)");

        if (!match.Success)
        {
            Logger.Warning("Correct alarm output count is not received. Message:" + Environment.NewLine + response);

            // Zero makes ParseAlarmOutputs return an empty list without scanning the reply.
            return 0;
        }

        string countValue = match.Groups["count"].Value;

        int count = int.Parse(countValue);

        return count;
    }

    static List<DigitalPort> ParseAlarmOutputs(string response, int count)
    {
        var ports = new List<DigitalPort>();

        if (count == 0)
            return ports;

        MatchCollection matches = Regex.Matches(response, @"io_relayoutput_logicalstate_(?<index>\d+)=(?<state>\d+)");

        if (matches.Count == 0)
        {
            Logger.Warning("Correct alarm outputs states are not received. Message:" + Environment.NewLine + response);

            return ports;
        }

        foreach (Match match in matches)
        {
            string indexValue = match.Groups["index"].Value;
            int index = int.Parse(indexValue);

            string stateValue = match.Groups["state"].Value;
            // The reported state is inverted: 0 becomes 1, and any other digit becomes 0.
            int state = stateValue == "0" ? 1 : 0;

            var port = new DigitalPort(index, state);
            ports.Add(port);
        }

        // Example: a count of 2 with states for outputs 3, 1 and 2 returns ports 1 and 2.
        return ports.OrderBy(digitalPort => digitalPort.Index).Take(count).ToList();
    }
}
