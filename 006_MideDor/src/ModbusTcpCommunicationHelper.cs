/*
 * Fetches a page from the device over HTTP and takes the input and output channel counts from its
 * "DICH=" and "DOCH=" fields. They are returned as an immutable InputsAndOutputsCount.
 * GetInputsAndOutputsCount throws InvalidOperationException when the page is null or empty.
 * ParseIoPortCounts throws ParsingException when either field is missing.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

public static class IoPortCountReader
{
    /// <summary>
    /// A single client instance is shared by every call of this static class.
    /// </summary>
    private static readonly CameraWebClient WebClient = new CameraWebClient();
    private static readonly Regex InputsCountRegex = new Regex(@"DICH=(?<inputsCount>\d+)");
    private static readonly Regex OutputsCountRegex = new Regex(@"DOCH=(?<outputsCount>\d+)");

    public static InputsAndOutputsCount GetInputsAndOutputsCount(ConnectionParameters connParams)
    {
        string webPageContent = HttpHelper2.ExecuteGetRequest(WebClient, connParams, "/cgi_get?page=javahmi.htm");

        if (string.IsNullOrEmpty(webPageContent))
        {
            throw new InvalidOperationException("Не удалось получить количество портов от модуля удаленного ввода-вывода");
        }

        InputsAndOutputsCount inputsAndOutputsCount = ParseIoPortCounts(webPageContent);

        return inputsAndOutputsCount;
    }

    internal static InputsAndOutputsCount ParseIoPortCounts(string content)
    {
        // Only the first occurrence of each field is used, even if the page repeats it.
        Match inputsMatch = InputsCountRegex.Match(content);
        Match outputsMatch = OutputsCountRegex.Match(content);

        if (!inputsMatch.Success || !outputsMatch.Success)
        {
            throw new ParsingException("Не удалось распарсить количество тревожных входов/выходов");
        }

        string inputsCount = inputsMatch.Groups["inputsCount"].Value;
        string outputsCount = outputsMatch.Groups["outputsCount"].Value;

        // UInt16.Parse throws OverflowException for a value above 65535. For example, "DICH=8"
        // gives 8.
        ushort inputCount = UInt16.Parse(inputsCount);
        ushort outputsCountValue = UInt16.Parse(outputsCount);

        var inputsAndOutputsCount = new InputsAndOutputsCount(inputCount, outputsCountValue);
        return inputsAndOutputsCount;
    }
}

public class InputsAndOutputsCount
{
    private readonly ushort _inputPortsCount;
    private readonly ushort _outputPortsCount;

    public ushort InputPortsCount
    {
        get { return _inputPortsCount; }
    }

    public ushort OutputsCount
    {
        get { return _outputPortsCount; }
    }

    public InputsAndOutputsCount(ushort inputPortsCount, ushort outputPortsCount)
    {
        _inputPortsCount = inputPortsCount;
        _outputPortsCount = outputPortsCount;
    }

    /// <summary>
    /// Two instances are equal when both the input count and the output count match. Any other
    /// type, or null, compares unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as InputsAndOutputsCount;

        if (other == null)
            return false;

        return other.InputPortsCount == InputPortsCount && other.OutputsCount == OutputsCount;
    }
}
