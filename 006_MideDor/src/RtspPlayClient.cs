using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Sends the RTSP PLAY request with a clock range start and a Scale header, with optional Basic,
/// Digest or nonce-count Digest authorization.
/// </summary>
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
        if (authType ==
            AuthenticationType.None)
        {
            // Range has an open end, so playback runs from rangeStart until stopped.
            s = string.Format("PLAY {0} RTSP/1.0\r\n" +
                               "CSeq: {1}\r\n" +
                               "User-Agent: {2}\r\n" +
                               "Session: {3}\r\n" +
                                string.Format("Range: clock={0}-\r\n", rangeStart) +
                                string.Format("Scale: {0}\r\n\r\n", scale),
                            MelnonexSessionInfo.Url,
                            MelnonexSessionInfo.CSeq++,
                            ClientInfo.UserAgent,
                            MelnonexSessionInfo.SessionId);
        }
        else
        {
            string authorization = "";
            if (authType == AuthenticationType.Basic)
            {
                authorization = "Basic " +
                    MelnonexDigestAuthenticator.GetBasicCredentials(userName, password);
            }
            else if (authType == AuthenticationType.Digest)
            {
                authorization = "Digest " +
                MelnonexDigestAuthenticator.GetDigestResponse(userName, password,
                    MelnonexSessionInfo.Auth.Realm,
                    MelnonexSessionInfo.Auth.Nonce,
                    "PLAY",
                    MelnonexSessionInfo.Auth.DigestUri,
                    MelnonexSessionInfo.Auth.Opaque);
            }
            else if (authType == AuthenticationType.NC)
            {
                var prefix = "Digest ";
                var user = userName;
                var pass = password;
                var realm = MelnonexSessionInfo.Auth.Realm;
                var nonce = MelnonexSessionInfo.Auth.Nonce;
                var authState = MelnonexSessionInfo.Auth;
                // The nonce count is incremented on the shared auth state before hashing, so each
                // PLAY sends a higher count than the one before.
                var nonceCount = (++authState.NonceCount);
                var clientNonce = MelnonexSessionInfo.Auth.ClientNonce;
                var qop = MelnonexSessionInfo.Auth.Qop;
                var method = "PLAY";
                var digestUri = MelnonexSessionInfo.Auth.DigestUri;
                var opaque = MelnonexSessionInfo.Auth.Opaque;

                authorization = prefix + MelnonexDigestAuthenticator.GetNonceCountDigestResponse(user, pass, realm, nonce, nonceCount, clientNonce, qop, method, digestUri, opaque);
            }
            // Any other authentication type leaves authorization empty but still sends an
            // Authorization header.
            s = string.Format("PLAY {0} RTSP/1.0\r\n" +
            "CSeq: {1}\r\n" +
            "User-Agent: {2}\r\n" +
            "Authorization: {3}\r\n" +
            "Session: {4}\r\n" +
                string.Format("Range: clock={0}-\r\n", rangeStart) +
                string.Format("Scale: {0}\r\n\r\n", scale),
            MelnonexSessionInfo.Url,
            MelnonexSessionInfo.CSeq++,
            ClientInfo.UserAgent,
            authorization, MelnonexSessionInfo.SessionId);
        }
        return s;
    }
}
