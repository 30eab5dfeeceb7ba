/*
 * Builds the RTSP PLAY request for archive playback, adding Range and Scale headers to the
 * session's usual fields.
 */
using System;
using System.Globalization;
using Gardalor;
using Gardalor.IpDevices;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspPlayRequest : RtspTcpSession, IPlaybackRequest
{
    #region Protected Fields

    protected string ScaleText;
    protected readonly IPlayRange Range;

    #endregion

    #region Properties

    /// <summary>
    /// Parsed with the invariant culture so that "1.000" reads as 1.0 whatever the locale.
    /// </summary>
    public double ScaleValue() => double.Parse(ScaleText, CultureInfo.InvariantCulture);

    #endregion

    #region Constructor

    public RtspPlayRequest(RtspStreamSettings settings, ITcpClientFactory clientFactory, DateTime startTime, DateTime endTime, string scale = "1.000", string userAgent = null, IPlayRange range = null) : base(settings, clientFactory)
    {
        ScaleText = scale;

        // Without an explicit range, a clock range from the given start and end is used.
        if (range == null)
        {
            this.Range = new ClockRange(startTime, endTime);
        }
        else
        {
            this.Range = range;
        }

        if (userAgent != null)
        {
            // Overrides the name later sent as the User-Agent header.
            StreamInfo.ServerName = userAgent;
        }
    }

    #endregion

    #region Protected methods

    protected override string BuildPlayRequest()
    {
        var range = Range.FormatRange();

        // CSeq is post-incremented from ChannelCount, so every built request advances it.
        var request = $"PLAY {StreamInfo.LastSdpResponse} RTSP/1.0\r\n" +
                      $"CSeq: {StreamInfo.ChannelCount++}\r\n" +
                      $"User-Agent: {StreamInfo.ServerName}\r\n" +
                      $"Range: {range}\r\n" +
                      $"Session: {StreamInfo.SessionId}\r\n" +
                      $"Scale: {ScaleText}\r\n";

        if (AuthType != AuthenticationType.None)
        {
            request = request + BuildAuthorizationHeader("PLAY");
        }

        // The blank line ends the header block, so it must come after the optional Authorization
        // header.
        request = request + "\r\n";

        return request;
    }

    #endregion
}
