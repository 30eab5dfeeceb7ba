/*
 * Formats the RTSP PLAY request text that starts archive playback over an existing session. The
 * constructor forwards the time range, speed and extra parameters to RtspPlayRequest with a null
 * final argument. BuildPlayRequest then composes the request line and headers from the inherited
 * Host, auth settings and StreamInfo, and adds an Authorization header that depends on the auth
 * type.
 */
using Basic.Protocols.RtspRtp.Rtsp;
using System;

/// <summary>
/// Builds the RTSP PLAY request for archive playback, reusing the path, sequence counter, session
/// id and auth state held in MelnonexSessionInfo.
/// </summary>
internal class MelnonexRtspPlayRequest : RtspPlayRequest
{
    /// <summary>
    /// Speed defaults to "1.000" and extra parameters to null when callers omit them.
    /// </summary>
    public MelnonexRtspPlayRequest(
        FrameSink frameSink,
        Gardalor.ITcpClientFactory tcpClientFactory,
        DateTime startTime,
        DateTime endTime,
        string speed = "1.000",
        string extraParameters = null
    ) : base(
        frameSink,
        tcpClientFactory,
        startTime,
        endTime,
        speed,
        extraParameters,
        null
    )
    {

    }

    /// <summary>
    /// Each call uses up one CSeq value: ChannelCount is sent and then incremented, so a stored 5
    /// sends CSeq:5 and leaves 6. The path after Host comes from StreamInfo.VideoCodecLine.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        string request = String.Format(
                    "PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nSession:{4}\r\n",
                    Host,
                    StreamInfo.VideoCodecLine,
                    StreamInfo.ChannelCount++,
                    StreamInfo.ServerName,
                    StreamInfo.SessionId
        );
        // With None no Authorization header is added; an auth type not handled below leaves
        // authorization empty, and the header line is still appended.
        if (AuthType != AuthenticationType.None)
        {
            int nonceCount = 0;
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization =
                    "Basic " + AuthenticationHelper.ComputeBasicAuthToken(
                        Login,
                        Password
                    );
            }
            else if (AuthType == AuthenticationType.Digest)
            {
                // Plain digest is computed for method PLAY from the realm, nonce, user name and
                // opaque stored from the server's challenge.
                authorization =
                    "Digest " + AuthenticationHelper.BuildDigestAuthorization(
                        Login,
                        Password,
                        StreamInfo.Challenge.Realm,
                        StreamInfo.Challenge.Nonce,
                        "PLAY",
                        StreamInfo.Challenge.UserName,
                        StreamInfo.Challenge.Opaque
                    );
            }
            else if (AuthType == AuthenticationType.DigestAuthQop)
            {
                string digestPrefix = "Digest ";

                string login = Login;
                string password = Password;
                string realm = StreamInfo.Challenge.Realm;
                string nonce = StreamInfo.Challenge.Nonce;
                DigestChallenge authState = StreamInfo.Challenge;
                // The nonce count is the stored value plus one, so a stored 2 sends 3, and the new
                // value is assigned to authState before the header is built.
                nonceCount = authState.NonceCount + 1;
                authState.NonceCount = nonceCount;

                authorization =
                    digestPrefix +
                    AuthenticationHelper.BuildDigestAuthorizationWithQop(
                        login,
                        password,
                        realm,
                        nonce,
                        nonceCount,
                        StreamInfo.Challenge.ClientNonce,
                        StreamInfo.Challenge.Qop,
                        "PLAY",
                        StreamInfo.Challenge.UserName,
                        StreamInfo.Challenge.Opaque
                    );
            }

            request += string.Format("Authorization: {0}\r\n", authorization);
        }
        // The empty line ends the header block as RTSP requires; no body follows.
        request += "\r\n";
        return request;
    }
}
