/*
 * Builds the PLAY request for archive playback over a direct TCP connection. The Range value comes
 * from an IDeviceNameProvider, by default a PlayRange built from the start and end times. The
 * scale, sequence, session and authorization headers follow the same rules as the tunnel request,
 * but the text is returned as plain text with no encoding step.
 */
using System;
using Gardalor;
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspArchiveRangePlayRequest : RtspCameraClient, IPlaybackSpeed
{
    protected string scaleText;
    private readonly IDeviceNameProvider _rangeProvider;
    /// <summary>
    /// Parses the scale text with the invariant culture, so "1.000" gives 1.0; a null rate throws
    /// ArgumentNullException.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public double PlaybackSpeed() { return double.Parse(scaleText, System.Globalization.CultureInfo.InvariantCulture); }

    public RtspArchiveRangePlayRequest(RtspStreamSettings settings, ITcpClientFactory clientFactory,
        DateTime startTime, DateTime endTime, string rate = "1.000", string uAg = null, IDeviceNameProvider rangeProvider = null
        )
        : base(settings, clientFactory)
    {
        scaleText = rate;

        // A supplied provider replaces the times entirely, and the times are used only for the
        // default PlayRange.
        if (rangeProvider == null)
        {
            _rangeProvider = new PlayRange(startTime, endTime);
        }
        else
        {
            _rangeProvider = rangeProvider;
        }
        if (uAg != null)
        {
            // The user agent goes into StreamInfo.StreamUrl, which becomes the User-Agent header.
            StreamInfo.StreamUrl = uAg;
        }
    }

    protected override string GetPlayRequest()
    {
        // Here each header has a space after the colon, the Range value is whatever GetName
        // returns, and CSeq sends the current counter before incrementing it.
        var text = string.Format(
            "PLAY rtsp://{0}{1} RTSP/1.0\r\n" +
            "CSeq: {2}\r\n" +
            "User-Agent: {3}\r\n" +
            "Range: {4}\r\n" +
            "Session: {5}\r\n" +
            "Scale: {6}\r\n",
            Host
            , StreamInfo.Path
            , StreamInfo.HttpCseq++
            , StreamInfo.StreamUrl
            , _rangeProvider.GetName()
            , StreamInfo.HttpSession
            , scaleText);
        // Any active type other than the three below leaves value empty and still emits an
        // Authorization header.
        if (AuthType != AuthenticationType.Inactive)
        {
            int num;
            string value = "";
            if (AuthType == AuthenticationType.Basic)
            {
                value = "Basic " + AuthHeaderBuilder.Login(Login, Password);
            }
            else if (AuthType == AuthenticationType.DigestNoneQop)
            {
                value = "Digest " + AuthHeaderBuilder.DigestLogin(Login, Password, StreamInfo.DigestState.Realm,
                        StreamInfo.DigestState.Nonce, "PLAY", StreamInfo.DigestState.Method,
                        StreamInfo.DigestState.Uri);
            }
            else if (AuthType == AuthenticationType.DigestAuthQop)
            {
                string prefix = "Digest ";
                string name = Login;
                string pwd = Password;
                string realm = StreamInfo.DigestState.Realm;
                string nonce = StreamInfo.DigestState.Nonce;
                var settings = StreamInfo.DigestState;

                // The nonce count is raised and saved before the header is built, so a stored 4 is
                // sent as 5 and kept as 5.
                num = settings.NonceCount + 1;
                settings.NonceCount = num;

                value = prefix + AuthHeaderBuilder.DigestWithQopLogin(name, pwd, realm, nonce, num, StreamInfo.DigestState.ClientNonce, StreamInfo.DigestState.Qop, "PLAY",
                    StreamInfo.DigestState.Method, StreamInfo.DigestState.Uri);
            }
            text += string.Format("Authorization: {0}\r\n", value);
        }
        // The blank line ends the header block.
        text += "\r\n";
        // Returned as plain text, with no Base64 step.
        return text;
    }
}
