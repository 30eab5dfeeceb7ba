/*
 * Turns a device status text into DigitalPort lists: buttons come from <btnN> tags reading up or
 * dn, and LEDs from <ledN> tags reading 1 or 0. Both public methods share one parser. It takes
 * every regex match, reads the port number, and maps the active code to state 1 and anything else
 * to 0.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Exceptions;

public static class IoStatusParser
{
    /// <summary>
    /// The number is one digit only, so ports run 0 to 9. "&lt;btn12&gt;dn" does not match because
    /// '&gt;' must follow the single digit.
    /// </summary>
    private static readonly Regex _buttonPortsRegex =
        new Regex(pattern: "<btn(?<number>\\d)>(?<state>(up)|(dn))",
            options:
                RegexOptions.IgnoreCase |
                RegexOptions.CultureInvariant);

    private static readonly Regex _ledPortsRegex =
        new Regex(pattern: "<led(?<number>\\d)>(?<state>1|0)",
            options:
                RegexOptions.IgnoreCase |
                RegexOptions.CultureInvariant);

    public static List<DigitalPort> ParseButtons(string camStatus)
    {
        return ParseInputOutputStatusInfo(camStatus, _buttonPortsRegex, "dn");
    }

    public static List<DigitalPort> ParseLeds(string camStatus)
    {
        return ParseInputOutputStatusInfo(camStatus, _ledPortsRegex, "1");
    }

    private static List<DigitalPort> ParseInputOutputStatusInfo(string camStatus, Regex regex, string activeStatusCode)
    {
        // Null or empty input throws ParsingException, and so does text with no matching tag,
        // rather than returning an empty list.
        if (string.IsNullOrEmpty(camStatus))
        {
            throw new ParsingException("Input-Output status info is empty");
        }

        var matches = regex.Matches(camStatus);

        if (matches.Count == 0)
        {
            throw new ParsingException("Invalid format of Input-Output status info");
        }

        var result = new List<DigitalPort>();

        foreach (Match match in matches)
        {
            var numberGroup = match.Groups["number"];
            var portNum = Int32.Parse(numberGroup.Value);

            // With code "dn", "<btn2>dn" gives DigitalPort(2, 1); with code "1", "<led3>0" gives
            // DigitalPort(3, 0). Repeated tags produce repeated ports in document order.
            var state = match.Groups["state"].Value == activeStatusCode ? 1 : 0;
            var port = new DigitalPort(portNum, state);
            result.Add(port);
        }

        return result;
    }
}
