/*
 * Picks HEVC video out of an SDP description and turns its sprop parameters into parameter sets.
 * The base class receives patterns for the video and audio media lines, and these allow spaces
 * around the equals sign. IsHevcMedia filters the media by codec name. ExtractParameterSets
 * decodes the VPS, SPS and PPS into the holder created by the constructor.
 */
using System.Text.RegularExpressions;

public class HevcSdpFilter : ChannelSetupContext
{
    public HevcSdpFilter()
        : base("m\\s?=\\s?video", "m\\s?=\\s?audio")
    {
        ParserParameters = new ParameterSetsHolder();
    }

    protected override bool IsHevcMedia(string mediaSession)
    {
        var codecMatch = CodecRegex.Match(mediaSession);

        if (codecMatch.Success)
        {
            var codecName = codecMatch.Groups["codecName"].Value;
            // The media is rejected only when the codec regex matches and the name contains
            // neither "265" nor "hevc", ignoring case; when nothing matches, the media is
            // accepted.
            if (!StringExtensions.ContainsIgnoreCase(codecName, "265") && !StringExtensions.ContainsIgnoreCase(codecName, "hevc"))
            {
                return false;
            }
        }

        return true;
    }

    public override bool ExtractParameterSets(string attributeName)
    {
        // When the filter is inactive nothing is stored, but true is still returned.
        if (IsActive)
        {
            string ppsBase64 = SdpAttributeParser.GetParameterValue(attributeName, "sprop-pps", new char[]
			{
				'='
			}, new char[]
			{
				'%',
				'?',
				' ',
				';'
			});
            string spsBase64 = SdpAttributeParser.GetParameterValue(attributeName, "sprop-sps", new char[]
			{
				'='
			}, new char[]
			{
				'%',
				'?',
				' ',
				';'
			});
            string vpsBase64 = SdpAttributeParser.GetParameterValue(attributeName, "sprop-vps", new char[]
			{
				'='
			}, new char[]
			{
				'%',
				'?',
				' ',
				';'
			});

            byte[] spsData = Base64Helper.DecodeBase64(spsBase64);
            byte[] ppsData = Base64Helper.DecodeBase64(ppsBase64);
            byte[] vpsData = Base64Helper.DecodeBase64(vpsBase64);

            ((ParameterSetsHolder)ParserParameters).ParameterSets =
                new HevcParameterSets(spsData, ppsData, vpsData);

        }

        return true;
    }
}
