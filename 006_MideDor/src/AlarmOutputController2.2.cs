/*
 * Drives an alarm output box over HTTP. SwitchOutput sends a GET that names one output and logs an
 * error when the reply is empty. GetOutputsStates queries the outputs and turns each parsed reply
 * pair into a DigitalPort.
 */
using Gardalor.RealTimeFrameProviding;

class AlarmOutputController2 : IoDeviceBase
{
    public AlarmOutputController2(ConnectionParameters conParams)
        : base(conParams)
    {
        // Advertises that GetOutputsStates may be called on this device.
        IoProperties.OutputsStatesRequestSupported = true;
    }

    public override void SwitchOutput(int state, int outputNumber)
    {
        string cmd = string.Format("http://{0}/cgi-bin/alarm.cgi?output={1}", NetworkAddress, outputNumber);

        string response = HttpRequestExecutor.ExecuteGET(Credentials, cmd, false, true);

        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.WriteError("9F5B7665-F5BD-44FC-907D-5BDA99486B78");
        }
    }

    public override System.Collections.Generic.List<Gardalor.IpDevices.IO.DigitalPort> GetOutputsStates()
    {
        string cmd = string.Format("http://{0}{1}", NetworkAddress, "/cgi-bin/io/output.cgi?check=1");

        var kvp = HttpRequestExecutor.ExecuteAndParseGETToEnd(Credentials, cmd);

        var res = new System.Collections.Generic.List<Gardalor.IpDevices.IO.DigitalPort>();

        // Ports are numbered 0, 1, 2 and so on in the order the parsed pairs are enumerated, not
        // by their keys.
        int i = 0;
        foreach (var item in kvp)
        {
            res.Add(new Gardalor.IpDevices.IO.DigitalPort(i, System.Convert.ToInt32(item.Value)));
            i++;
        }

        return res;
    }
}
