/*
 * Reads and sets a device's digital outputs by sending HTTP POST requests to its CGI endpoints,
 * using one client shared by every instance. Reading states posts a sensor configuration query and
 * parses the reply into a port list. Setting an output posts the requested state. Reinitialization
 * marks output-state requests as supported.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.IO;
using System.Xml.XPath;

public class DigitalOutputProvider : DigitalOutputsControllerBase
{
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _connParams;

    public DigitalOutputProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters connParams)
        : base(connParams)
    {
        _connParams = connParams;
    }

    public override void Reinitialization()
    {
        Capabilities.OutputsStatesRequestSupported = true;            
    }


    public override List<DigitalPort> GetOutputsStates()
    {
        var bsResponse = CgiRequestExecutor.ExecutePostRequest(HttpCgiClient, _connParams, "/cgi-bin/getxml", "cmd=get;func=sensorCfgEx");
        var m_OutputPorts = DigitalPortParser.ParseOutputPort(bsResponse);
        // The list always holds exactly one port, because the parser yields a single port from the
        // whole response.
        var outputPorts = new List<DigitalPort> { m_OutputPorts };
        return outputPorts;
    }

    public override void SetOutput(int outputNumber, int onOffState)
    {
        var postData = string.Format("cmd=sensoroutput;sendetIOtype={0};", onOffState);
        CgiRequestExecutor.ExecutePostRequest(HttpCgiClient, _connParams, "/cgi-bin/alarmCfgEx", postData);
    }

    /// <summary>
    /// Static, so every provider instance shares this one client.
    /// </summary>
    private static readonly CommandExecutor HttpCgiClient = new CommandExecutor();
}
