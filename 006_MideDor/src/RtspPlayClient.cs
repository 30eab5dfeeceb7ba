/*
 * Builds the RTSP PLAY request for archive playback, with a Range header that starts at the given
 * clock time and a Scale header that carries the playback rate. Both branches send the same lines
 * apart from one difference. The authenticated branch adds an Authorization header, built from the
 * stored login and the server's challenge for Basic, Digest or Digest with qop.
 */
using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using RtspClientBase = RtspTcpSession;

public class RtspPlayClient : RtspClientBase
{
    private readonly string scale;
    private readonly string rangeStart;

    public RtspPlayClient(string scale, string rangeStart, FrameSink frameSink, Gardalor.ITcpClientFactory factory)
        : base(frameSink, factory)
    {
        this.scale = scale;
        this.rangeStart = rangeStart;
    }

    /// <summary>
    /// команда для запуска передачи потоков RTP
    /// </summary>
    protected override string BuildPlayRequest()
    {
        string s = string.Empty;
        // Without authentication the Authorization line is left out entirely.
        if (AuthType ==
            AuthenticationType.None)
        {
            // Each build increments StreamInfo.ChannelCount, which fills the CSeq line, so two
            // calls yield two different sequence numbers. LastSdpResponse fills the request
            // target.
            s = string.Format("PLAY {0} RTSP/1.0\r\n" +
                               "CSeq: {1}\r\n" +
                               "User-Agent: {2}\r\n" +
                               "Session: {3}\r\n" +
                                string.Format("Range: clock={0}-\r\n", rangeStart) +
                                string.Format("Scale: {0}\r\n\r\n", scale),
                            StreamInfo.LastSdpResponse,
                            StreamInfo.ChannelCount++,
                            StreamInfo.ServerName,
                            StreamInfo.SessionId);
        }
        else
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Basic " +
                    AuthenticationHelper.ComputeBasicAuthToken(Login, Password);
            }
            else if (AuthType == AuthenticationType.Digest)
            {
                authorization = "Digest " +
                AuthenticationHelper.BuildDigestAuthorization(Login, Password,
                    StreamInfo.Challenge.Realm,
                    StreamInfo.Challenge.Nonce,
                    "PLAY",
                    StreamInfo.Challenge.UserName,
                    StreamInfo.Challenge.Opaque);
            }
            else if (AuthType == AuthenticationType.DigestAuthQop)
            {
                var prefix = "Digest ";
                var user = Login;
                var pass = Password;
                var realm = StreamInfo.Challenge.Realm;
                var nonce = StreamInfo.Challenge.Nonce;
                var authState = StreamInfo.Challenge;
                // The nonce count is raised before use so that each qop request sends a new count
                // value, as qop digest expects.
                var nonceCount = (++authState.NonceCount);
                var clientNonce = StreamInfo.Challenge.ClientNonce;
                var qop = StreamInfo.Challenge.Qop;
                var method = "PLAY";
                var digestUri = StreamInfo.Challenge.UserName;
                var opaque = StreamInfo.Challenge.Opaque;

                authorization = prefix + AuthenticationHelper.BuildDigestAuthorizationWithQop(user, pass, realm, nonce, nonceCount, clientNonce, qop, method, digestUri, opaque);
            }
            // The layout matches the unauthenticated request, with the Authorization line placed
            // before Session, and the format arguments follow that same order.
            s = string.Format("PLAY {0} RTSP/1.0\r\n" +
            "CSeq: {1}\r\n" +
            "User-Agent: {2}\r\n" +
            "Authorization: {3}\r\n" +
            "Session: {4}\r\n" +
                string.Format("Range: clock={0}-\r\n", rangeStart) +
                string.Format("Scale: {0}\r\n\r\n", scale),
            StreamInfo.LastSdpResponse,
            StreamInfo.ChannelCount++,
            StreamInfo.ServerName,
            authorization, StreamInfo.SessionId);
        }
        return s;
    }
}
