/*
 * Builds the raw RTSP PLAY request text for an archive session from the host, path, sequence
 * number, user agent and session id kept in RtspSessionInfo. For Basic, Digest or
 * IntegratedMicrosoft authentication it appends an Authorization header, which AuthHeaderBuilder
 * computes for the PLAY method.
 */
using System;

internal class RtspPlayRequest2 : ArchiveSession
{
    public RtspPlayRequest2(StreamRequest request, Gardalor.ITcpClientFactory tcpClientFactory, DateTime begin, DateTime end, string protocolVersion = "1.000", string additionalParameter = null) : base(request, tcpClientFactory, begin, end, protocolVersion, additionalParameter, null) { }

    protected override string BuildPlayRequest()
    {
        // CSeq is read and then incremented, so the next request gets the following number; Range
        // npt=0.000- asks for playback from time zero with no end.
        var request = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nSession:{4}\r\nRange:npt=0.000-\r\n", cameraHost, RtspSessionInfo.Path, RtspSessionInfo.CSeq++, RtspSessionInfo.UserAgent, RtspSessionInfo.Session);
        if (authenticationType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            string auth = "";
            if (authenticationType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
                auth = "Basic " + AuthHeaderBuilder.BuildBasic(login, password);
            else if (authenticationType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Digest)
                auth = "Digest " + AuthHeaderBuilder.BuildDigest(login, password, RtspSessionInfo.DigestAuth.Realm, RtspSessionInfo.DigestAuth.Nonce, "PLAY", RtspSessionInfo.DigestAuth.Uri, RtspSessionInfo.DigestAuth.Opaque);
            else if (authenticationType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.IntegratedMicrosoft)
                auth = "Digest " + AuthHeaderBuilder.BuildQopDigest(login, password, RtspSessionInfo.DigestAuth.Realm, RtspSessionInfo.DigestAuth.Nonce, ++RtspSessionInfo.DigestAuth.NonceCount, RtspSessionInfo.DigestAuth.ClientNonce, RtspSessionInfo.DigestAuth.Qop, "PLAY", RtspSessionInfo.DigestAuth.Uri, RtspSessionInfo.DigestAuth.Opaque);
            request += string.Format("Authorization: {0}\r\n", auth);
        }
        // The empty line ends the header block, as RTSP requires.
        request += "\r\n";
        return request;
    }
}
