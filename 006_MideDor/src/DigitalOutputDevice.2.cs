/*
 * Reads and sets camera digital output states through HTTP POST requests to CGI endpoints. It uses
 * the connection parameters given at construction and one request sender shared by all instances.
 * Reading sends a configuration query and parses the XML reply into a single port.
 */
using Gardalor.CommonLib.Language;
using Basic.Types;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.Metadata;

/// <summary>Компонент выходов IP камер.</summary>
public class DigitalOutputDevice : IpDeviceBase
{
    private readonly ConnectionParameters _connParams;

    /// <summary>Конструктор с параметрами подключения к камере.</summary>
    public DigitalOutputDevice(ConnectionParameters connParams)
        : base(connParams)
    {
        _connParams = connParams;
    }

    /// <summary>Включает поддержку запроса состояний выходов.</summary>
    public override void EnableOutputStateRequests()
    {
        DeviceCapabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>Переопределенный метод получения информации о состояниях входов и выходов.</summary>
    public override List<DigitalPort> GetOutputsStates()
    {
        // Requests the sensor configuration as XML and passes the reply text directly to the
        // parser.
        string xml = HttpRequestExecutor.ExecutePostRequest(_requestSender, _connParams,
            "/cgi-bin/getxml", "cmd=get;func=sensorCfgEx");
        DigitalPort output = DigitalPortParser.ParseOutputsStates(xml);
        // Only one port is parsed, so the returned list always holds exactly one element.
        return new List<DigitalPort> { output };
    }

    /// <summary>Переопределенный метод установки состояния выхода.</summary>
    public override void SetOutputState(int portNumber, int value)
    {
        // For example, value 1 yields the body "cmd=sensoroutput;sendetIOtype=1;".
        string output = string.Format("cmd=sensoroutput;sendetIOtype={0};", value);
        HttpRequestExecutor.ExecutePostRequest(_requestSender, _connParams, "/cgi-bin/alarmCfgEx", output);
    }

    private static readonly CgiRequestSender _requestSender = new CgiRequestSender();
}
