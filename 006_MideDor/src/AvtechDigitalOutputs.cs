using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

/// <summary>
/// Controls the camera's alarm output through IO.cgi and reports a single output, index 0.
/// </summary>
public class AvtechDigitalOutputs : DigitalOutputsBase
{
    /// <summary>
    /// The lookbehind returns only the digits after "Output=", e.g. "Output=1" gives 1.
    /// </summary>
    private readonly Regex _outputRegex = new Regex(@"(?<=Output=)\d+",
        RegexOptions.IgnoreCase | RegexOptions.Multiline);

    public AvtechDigitalOutputs(ConnectionParameters conParams) : base(conParams)
    { }

    public override void InitializeCapabilities()
    {
        return;
    }

    public override DigitalOutputsCapabilities GetCapabilities()
    {
        // Set on every call so that callers always see state queries as supported.
        DeviceCapabilities2.OutputsStatesRequestSupported = true;
        return DeviceCapabilities2;
    }

    public override void SetOutputState(int outputIndex, int newState)
    {
        var request = new CgiRequest2(ConParams, $"/cgi-bin/user/IO.cgi");
        // Outputs are numbered from 1 on the camera, so the zero-based index is shifted, e.g.
        // index 0 becomes number=1.
        var postData = new PostData($"action=set&command=output&number={outputIndex + 1}&value={newState}");
        var webRequest = WebRequestFactory.CreatePostRequest(request);
        var resp = HttpResponseReader.SendRequest(webRequest, postData, null, null);

        // Only an empty reply counts as a failure; the reply text is not checked.
        if (string.IsNullOrEmpty(resp))
        {
            throw new DigitalOutputsControllerException("Неудачная попытка изменения состояния цифрового выхода");
        }
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        CgiRequest2 inData = new CgiRequest2(ConParams, $"/cgi-bin/user/IO.cgi?action=query&command=status");
        WebRequest webRequest = WebRequestFactory.CreateWebRequest(inData);
        string resp = HttpResponseReader.SendRequest(webRequest, null, null, null);

        if (string.IsNullOrEmpty(resp))
        {
            throw new DigitalOutputsControllerException("Некорректный ответ камеры при попытке " +
                "получения состояний цифровых выходов");
        }
        // Only the first "Output=" value is used, so the result always has one port.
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
