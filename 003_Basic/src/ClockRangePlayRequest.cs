/*
 * Builds the RTSP PLAY request for a tunnelled connection, asking for a clock range between two
 * times at a given scale. BuildPlayRequest writes the header lines and, when authentication is
 * set, adds an Authorization line in Basic form or one of two Digest forms. It ends the request
 * with a blank line and returns the whole text Base64-encoded as ASCII.
 */
using System;
using System.Globalization;
using Basic.Protocols.RtspRtp;

public class ClockRangePlayRequest : RtspTunnelClient, IScalableRequest
{
    private readonly DateTime startTime;
    private readonly DateTime stopTime;
    private readonly string scale;

    /// <summary>
    /// Parsed with the invariant culture, so a scale such as "1.000" is read the same way where the
    /// decimal separator is a comma.
    /// </summary>
    public double Speed
    {
        get
        {
            return double.Parse(scale, CultureInfo.InvariantCulture);
        }
    }

    public ClockRangePlayRequest(RtspStreamOptions reqUri, DateTime startTime, DateTime stopTime, string speed = "1.000", string userAgent = null)
        : base(reqUri)
    {
        this.startTime = startTime;
        this.stopTime = stopTime;
        scale = speed;
        // A null user agent keeps the profile name already on the stream descriptor.
        if (userAgent != null)
            StreamDescriptor.ProfileName = userAgent;
    }

    /// <summary>
    /// Example: a start of 2012-09-07 10:26:16.5 is written as 20120907T102616.5000Z, where the T,
    /// the dot and the Z are literal text. The sequence number is used first and then incremented.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        //Range: clock = 20120907T102616Z - 20120907T121700Z

        var header = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nRange: clock={5:yyyyMMddTHHmmss.ffffZ}-{6:yyyyMMddTHHmmss.ffffZ}\r\nSession:{4}\r\nScale:{7}\r\n",
            Host, // 0
            StreamDescriptor.Path, // 1
            StreamDescriptor.SequenceNumber++, // 2
            StreamDescriptor.ProfileName, // 3
            StreamDescriptor.SessionId, // 4
            startTime, // 5
            stopTime, // 6
            scale  // 7
        );

        if (AuthType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            string authString = "";
            if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
            {
                authString = "Basic " + AuthenticationHelper.CreateBasicAuthValue(Login, Password);
            }
            else if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop)
            {
                authString = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Login,
                    Password,
                    StreamDescriptor.Authenticator.Realm,
                    StreamDescriptor.Authenticator.Nonce,
                    "PLAY",
                    StreamDescriptor.Authenticator.Username,
                    StreamDescriptor.Authenticator.Password);
            }
            else if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestAuthQop)
            {
                // The nonce count is raised before use, so each qop Digest request carries a count
                // one higher than the previous request.
                int nc = ++StreamDescriptor.Authenticator.NonceCount;
                authString = "Digest " +
                    AuthenticationHelper.BuildQopDigestAuthorization(Login,
                        Password,
                        StreamDescriptor.Authenticator.Realm,
                        StreamDescriptor.Authenticator.Nonce,
                        nc,
                        StreamDescriptor.Authenticator.ClientNonce,
                        StreamDescriptor.Authenticator.Qop,
                        "PLAY",
                        StreamDescriptor.Authenticator.Username,
                        StreamDescriptor.Authenticator.Password);
            }

            header += String.Format("Authorization: {0}\r\n", authString);
        }

        header += "\r\n";

        // The blank line is added before encoding, so it is part of the encoded text.
        return Base64Helper.ToBase64Ascii(header);
    }
}
