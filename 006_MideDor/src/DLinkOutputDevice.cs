/*
 * Switches and reads a camera's alarm outputs through plain HTTP GET requests to its io.cgi page.
 * SetOutput turns the requested state into an "on" or "off" query value and sends it for one
 * output. GetOutputsStates fetches the whole page and parses each "outN = value" line with the
 * shared regex into DigitalPort entries. Address and Credential come from the base class, which is
 * built from the connection parameters.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Тревожные выходы устройств семейства DLink NIP-CA
/// </summary>
internal class DLinkOutputDevice : DigitalOutputsControllerBase
{
    /// <summary>
    /// Multiline lets $ match at every line end, with an optional \r before it. RightToLeft makes
    /// Matches return them from the last line back to the first, so the resulting list is in
    /// reverse page order.
    /// </summary>
    private static readonly Regex _io = new Regex(@"out(?<outIndex>\d+)\s*=\s*(?<outState>.*)\r?$",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.RightToLeft);

    public DLinkOutputDevice(ConnectionParameters conParams) : base(conParams)
    {
        // Advertises to callers that GetOutputsStates can be used with this device.
        Capabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>
    /// Задать состояние выхода
    /// </summary>
    /// <param name="outputIndex">
    /// Номер выхода
    /// </param>
    /// <param name="state">
    /// Состояние выхода
    /// </param>
    public override void SetOutput(int outputIndex, int state)
    {
        // http://172.23.4.88/config/io.cgi?out1=on/off (включить/выключить определенный выход)
        string onOffStr;
        // Only state 1 maps to "on"; 0 and any other value, such as 2 or -1, send "off".
        switch (state)
        {
            case 0:
                onOffStr = "off";
                break;
            case 1:
                onOffStr = "on";
                break;
            default:
                onOffStr = "off";
                break;
        }

        // The caller's index is zero-based and the device's is one-based, so outputIndex 0 with
        // state 1 produces "out1=on".
        string url = string.Format("/config/io.cgi?out{0}={1}", outputIndex + 1, onOffStr);

        string command = string.Format("http://{0}{1}", Address, url);

        HttpDeviceHelper.GetTextWithOptions(Credential, command, false, true /*Если камера 403 ошибку выдаст, то пофик: она уже игде-то задействована*/, null, "\r\n", false, 15000);
    }

    /// <summary>
    /// Считать состояние выходов камеры
    /// </summary>
    /// <returns></returns>
    public override List<DigitalPort> GetOutputsStates()
    {
        // http://172.23.4.88/config/io.cgi
        var url = string.Format("http://{0}{1}", Address, "/config/io.cgi");

        var result = HttpDeviceHelper.GetTextWithOptions(Credential, url, true, true, null, "\n", false, 15000);
        // A null or empty reply is logged and returned as null rather than an empty list, so
        // callers must check for null.
        if (string.IsNullOrEmpty(result))
        {
            LogHelper.LogError("Не удалось запросить состояние выходов", "747A9228-80D8-4643-9274-26520C32DEB7");
            return null;
        }

        var matches = _io.Matches(result);
        var digitalOutputsList = new List<DigitalPort>();

        foreach (Match match in matches)
        {
            var io = match.Groups["outState"].Value;

            // An empty value is only logged; the loop still adds the output with state 0.
            if (string.IsNullOrEmpty(io))
            {
                LogHelper.LogError(string.Format("Состояние тревожного выхода №{0} пусто. Исходная строка: {1}", match.Groups["outIndex"].Value, result),
                        "311DF557-F88F-4291-9FE1-294A1B7A3450");
            }

            // Any value other than "on" (ignoring case), including "off" or an empty capture,
            // reads as 0.
            var state = io.Equals("on", StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;
            // A non-numeric index falls back to 0. The number is stored as the page gives it and
            // is not shifted back by the one that SetOutput adds.
            var index = Basic.ConvertHelper.StringToInt(match.Groups["outIndex"].Value, 0);

            digitalOutputsList.Add(new DigitalPort(index, state));
        }

        return digitalOutputsList;
    }
}
