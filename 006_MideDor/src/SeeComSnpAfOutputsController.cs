/*
 * Sets and reads the digital outputs of an SNP AF camera through HTTP GET requests to /vb.htm.
 * Reinitialization sizes the outputs by reading their current states, so OutputsCount equals the
 * number of recognised ports in the status reply. ParseOutputStates turns each "OK name=digit"
 * entry into a DigitalPort, mapping the two known status names to ports 0 and 1 and dropping any
 * other name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

class SeeComSnpAfOutputsController : DigitalOutputsControllerBase
{
    public SeeComSnpAfOutputsController(ConnectionParameters connParams) : base(connParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.OutputsStatesRequestSupported = true;
        Capabilities.OutputsCount = _RetrieveOutputsCount();
    }

    public override void SetOutput(int outputNumber, int newState)
    {
        // Output 0 uses portoutput and any other number uses portoutputext. For example,
        // SetOutput(1, 1) requests "/vb.htm?page=alarm.3&portoutputext=1".
        var sncCmd = outputNumber == 0 ? "portoutput" : "portoutputext";

        var cgiText = String.Format("/vb.htm?page=alarm.3&{0}={1}", sncCmd, newState);

        HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, cgiText);
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        var respText = 
            HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, 
                                                ConParams, 
                                                "/vb.htm?paratest=docurstatus&paratest=docurstatusext");

        // A null or empty reply yields an empty list, which makes OutputsCount 0 during
        // Reinitialization.
        if (!String.IsNullOrEmpty(respText))
            return ParseOutputStates(respText);

        return new List<DigitalPort>();
    }

    private int _RetrieveOutputsCount()
    {
        var outputsStates = GetOutputsStates();

        return outputsStates.Count;
    }

    /// <summary>
    /// Captures a single digit, so "OK docurstatus=1" gives port 0 with state 1, and "OK
    /// docurstatus=12" yields state 1.
    /// </summary>
    private static readonly Regex _outputsStatesRegex = new Regex(@"OK\s+(?<portName>\w+)=(?<portState>\d)",
                                                                  RegexOptions.IgnoreCase);

    internal static List<DigitalPort> ParseOutputStates(string str)
    {
        var matches = _outputsStatesRegex.Matches(str);

        var result = new List<DigitalPort>();

        foreach (Match match in matches)
        {
            var portName = match.Groups["portName"].Value;

            var portNum = _RetrieveOutputNumber(portName);

            // An unknown port name is skipped rather than failing the whole parse. A repeated
            // known name adds a second entry and raises the count.
            if (portNum == -1)
                continue;

            var portStateStr = match.Groups["portState"].Value;
            var portState = Int32.Parse(portStateStr);

            var port = new DigitalPort(portNum, portState);

            result.Add(port);
        }

        return result;
    }

    private static int _RetrieveOutputNumber(string portStr)
    {
        if (portStr == "docurstatus")
            return 0;

        if (portStr == "docurstatusext")
            return 1;

        return -1;
    }
}
