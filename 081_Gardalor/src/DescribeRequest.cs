/*
 * Parses a DESCRIBE request into its URL and CSeq, throwing RtspBadRequestException when either
 * cannot be read, and builds an SDP response that echoes that CSeq.
 */
using System;

// ReSharper disable once CheckNamespace
internal class DescribeRequest : RtspRequest
{
    #region Public Members

    public readonly string Url;

    #endregion Public Members

    #region Construction

    public DescribeRequest(string url, int cSeq) : base(cSeq)
    {
        Url = url;
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// Stamps the response with the current UTC time in ticks; content, frame, token provider and
    /// flag pass through unchanged.
    /// </summary>
    public SdpResponse CreateResponse(string content, EventFrame frame, IAccessTokenProvider tokenProvider, bool flag)
    {
        return new SdpResponse(content, CSeq, frame, tokenProvider, DateTime.UtcNow.Ticks, flag);
    }

    public static DescribeRequest Parse(string str)
    {
        var url = ExtractUrl(DescribeRegex, str);
        var cSeq = ParseCSeq(str);
        return new DescribeRequest(url, cSeq);
    }
    #endregion Public Methods
}
