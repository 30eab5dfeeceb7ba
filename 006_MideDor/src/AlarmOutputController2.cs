/*
 * Sets and reads a device's digital alarm outputs through HTTP CGI requests. SetOutput sends the
 * requested value to alarm.cgi and logs an error when the reply is empty. GetOutputsStates queries
 * output.cgi and turns each returned key-value pair into a port.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

internal class AlarmOutputController2 : DigitalOutputsControllerBase
{
    public AlarmOutputController2(ConnectionParameters conParams) : base(conParams)
    {
        // Declares that output states can be read back, which GetOutputsStates provides.
        Capabilities.OutputsStatesRequestSupported = true;
    }
    public override void SetOutput(int port, int value)
    {
        string url = string.Format("http://{0}/cgi-bin/alarm.cgi?output={1}", Address, value);
        string response = HttpDeviceHelper.GetTextWithOptions(Credential, url, false, true, default(Encoding), "\r\n", false, 15000);
        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.LogError("9F5B7665-F5BD-44FC-907D-5BDA99486B78");
        }
    }
    public override List<DigitalPort> GetOutputsStates()
    {
        string url = string.Format("http://{0}{1}", Address, "/cgi-bin/io/output.cgi?check=1");
        Dictionary<string, string> values = HttpDeviceHelper.GetKeyValues(Credential, url);
        List<DigitalPort> ports = new List<DigitalPort>();
        int index = 0;
        foreach (KeyValuePair<string, string> pair in values)
        {
            // Ports are numbered 0, 1, 2… in the dictionary's enumeration order, not by key. A
            // value that is not an integer makes Convert throw.
            ports.Add(new DigitalPort(index, Convert.ToInt32(pair.Value)));
            index++;
        }
        return ports;
    }
}
