/*
 * Drives a network I/O module's digital outputs over HTTP: SetOutput requests set.xml with a state
 * letter and a one-based id, and GetOutputsStates reads fresh.xml and turns each output element
 * into a zero-based port.
 */
using System;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using System.Collections.Generic;

internal class QuidoDigitalIoProvider : DigitalOutputsControllerBase
{
    private readonly string statesUrl;

    private readonly string setUrl;

    public QuidoDigitalIoProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {
        statesUrl = $"http://{Address}" + "/fresh.xml";
        setUrl = $"http://{Address}" + "/set.xml";
        // Tells callers that output states can be read, which GetOutputsStates provides.
        Capabilities.OutputsStatesRequestSupported = true;
    }

    public override void SetOutput(int num, int val)
    {
        char c = GetStateChar(val);
        // Example: num 2 and val 1 give "…/set.xml?type=s&id=3", because the device ids start at
        // one.
        string uRI = string.Format("{0}?type={1}&id={2}", setUrl, c, num + 1);
        HttpDeviceHelper.GetTextWithOptions(Credential, uRI, false, true, null, "\r\n", false, 15000);
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        List<DigitalPort> list = new List<DigitalPort>();
        string text = HttpDeviceHelper.GetTextWithOptions(Credential, statesUrl, false, true, null, "\r\n", false, 15000);
        // A null or empty response logs an error and returns null, not an empty list; a response
        // with no output elements returns an empty list.
        if (string.IsNullOrEmpty(text))
        {
            ErrorLogger.LogError("Не удалось получить сосотояние выходов Quido {35865DCB-7AAC-44E4-8262-4A0433097110}");
            return null;
        }
        // The parser already turns ids to zero-based, matching SetOutput's +1.
        QuidoXmlParser.ParseDigitalPorts(text, "dout", delegate (int index, int value)
        {
            list.Add(new DigitalPort(index, value));
        });
        return list;
    }

    /// <summary>
    /// Maps 0 to 'r' and 1 to 's'; any other value throws NotSupportedException before a request is
    /// sent.
    /// </summary>
    private char GetStateChar(int index)
    {
        switch (index)
        {
            case 0:
                return 'r';
            case 1:
                return 's';
            default:
                throw new NotSupportedException("Неизвестный тип состояния цифрового выхода Quido {699C1A43-35C1-4B09-A8F4-F085270D2024}");
        }
    }
}
