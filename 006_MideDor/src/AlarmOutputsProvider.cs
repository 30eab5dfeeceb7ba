/*
 * Reads and sets the camera's alarm outputs through param.cgi GET requests sent by
 * HttpRequestExecutor with the connection's login and password. Output IDs on the device count
 * from 1, while DigitalPort indices here count from 0, so both methods shift by one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalOutputs;

internal class AlarmOutputsProvider : DigitalOutputsControllerBase
{
    /// <summary>
    /// Upper bound of the output IDs that GetOutputsStates probes; the loop can stop earlier.
    /// </summary>
    private const int AlarmPortsCount = 10;

    private readonly Regex _alarmPortStateRegex = new Regex(@"alarmValidSignal=(?<value>\d)");

    public AlarmOutputsProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters)
    {
        ConParams = connectionParameters;
        Capabilities.OutputsStatesRequestSupported = true;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        int i = 1;

        var result = new List<DigitalPort>();
        for (; i <= AlarmPortsCount; i++)
        {
            string url = string.Format(
                "/cgi-bin/param.cgi?userName={0}&password={1}&action=get&type=alarmOut&alarmOutID={2}",
                ConParams.Login,
                ConParams.Password,
                i);

            var response = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, url);

            // Any response containing "Error" stops the probing, so no later IDs are queried; e.g.
            // if ID 3 fails, only ports 0 and 1 can be returned.
            if (response.IndexOf("Error", StringComparison.InvariantCultureIgnoreCase) != -1)
                break;

            Match match = _alarmPortStateRegex.Match(response);
            // A response without alarmValidSignal adds no entry, so the list can have gaps and
            // hold fewer than ten ports.
            if (match.Success)
            {
                var index = (i - 1);
                result.Add(new DigitalPort(index, int.Parse(match.Groups["value"].Value)));
            }
        }

        return result;
    }

    public override void SetOutput(int digitalPort, int portState)
    {
        string url = string.Format("/cgi-bin/param.cgi?userName={0}&password={1}&action=set&type=alarmOut&alarmOutID={2}&alarmValidSignal={3}",
            ConParams.Login, ConParams.Password, digitalPort + 1, portState);

        string response = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, url);
        // Only a body of exactly "OK\r\n", in any letter case, counts as success; anything else
        // throws with the raw response.
        if (!response.Equals("OK\r\n", System.StringComparison.InvariantCultureIgnoreCase))
        {
            throw new DigitalOutputsControllerException(string.Format("Неверный ответ с камеры: {0}", response));
        }
    }
}
