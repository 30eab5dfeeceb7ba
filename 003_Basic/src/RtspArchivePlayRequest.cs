/*
 * Builds the PLAY request for archive playback through an RTSP tunnel. The request holds a clock
 * range between two fixed times, the scale, session and sequence headers, and an Authorization
 * header for the configured scheme. The whole request is then passed through
 * Base64Decoder.ToBase64String.
 */
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspArchivePlayRequest : RtspTunnelClient, IPlaybackSpeed
{
    private readonly System.DateTime _startTime;
    private readonly System.DateTime _endTime;
    private readonly string _scale;

    /// <summary>
    /// Parses the scale with the invariant culture, so "1.000" gives 1.0 whatever the local
    /// culture; a null scale throws ArgumentNullException.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public double PlaybackSpeed() { return double.Parse(_scale, System.Globalization.CultureInfo.InvariantCulture); }

    public RtspArchivePlayRequest(RtspStreamSettings settings, System.DateTime startTime, System.DateTime endTime, string scale = "1.000", string userAgent = null)
        : base(settings)
    {
        _startTime = startTime;
        _endTime = endTime;
        _scale = scale;
        // The user agent is kept in StreamInfo.StreamUrl, which fills the User-Agent header.
        if (userAgent != null) StreamInfo.StreamUrl = userAgent;
    }

    protected override string GetPlayRequest()
    {
        // CSeq sends the current counter and then increments it for the next request, and both
        // times use the pattern yyyyMMddTHHmmss.ffff followed by a literal Z.
        var text = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nRange: clock={5:yyyyMMddTHHmmss.ffffZ}-{6:yyyyMMddTHHmmss.ffffZ}\r\nSession:{4}\r\nScale:{7}\r\n",
            new object[]
            {
                Host,
                StreamInfo.Path,
                StreamInfo.HttpCseq++,
                StreamInfo.StreamUrl,
                StreamInfo.HttpSession,
                _startTime,
                _endTime,
                _scale
            });
        // Any active type other than the three below leaves value empty but still emits an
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
                value = "Digest " + AuthHeaderBuilder.DigestLogin(Login,
                    Password, StreamInfo.DigestState.Realm, StreamInfo.DigestState.Nonce, "PLAY",
                    StreamInfo.DigestState.Method, StreamInfo.DigestState.Uri);
            }
            else if (AuthType == AuthenticationType.DigestAuthQop)
            {
                string prefix = "Digest ";
                string name = Login;
                string pwd = Password;
                string realm = StreamInfo.DigestState.Realm;
                string nonce = StreamInfo.DigestState.Nonce;
                var profile = StreamInfo.DigestState;
                // The nonce count is raised and stored before use, so each PLAY sends a new count;
                // a stored 2 is sent as 3 and saved as 3.
                num = profile.NonceCount + 1;
                profile.NonceCount = num;
                value = prefix + AuthHeaderBuilder.DigestWithQopLogin(name, pwd, realm, nonce, num, StreamInfo.DigestState.ClientNonce, StreamInfo.DigestState.Qop, "PLAY",
                    StreamInfo.DigestState.Method, StreamInfo.DigestState.Uri);
            }
            text += string.Format("Authorization: {0}\r\n", value);
        }
        // The blank line ends the header block.
        text += "\r\n";
        // The encoding covers the whole request, including headers and the closing blank line.
        return Base64Decoder.ToBase64String(text);
    }
}
