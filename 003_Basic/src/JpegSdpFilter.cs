/*
 * Filters SDP media descriptions for the video and audio sections. A codec is rejected only when
 * its rtpmap line names something other than jpeg. Attribute lines are accepted without parsing.
 */
using System.Text.RegularExpressions;

public class JpegSdpFilter : MediaDescriptionFilter {

    public JpegSdpFilter()
        : base(@"m\s?=\s?video", @"m\s?=\s?audio") {
        m_FormatInfo = new JpegFilterState();
    }

    protected override bool IsCodecAllowed(string line) {
        var match = rtpmapRegex.Match(line);
        // Lines without an rtpmap match are not judged here and fall through to true.
        if (match.Success) {
            if (!CodecNameComparer.StringsAreEqualIgnoreCase(match.Groups["codecName"].Value, "jpeg")) {
                return false;
            }
        }

        return true;
    }

    protected override bool ProcessAttributes(string line) {
        return true;
    }

}
