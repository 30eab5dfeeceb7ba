/*
 * Narrows channel setup to JPEG video: the base receives patterns for "m=video" and "m=audio"
 * lines with optional spaces. A media description is rejected only when the rtpmap regex matches
 * and its codec name lacks "jpeg". Every attribute is accepted.
 */
using System.Text.RegularExpressions;

public class JpegSessionDescriptor : ChannelSetupContext
{
    public JpegSessionDescriptor()
        : base("m\\s?=\\s?video", "m\\s?=\\s?audio")
    {

        _codecFilter = new CodecFilter();
    }

    protected override bool AcceptsMediaDescription(string line)
    {
        Match match = _rtpMapRegex.Match(line);
        if (match.Success &&
            !StringExtensions.ContainsIgnoreCase(match.Groups["codecName"].Value, "jpeg"))
        {
            return false;
        }
        return true;
    }

    public override bool AcceptsAttribute(string sdpStack)
    {
        return true;
    }
}
