using Basic.Protocols.RtspRtp.Rtsp;
using System;

/// <summary>
/// Builds the RTSP PLAY request for archive playback, reusing the path, sequence counter, session
/// id and auth state held in MelnonexSessionInfo.
/// </summary>
internal class MelnonexRtspPlayRequest : ArchiveReader
{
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

    protected override string CreatePlayRequest()
    {
        // CSeq is post-incremented here, so every call to this method consumes one sequence number
        // even if the request is never sent.
        string request = String.Format(
                    "PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nSession:{4}\r\n",
                    Host,
                    MelnonexSessionInfo.Path,
                    MelnonexSessionInfo.CSeq++,
                    MelnonexSessionInfo.UserAgent,
                    MelnonexSessionInfo.SessionId
        );
        // Without authentication the request is the header block plus the terminating blank line
        // only.
        if (AuthType != AuthenticationType.NoAuthenticationRequired)
        {
            int nonceCount = 0;
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization =
                    "Basic " + MelnonexDigestAuthenticator.GetBasicCredentials(
                        Login,
                        Password
                    );
            }
            else if (AuthType == AuthenticationType.Digest)
            {
                authorization =
                    "Digest " + MelnonexDigestAuthenticator.GetDigestResponse(
                        Login,
                        Password,
                        MelnonexSessionInfo.Authentication.Realm,
                        MelnonexSessionInfo.Authentication.Nonce,
                        "PLAY",
                        MelnonexSessionInfo.Authentication.Uri,
                        MelnonexSessionInfo.Authentication.Opaque
                    );
            }
            else if (AuthType == AuthenticationType.DigestMS4IS)
            {
                // This scheme counts requests on one nonce: the count is raised and written back
                // before hashing, so the first PLAY on a nonce sends 1 and the next sends 2.
                string digestPrefix = "Digest ";

                string login = Login;
                string password = Password;
                string realm = MelnonexSessionInfo.Authentication.Realm;
                string nonce = MelnonexSessionInfo.Authentication.Nonce;
                AuthState authState = MelnonexSessionInfo.Authentication;
                nonceCount = authState.NonceCount + 1;
                authState.NonceCount = nonceCount;

                authorization =
                    digestPrefix +
                    MelnonexDigestAuthenticator.GetMs4IsDigestResponse(
                        login,
                        password,
                        realm,
                        nonce,
                        nonceCount,
                        MelnonexSessionInfo.Authentication.ClientNonce,
                        MelnonexSessionInfo.Authentication.Qop,
                        "PLAY",
                        MelnonexSessionInfo.Authentication.Uri,
                        MelnonexSessionInfo.Authentication.Opaque
                    );
            }

            // Only reached for an AuthType the branches handle; any other type leaves the header
            // value as just the empty string.
            request += string.Format("Authorization: {0}\r\n", authorization);
        }
        // The blank line ends the RTSP header block and must come after any Authorization header.
        request += "\r\n";
        return request;
    }
}
