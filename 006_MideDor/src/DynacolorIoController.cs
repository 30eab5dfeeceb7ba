/*
 * Drives a camera's digital outputs through HTTP CGI requests. GetOutputsStates fetches the IO
 * event data page and hands the text to a helper's GetDigitalOutputPorts, throwing if the reply is
 * null or empty. SetOutput turns a zero-based index and a 0/1 state into a one-based output URI,
 * and throws unless the reply contains "OK". The constructor flags state requests as supported, so
 * callers may use GetOutputsStates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalOutputs;

/// <summary>
/// Цифровой выход камеры Dynacolor;
/// </summary>
internal class DynacolorIoController : DigitalOutputsControllerBase
{
    /// <summary>
    /// Filled with the one-based output number and then the state character; index 0 with state 1
    /// gives action=1:/.
    /// </summary>
    const String PropUriFormat = "/cgi-bin/io/output.cgi?action={0}:{1}";
    const String PropUriStatus = "/cgi-bin/admin/eventdata.cgi?action=get&group=IO";

    public DynacolorIoController(ConnectionParameters conParams)
        : base(conParams)
    {
        base.Capabilities.OutputsStatesRequestSupported = true;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        String strResponse = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, PropUriStatus);
        if (String.IsNullOrEmpty(strResponse))
            throw new DigitalOutputsControllerException("Некорректный ответ камеры при попытке получения состояний цифровых выходов");

        List<DigitalPort> dPortsState = Dynacolor_IO_Helper.GetDigitalOutputPorts(strResponse).ToList();

        return dPortsState; 
    }

    public override void SetOutput(int itemIndex, int state)
    {
        String strstate = String.Empty;
        strstate = GetDoSetStateStr(state);

        // Callers pass zero-based indexes, while the CGI numbers outputs from 1.
        Int32 portNumber = itemIndex + 1;
        String relativeUri = String.Format(PropUriFormat, portNumber, strstate);

        RequestSettings extReq = new RequestSettings(ConParams, relativeUri);
        extReq.KeepAlive = false;

        WebRequest webRequest = WebRequestFactory.CreateGetRequest(extReq);
        string ans = CommandExecutor.DownloadString(webRequest, null, null, null); 
        // A null, empty or non-OK reply is reported as a controller exception rather than
        // returned.
        if (String.IsNullOrEmpty(ans) || !ans.Contains("OK"))
            throw new DigitalOutputsControllerException("Неудачная попытка изменения состояния цифрового выхода");
    }

    private String GetDoSetStateStr(int newState)
    {
        // State 0 maps to a backslash and 1 to a forward slash; any other value gives an empty
        // string, which leaves nothing after the colon in the URI.
        if (newState == 0) return "\\";
        if (newState == 1) return "/";
        return "";
    }
}
