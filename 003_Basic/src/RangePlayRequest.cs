/*
 * Builds a plain-text RTSP PLAY request over TCP with Range, Session and Scale headers. The Range
 * value comes from an INameProvider, by default a TimeRangeProvider over the start and stop times.
 * When authentication is set, an Authorization header from BuildAuthorizationHeader is appended.
 */
using System;
using System.Globalization;
using Gardalor;
using Basic.Protocols.RtspRtp;

public class RangePlayRequest : TcpRtspClient, IScalableRequest
{
    protected string ScaleValue;
    protected readonly INameProvider timeRange;
    /// <summary>
    /// Parsed with the invariant culture, matching the dot-separated Scale header value.
    /// </summary>
    public double Speed
    {
        get
        {
            return double.Parse(ScaleValue, CultureInfo.InvariantCulture);
        }

    }

    public RangePlayRequest(RtspStreamOptions reqUri, ITcpClientFactory clientFactory, DateTime startTime, DateTime stopTime, string speed = "1.000", string userAgent = null, INameProvider rangeToken = null)
        : base(reqUri, clientFactory)
    {
        ScaleValue = speed;
        // When a range token is given, startTime and stopTime are not used at all.
        if (rangeToken == null)
        {
            timeRange = new TimeRangeProvider(startTime, stopTime);
        }
        else
        {
            timeRange = rangeToken;
        }

        if (userAgent != null)
            StreamDescriptor.ProfileName = userAgent;
    }

    protected override string BuildPlayRequest()
    {
        // The range text is fetched again each time a request is built.
        string range = timeRange.GetName();

        String r = string.Format("PLAY {0} RTSP/1.0\r\n", StreamDescriptor.Url) +
                    string.Format("CSeq: {0}\r\n", StreamDescriptor.SequenceNumber++) +
                    string.Format("User-Agent: {0}\r\n", StreamDescriptor.ProfileName) +
                    string.Format("Range: {0}\r\n", range) +
                    string.Format("Session: {0}\r\n", StreamDescriptor.SessionId) +
                    string.Format("Scale: {0}\r\n", ScaleValue);

        if (AuthType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            string authStr = this.BuildAuthorizationHeader("PLAY");
            r += authStr;
        }

        // The blank line ends the request headers; unlike the clock request, this text is returned
        // without Base64 encoding.
        r += "\r\n";
        return r;
    }
}
