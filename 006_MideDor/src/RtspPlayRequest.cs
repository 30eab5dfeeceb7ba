/*
 * Builds the text of an RTSP PLAY request for archive playback from a stored speed and range,
 * using the URL, sequence number, session id and digest state held in RtspSession4. BuildRequest
 * picks the layout by authentication type: with none it sends no Authorization header, otherwise
 * it computes a Basic, Digest or qop-style digest value from the login and password. Each call
 * advances the session's CSeq, so every built request uses a new sequence number.
 */
#region

using Gardalor;

using Basic.Protocols.RtspRtp.Rtsp;

#endregion

public class RtspPlayRequest : RtspRequesterBase
{
    /// <summary>
    /// Sent as an open-ended clock range, so a value X becomes "Range: clock=X-".
    /// </summary>
    private readonly string range;

    /// <summary>
    /// Sent unchanged as the Scale header value.
    /// </summary>
    private readonly string speed;

    public RtspPlayRequest(
                            string speed,
                            string range,
                            ArchiveStreamSettings settings,
                            ITcpClientFactory tcpClientFactory)
        : base(settings, tcpClientFactory)
    {
        this.speed = speed;
        this.range = range;
    }

    protected override string BuildRequest()
    {
        string requestString = string.Empty;
        if (this.authenticationType == AuthenticationType.None)
        {
            // The inner formats run first, so range and speed are already in the template before
            // the outer format fills in URL, CSeq, user agent and session id.
            requestString = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n"
                    + string.Format("Range: clock={0}-\r\n", this.range)
                    + string.Format("Scale: {0}\r\n\r\n", this.speed),
                RtspSession4.Url,
                RtspSession4.CSeq++,
                ClientInfo.UserAgent,
                RtspSession4.SessionId);
        }
        else
        {
            string authStr = string.Empty;
            if (this.authenticationType == AuthenticationType.Basic)
            {
                authStr = "Basic " + BasicAuthEncoder.EncodeBasic(this.login, this.password);
            }
            else if (this.authenticationType == AuthenticationType.Digest)
            {
                authStr = "Digest " + BasicAuthEncoder.EncodeDigest(
                              this.login,
                              this.password,
                              RtspSession4.State.Realm,
                              RtspSession4.State.Nonce,
                              "PLAY",
                              RtspSession4.State.Uri,
                              string.Empty);
            }
            else if (this.authenticationType == AuthenticationType.Ntlm)
            {
                // The nonce count is incremented before use, so each request sends a higher count.
                authStr = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(
                              this.login,
                              this.password,
                              RtspSession4.State.Realm,
                              RtspSession4.State.Nonce,
                              ++RtspSession4.State.NonceCount,
                              RtspSession4.State.Qop,
                              RtspSession4.State.ClientNonce,
                              "PLAY",
                              RtspSession4.State.Uri,
                              string.Empty);
            }

            // An authentication type matching no branch leaves authStr empty, giving an empty
            // Authorization header.
            requestString = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n"
                    + string.Format("Range: clock={0}-\r\n", this.range)
                    + string.Format("Scale: {0}\r\n\r\n", this.speed),
                RtspSession4.Url,
                RtspSession4.CSeq++,
                ClientInfo.UserAgent,
                authStr,
                RtspSession4.SessionId);
        }

        return requestString;
    }
}
