/*
 * Reads and sets the device's digital outputs through CGI requests. Reinitialization must run
 * before GetOutputsStates, because it builds outputsStateQuery by asking the device how many
 * outputs it has. GetOutputsStates numbers ports from zero in the order the reply lists them.
 * SetOutput sends one-based output numbers. The request paths come from Paths, whose members are
 * virtual.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class BewardDigitalIo : DigitalOutputsControllerBase
{
    protected CgiPaths Paths;
    private string outputsStateQuery;
    /// <summary>
    /// Either "=" or ":" may separate the name from the value, and only a single-digit value is
    /// captured.
    /// </summary>
    readonly Regex outputValueRegex = new Regex(@"output\d+\s*(=|:)\s*(?<doValue>\d)", RegexOptions.IgnoreCase);

    public BewardDigitalIo(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {
        Capabilities.OutputsStatesRequestSupported = true;
        Paths = new CgiPaths();
    }

    public override void Reinitialization()
    {
        base.Reinitialization();
        outputsStateQuery = ContactStateQueries.CreateContactStateUpdateQuery(ConParams, Basic.Device.Alarm.DigitalPortType.Output,
            Paths.AdminParamPath, Paths.OutputPath);
    }

    public override List<Gardalor.IpDevices.IO.DigitalPort> GetOutputsStates()
    {
        var cgiRequest = new RequestSettings(ConParams, outputsStateQuery);
        var webRequest = WebRequestFactory.CreateGetRequest(cgiRequest);
        var webRequestHelper = new CgiWebClient(false);

        var response = webRequestHelper.DownloadString(webRequest, null, null, null);

        // An empty or missing reply is logged and gives null, not an empty list, so callers must
        // check for null.
        if (string.IsNullOrEmpty(response))
        {
            Logger.LogError("Ошибка при получение состоянии выходов Beward N-Series", "{6E37EC08-F21A-4CF9-8B85-A64D5ED01867}");
            return null;
        }

        var digitalPorts = new List<Gardalor.IpDevices.IO.DigitalPort>();

        var matches = outputValueRegex.Matches(ResponseDecoder.RemoveAllWhiteSpaces(response));

        // Port numbers follow match order, not the digits in the output names. For example, a
        // reply of output1=0 and output2=1 gives ports 0 and 1 with states 0 and 1.
        int outputNummer = 0;

        foreach (Match m in matches)
        {
            digitalPorts.Add(new Gardalor.IpDevices.IO.DigitalPort(outputNummer, Basic.ConvertHelper.StringToInt(m.Groups["doValue"].Value, 0)));

            outputNummer++;
        }

        return digitalPorts;
    }

    public override void SetOutput(int outputNumber, int outputActionEnum)
    {
        // SetOutput(0, 1) sends "/cgi-bin/io/output.cgi?action=1:\" with the default paths,
        // because the number is shifted to one-based form.
        var cgiRequest = new RequestSettings(ConParams,
            string.Format("{0}?action={1}:{2}", Paths.OutputPath, outputNumber + 1, SignalValueToken(outputActionEnum)));
        var webRequest = WebRequestFactory.CreateGetRequest(cgiRequest);

        var webRequestHelper = new CgiWebClient(false);
        webRequestHelper.DownloadString(webRequest, null, null, null);
    }

    /// <summary>
    /// Maps 0 to "/" and 1 to "\". Any other value throws before a request is sent. Subclasses may
    /// override this mapping.
    /// </summary>
    protected virtual string SignalValueToken(int portState)
    {
        switch (portState)
        {
            case 0:
                return @"/";
            case 1:
                return @"\";
            default:
                throw new NotSupportedException("Неизвестное значение сигнала на выходе");
        }
    }
}
