/*
 * Reads how many digital inputs and outputs a remote I/O module has. It fetches one status page
 * over HTTP and takes the DICH and DOCH numbers from its text. A null or empty page is rejected
 * before parsing.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

public static class RemoteIoCountReader
{
    private static readonly HttpRequester RequestExecutor = new HttpRequester();

    private static readonly Regex InputsCountRegex =
        new Regex(@"DICH=(?<inputsCount>\d+)");

    private static readonly Regex OutputsCountRegex =
        new Regex(@"DOCH=(?<outputsCount>\d+)");

    public static IoCounts GetInputsAndOutputsCount(ConnectionParameters connParams)
    {
        string response = CameraCommandSender.ExecuteGetRequest(RequestExecutor,
            connParams, "/cgi_get?page=javahmi.htm");

        if (string.IsNullOrEmpty(response))
        {
            throw new InvalidOperationException("Не удалось получить количество портов от модуля удаленного ввода-вывода");
        }

        IoCounts portsCount = ParseIoCounts(response);

        return portsCount;
    }

    /// <summary>
    /// Takes the first match of each pattern and throws ParsingException if either is missing. A
    /// value above 65535 makes ushort.Parse throw OverflowException. Example: text containing
    /// DICH=8 and DOCH=4 yields 8 inputs and 4 outputs.
    /// </summary>
    internal static IoCounts ParseIoCounts(string response)
    {
        Match matchInputs = InputsCountRegex.Match(response);
        Match matchOutputs = OutputsCountRegex.Match(response);

        if (!matchInputs.Success || !matchOutputs.Success)
        {
            throw new ParsingException(
                "Не удалось распарсить количество тревожных входов/выходов");
        }

        string strInputs = matchInputs.Groups["inputsCount"].Value;
        string strOutputs = matchOutputs.Groups["outputsCount"].Value;

        ushort inputs = ushort.Parse(strInputs);
        ushort outouts = ushort.Parse(strOutputs);

        IoCounts result = new IoCounts(inputs, outouts);

        return result;
    }
}
