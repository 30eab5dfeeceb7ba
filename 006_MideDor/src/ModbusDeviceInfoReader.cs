/*
 * Reads a device's Modbus layout over HTTP. It fetches two pages, then uses regexes to take the
 * input and output counts from one page and the unit identifier from the other. If parsing fails,
 * it logs an error and falls back to 6 inputs, 6 outputs and unit 0. The two parsing helpers are
 * internal and work only on strings, so they can be exercised without a device.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

public static class ModbusDeviceInfoReader
{
    /// <summary>
    /// A single static client is reused by every call.
    /// </summary>
    private static readonly CgiWebClient _requestSender = new CgiWebClient();

    /// <summary>
    /// Accepts "=" or ":" with optional whitespace around it; "DICH: 8" yields 8. Only the first
    /// occurrence in the page is used.
    /// </summary>
    private static readonly Regex _dichRegex = new Regex(@"DICH\s*(=|:)\s*(?<inputsCount>\d+)",
        RegexOptions.IgnoreCase);

    private static readonly Regex _dochRegex = new Regex(@"DOCH\s*(=|:)\s*(?<outputsCount>\d+)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// The brackets are escaped, so only the literal text "AO[271]" followed by "=" and digits
    /// matches.
    /// </summary>
    private static readonly Regex _aoRegex = new Regex(@"AO\[271\]\s*=\s*(?<unitIdentifier>\d+)",
        RegexOptions.IgnoreCase);


    public static ModbusDeviceInfo GetModbusDeviceInformation(ConnectionParameters connParams)
    {
        // Both pages are fetched before either one is parsed, so a failure to read the first page
        // does not skip the second.
        var javahmiResponse = HttpRequestExecutor.ExecuteGetRequest(_requestSender, connParams, "/cgi_get?page=javahmi.htm");
        var modsetResponse = HttpRequestExecutor.ExecuteGetRequest(_requestSender, connParams, "/modset.htm");

        ushort intInputsCount, intOutputsCount;
        bool success = TryParseIoCounts(javahmiResponse, out intInputsCount, out intOutputsCount);
        if (!success)
        {
            ErrorLogger.LogError("Couldn't to get number of IO ports from ICP DAS device. Default number 6 will be used");
            // Both counts are reset together, so a partial parse still ends as 6/6. For example,
            // DICH found but DOCH missing gives 6/6, not 8/0.
            intInputsCount = 6;
            intOutputsCount = 6;
        }

        byte unitIdentifier;
        success = TryParseUnitIdentifier(modsetResponse, out unitIdentifier);
        if (!success)
        {
            ErrorLogger.LogError("Couldn't to get modbus unit identifier ICP DAS device. Default unit identifier 0 will be used");
            unitIdentifier = 0;
        }

        var deviceInfo = new ModbusDeviceInfo(unitIdentifier, intInputsCount, 0, intOutputsCount, 0);
        return deviceInfo;
    }

    internal static bool TryParseIoCounts(string javahmiResponse, out ushort inputsCount, out ushort outputsCount)
    {
        inputsCount = 0;
        outputsCount = 0;
        if (string.IsNullOrEmpty(javahmiResponse))
        {
            return false;
        }

        Match dichMatch = _dichRegex.Match(javahmiResponse);
        Match dochMatch = _dochRegex.Match(javahmiResponse);
        if (!dichMatch.Success || !dochMatch.Success)
        {
            return false;
        }

        string strInputsCount = dichMatch.Groups["inputsCount"].Value;
        string strOutputsCount = dochMatch.Groups["outputsCount"].Value;

        // The && short-circuits: if the input count fails, the output count stays 0. A value above
        // 65535, such as "DICH=70000", fails TryParse and leads to the defaults.
        bool success = ushort.TryParse(strInputsCount, out inputsCount) && ushort.TryParse(strOutputsCount, out outputsCount);
        return success;
    }

    internal static bool TryParseUnitIdentifier(string modsetResponse, out byte unitIdentifier)
    {
        unitIdentifier = 0;
        if (string.IsNullOrEmpty(modsetResponse))
        {
            return false;
        }

        Match unitIdentifierMatch = _aoRegex.Match(modsetResponse);
        if (!unitIdentifierMatch.Success)
        {
            return false;
        }

        string strUnitIdentifier = unitIdentifierMatch.Groups["unitIdentifier"].Value;

        // Values above 255, such as "AO[271]=300", fail byte.TryParse, so the caller falls back to
        // unit identifier 0.
        bool success = byte.TryParse(strUnitIdentifier, out unitIdentifier);
        return success;
    }
}
