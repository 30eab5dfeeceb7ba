/*
 * Drives device switches as digital outputs, turning zero-based port numbers into one-based switch
 * numbers for the control request and reading all switch states back through SwitchResponseParser.
 */
using System.Collections.Generic;
using MideDor.DevCon._2N.Models.AccessUnit.IO;

public class SwitchDigitalOutputs : DigitalOutputsControllerBase
{
    public SwitchDigitalOutputs(Gardalor.RealTimeFrameProviding.ConnectionParameters conParameters) : base(conParameters)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.OutputsStatesRequestSupported = true;
    }

    public override void SetOutput(int portNumber, int state)
    {
        // Only a state of 1 turns a switch on; any other value, such as 2 or -1, sends off.
        var stateName = state == 1 ? "on" : "off";
        // Port 0 is sent as switch 1; the parser subtracts one again when reading status.
        var realPortNumber = portNumber + 1;

        var responseJson = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor,
            ConParams,
            string.Format("/api/switch/ctrl?switch={0}&action={1}", realPortNumber, stateName));

        var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(responseJson);

        if (!response.Success)
        {
            ErrorLogger.LogError(string.Format("Error while changing output state: {0}", response));
        }
    }

    public override List<Gardalor.IpDevices.IO.DigitalPort> GetOutputsStates()
    {
        var statusJson = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, "/api/switch/status");

        var ports = SwitchResponseParser.ParseSwitchStates(statusJson);

        return ports;
    }
}
