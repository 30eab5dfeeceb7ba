using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Builds the RTSP PLAY request by hand so that the session, sequence number and authorization
/// header match the session state.
/// </summary>
internal class RtspPlayRequest2 : RtspRequestBase
{
    public RtspPlayRequest2(ArchiveStreamSettings settings, ITcpClientFactory tcpClientFactory,
           DateTime startTime, DateTime endTime)
           : base(settings, tcpClientFactory, startTime, endTime,
                 "1.000", null, null)
    {
    }

    protected override string BuildRequestText()
    {
        string request =
             $"PLAY rtsp://{host}{RtspSession4.Path} RTSP/1.0\r\n" +
             $"CSeq:{RtspSession4.CSeq++}\r\n" +
             $"User-Agent:{RtspSession4.UserAgent}\r\n" +
             $"Session:{RtspSession4.SessionId}\r\n";

        if (_authenticationType != AuthenticationType.None)
        {
            string auth = "";
            if (_authenticationType == AuthenticationType.Basic)
            {
                auth = "Basic " +
                       BasicAuthEncoder.EncodeBasic(_userName, _password);
            }
            else if (_authenticationType == AuthenticationType.Digest)
            {
                auth = "Digest " +
                       BasicAuthEncoder.EncodeDigest(_userName, _password,
                             RtspSession4.State.Realm, RtspSession4.State.Nonce,
                             "PLAY", RtspSession4.State.Uri, "");
            }
            else if (_authenticationType ==
                    AuthenticationType.Digest_session)
            {
                // The nonce count is pre-incremented on every build, so each digest-session
                // request carries a fresh count as the scheme requires.
                auth = "Digest " +
                       BasicAuthEncoder.EncodeDigestSession(_userName, _password,
                             RtspSession4.State.Realm, RtspSession4.State.Nonce,
                             ++RtspSession4.State.NonceCount,
                             RtspSession4.State.ClientNonce, RtspSession4.State.Qop,
                             "PLAY", RtspSession4.State.Uri,
                             "");
            }

            request +=
                  $"Authorization: {auth}\r\n";
        }

        // The empty line ends the RTSP header block; without it the server keeps waiting for more
        // headers.
        request += "\r\n";

        return request;
    }
}
