/*
 * Switches and reads the camera's alarm output through IO CGI requests. SetOutput posts a set
 * command and fails only on an empty reply. GetOutputsStates queries the status text and returns
 * the first Output value as port 0.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

public class AvtechDigitalOutputs : DigitalOutputsControllerBase
{
    private readonly Regex _outputRegex = new Regex(@"(?<=Output=)\d+",
        RegexOptions.IgnoreCase | RegexOptions.Multiline);

    public AvtechDigitalOutputs(ConnectionParameters conParams) : base(conParams)
    { }

    public override void Reinitialization()
    {
        return;
    }

    public override DigitalOutputsCapabilities GetCapabilities()
    {
        // Status queries are always reported as supported, and the flag is set again on the shared
        // Capabilities object at each call.
        Capabilities.OutputsStatesRequestSupported = true;
        return Capabilities;
    }

    public override void SetOutput(int outputIndex, int newState)
    {
        var request = new RequestSettings(ConParams, $"/cgi-bin/user/IO.cgi");
        // Camera numbering starts at 1, so outputIndex 0 with newState 1 posts number=1&value=1.
        var postData = new WebRequestData($"action=set&command=output&number={outputIndex + 1}&value={newState}");
        var webRequest = WebRequestFactory.CreatePostRequest(request);
        var resp = CommandExecutor.DownloadString(webRequest, postData, null, null);

        // Any non-empty reply counts as success; its content is not checked.
        if (string.IsNullOrEmpty(resp))
        {
            throw new DigitalOutputsControllerException("Неудачная попытка изменения состояния цифрового выхода");
        }
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        RequestSettings inData = new RequestSettings(ConParams, $"/cgi-bin/user/IO.cgi?action=query&command=status");
        WebRequest webRequest = WebRequestFactory.CreateGetRequest(inData);
        string resp = CommandExecutor.DownloadString(webRequest, null, null, null);

        if (string.IsNullOrEmpty(resp))
        {
            throw new DigitalOutputsControllerException("Некорректный ответ камеры при попытке " +
                "получения состояний цифровых выходов");
        }
        // The lookbehind takes the digits after the first Output= in any letter case. For status
        // text containing Output=1 the result is one port 0 in state 1, and any later Output
        // entries are ignored.
        Match match = _outputRegex.Match(resp);
        if (!match.Success)
        {
            throw new DigitalOutputsControllerException("Не удалось распарсить ответ камеры и " +
                "получить состояния цифровых выходов ");
        }
        return new List<DigitalPort>
        {
            new DigitalPort(0, int.Parse(match.Value)),
        };
    }
}
