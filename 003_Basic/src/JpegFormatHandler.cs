/*
 * Checks that an SDP track describes JPEG video and sets a JpegVideoCodec as the codec state. An
 * rtpmap line whose codec name lacks "jpeg" is logged and rejected, any other line passes, and
 * every format string is accepted.
 */
using System.Text.RegularExpressions;

public class JpegFormatHandler : SdpTrackParser
{
    public JpegFormatHandler()
        : base(@"m\s?=\s?video", @"m\s?=\s?audio")
    {
        SetupState = new JpegVideoCodec();
    }

    protected override bool IsVideoTrack(string line)
    {
        // validate a=rtpmap:96 JPEG/90000’
        Match match = RtpmapRegex.Match(line);
        if (match.Success)
        {
            var codecName = match.Groups["codecName"].Value;
            if (!StringMatcher.
                Contains(codecName, "jpeg"))
            {
                LogFacade.
                    LogErrorMessage(string.
                                        Format("Wrong video format might be chosen. Expected MJPEG, but device returned - {0}", codecName));
                return false;
            }
        }
        return true;
    }

    public override bool TryParseVideoFormat(string format)
    {
        return true;
    }
}
