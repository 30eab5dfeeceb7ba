/*
 * Lists recorded time ranges on a camera by sending a CGI query for a UTC interval and parsing the
 * reply text. The query is repeated with a growing offset while the reply contains MOREDATA. Each
 * StartUTC/StopUTC pair found in a reply becomes one ArchiveFragment with UTC times, and the pages
 * are joined in the order received.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


using Gardalor.RealTimeFrameProviding;

class ArchiveFragmentReader2
{
    readonly ConnectionParameters _conParams;
    readonly CgiCommandExecutor2 _commandExecutor = new CgiCommandExecutor2();

    public ArchiveFragmentReader2(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        List<ArchiveFragment> _fragments = new List<ArchiveFragment>();
        // Offset sent to the device, equal to the number of fragments already collected; for
        // example, a first reply with 50 fragments and MOREDATA makes the next query ask from
        // offset 50.
        int max = 0;
        string response = "";

        do
        {
            uint start = UnixTimeConverter.ToUnixSecondsUInt32(from);
            uint stop = UnixTimeConverter.ToUnixSecondsUInt32(to);

            string command = string.Format("/cgi-bin/system?USER={0}&PWD={1}&V2_QUERYLS={2},{3},RECORDING,{4}", Uri.EscapeDataString(_conParams.Login ?? string.Empty), Uri.EscapeDataString(_conParams.Password ?? string.Empty), start, stop, max);
            response = HttpRequestExecutor.ExecuteGetRequest(_commandExecutor, _conParams, command);

            List<ArchiveFragment> parsedFragments = ParseFragments(response);
            _fragments.AddRange(parsedFragments);
            max += parsedFragments.Count;

        } while (NumberParser.ContainsText(response, "MOREDATA"));

        return _fragments;
    }

    /// <summary>
    /// The dot does not match newlines, so one match only spans a StartUTC value and a StopUTC
    /// value on the same line; the lookbehinds keep the quoted prefixes out of the captured digits.
    /// </summary>
    internal static readonly Regex FragmentRegex = new Regex(@"(?<=StartUTC="")(?<StartUTC>\d+).+(?<=StopUTC="")(?<StopUTC>\d+)", RegexOptions.CultureInvariant);
    internal static List<ArchiveFragment> ParseFragments(string text)
    {
        var captures = FragmentRegex.Matches(text);
        var result = new List<ArchiveFragment>();

        foreach (Match m in captures)
            result.Add(ParseArchiveFragment(m));
        return result;
    }

    static ArchiveFragment ParseArchiveFragment(Match m)
    {
        string strUtc = m.Groups["StartUTC"].Value;
        DateTime tStartUTC = UnixTimeConverter.FromUnixSeconds((long)int.Parse(strUtc), DateTimeKind.Utc);
        string strStopUTC = m.Groups["StopUTC"].Value;
        DateTime tStopUTC = UnixTimeConverter.FromUnixSeconds((long)int.Parse(strStopUTC), DateTimeKind.Utc);

        return new ArchiveFragment(tStartUTC, tStopUTC);
    }
}
