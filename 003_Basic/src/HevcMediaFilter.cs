/*
 * Recognises the HEVC video entry of an SDP description and, when metadata is used, decodes the
 * VPS, SPS and PPS parameter sets it carries into an HevcConfig.
 */
using System.Text.RegularExpressions;

public class HevcMediaFilter : MediaDescriptionFilter
{
    public HevcMediaFilter() : base(@"m\s?=\s?video", @"m\s?=\s?audio")
    {
        _mediaParserParams = new HevcConfig();
    }
    protected override bool IsHevcCodec(string sdpStr)
    {
        // With no codec-name match the codec is accepted, and a match is accepted only when its
        // name matches 265 or hevc.
        Match match = _paramValue.Match(sdpStr);
        if (match.Success)
        {
            string buffer = match.Groups["codecName"].Value;
            if (!CodecNameComparer.Matches(buffer, "265") && !CodecNameComparer.Matches(buffer, "hevc"))
            {
                return false;
            }
        }
        return true;
    }

    protected override bool ParseHevcParameters(string sdpStr)
    {
        if (isMetadataUsed)
        {
            // All three properties are read with the same separator and terminator sets.
            string psP = ResponseParser.GetStrProfileVariable(sdpStr, @"sprop-pps", new[] { '=' }, new[] { '%', '?', ' ', ';' });
            string psS = ResponseParser.GetStrProfileVariable(sdpStr, @"sprop-sps", new[] { '=' }, new[] { '%', '?', ' ', ';' });
            string psV = ResponseParser.GetStrProfileVariable(sdpStr, @"sprop-vps", new[] { '=' }, new[] { '%', '?', ' ', ';' });
            byte[] sps = Base64Decoder.FromBase64String(psS);
            byte[] pps = Base64Decoder.FromBase64String(psP);
            // The decoded sets reach the config in the order SPS, PPS, VPS, which is not the order
            // they were read.
            byte[] vpq = Base64Decoder.FromBase64String(psV);
            (_mediaParserParams as HevcConfig).ParameterSets = new HevcParameterSets(sps, pps, vpq);
        }
        return true;
    }
}
