/*
 * Reads and sets the device's digital output with HTTP POSTs to CGI paths. GetOutputsStates
 * queries the sensor config and passes the reply to AlarmInputParser, and SetOutput posts the new
 * value. All instances share one static CgiWebClient.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;


public class AlarmIoController2 : DigitalOutputsControllerBase
{
    private readonly ConnectionParameters _connParams;


    public AlarmIoController2(ConnectionParameters connParams): base(connParams)
	{
        _connParams = connParams;
	}


    public override void Reinitialization()
    {
        // Declares that output states can be requested, which GetOutputsStates serves.
        Capabilities.OutputsStatesRequestSupported = true;
	}


    public override List<DigitalPort> GetOutputsStates()
    {
        string s = HttpRequestExecutor.ExecutePostRequest(RequestSender, _connParams, "/cgi-bin/getxml", "cmd=get;func=sensorCfgEx");
        DigitalPort status = AlarmInputParser.ParseInputState(s);
        // The list always holds exactly one port.
        var result = new List<DigitalPort>() { status };
        return result;
	}


    public override void SetOutput(int b, int c)
    {
        // Only c reaches the request; b is not used, so SetOutput(3, 1) posts sendetIOtype=1.
        HttpRequestExecutor.ExecutePostRequest(RequestSender, _connParams, "/cgi-bin/alarmCfgEx", string.Format("cmd=sensoroutput;sendetIOtype={0};", c));
	}


    private static readonly CgiWebClient RequestSender = new CgiWebClient();
}
