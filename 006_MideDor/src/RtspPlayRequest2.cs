/*
 * Builds the RTSP PLAY request for archive playback, handing RtspPlayRequest a fixed 1.000 scale
 * together with the start and end times. The request names the host, a CSeq and the session id. It
 * adds an Authorization header in the form AuthType selects, using values from
 * StreamInfo.Challenge, and ends with a blank line.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

internal class RtspPlayRequest2 : RtspPlayRequest
{
    public RtspPlayRequest2(ArchiveStreamSettings settings, ITcpClientFactory tcpClientFactory,
           DateTime startTime, DateTime endTime)
           : base(settings, tcpClientFactory, startTime, endTime,
                 "1.000", null, null)
    {
    }

    protected override string BuildPlayRequest()
    {
        // CSeq comes from StreamInfo.ChannelCount, post-incremented so the next request built gets
        // the next number.
        string request =
             $"PLAY rtsp://{HostAddress} RTSP/1.0\r\n" +
             $"CSeq:{StreamInfo.ChannelCount++}\r\n" +
             $"User-Agent:{StreamInfo.ServerName}\r\n" +
             $"Session:{StreamInfo.SessionId}\r\n";

        // When AuthType is None, no Authorization header is added.
        if (AuthType != AuthenticationType.None)
        {
            string auth = "";
            if (AuthType == AuthenticationType.Basic)
            {
                auth = "Basic " +
                       BasicAuthEncoder.EncodeBasic(Login, Password);
            }
            else if (AuthType == AuthenticationType.Digest)
            {
                auth = "Digest " +
                       BasicAuthEncoder.EncodeDigest(Login, Password,
                             StreamInfo.Challenge.Realm, StreamInfo.Challenge.Nonce,
                             "PLAY", StreamInfo.Challenge.UserName, "");
            }
            else if (AuthType ==
                    AuthenticationType.DigestAuthQop)
            {
                auth = "Digest " +
                       BasicAuthEncoder.BuildDigestAuthorizationWithQop(Login, Password,
                             StreamInfo.Challenge.Realm, StreamInfo.Challenge.Nonce,
                             ++StreamInfo.Challenge.NonceCount,
                             StreamInfo.Challenge.ClientNonce, StreamInfo.Challenge.Qop,
                             "PLAY", StreamInfo.Challenge.UserName,
                             "");
            }

            request +=
                  $"Authorization: {auth}\r\n";
        }

        // The empty line ends the header block.
        request += "\r\n";

        return request;
    }
}
