/*
 * Adapts the base RTSP client to the ONVIF audio back channel. OPTIONS, DESCRIBE and PLAY reuse
 * the base request with an added Require header, while SETUP is built here in full. SETUP asks for
 * RTP over TCP interleaved on two consecutive channel numbers taken from a counter on
 * _eH3SM3YVjfF4eCVpXAtzXnp2FfF. It adds an Authorization header from _TQy7BRA6i7ZtA5IBbk4jTwGOHUO
 * when authentication is in use, then ends with the blank line that closes the headers. Stream
 * info is always a BackchannelStreamInfo, whatever the video format.
 */
using System;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
internal class OnvifBackchannelRtspClient : RtspClientBase
// ReSharper restore InconsistentNaming
// ReSharper restore CheckNamespace
{
    private const string BackchannelRequireHeader = "Require: www.onvif.org/ver20/backchannel";

    public OnvifBackchannelRtspClient(FrameSink frameSink, Gardalor.ITcpClientFactory tcpClientFactory)
        : base(frameSink, tcpClientFactory)
    {
    }

    protected override RtspStreamInfo CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat)
    {
        return new BackchannelStreamInfo();
    }

    protected override string BuildOptionsRequest()
    {
        string option = base.BuildOptionsRequest();
        option = InsertHeader(option, BackchannelRequireHeader);
        return option;
    }

    protected override string BuildSetupRequest()
    {
        // Each build uses one CSeq value and two channel numbers, with arguments evaluated left to
        // right: with the counter at 0, the transport reads interleaved=0-1 and the counter
        // becomes 2.
        string setup = string.Format(
            "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={3}-{4}\r\n",
            _eH3SM3YVjfF4eCVpXAtzXnp2FfF.
                _65fcXvSxEa2DTk3o4weOHuvqzSz,
            _eH3SM3YVjfF4eCVpXAtzXnp2FfF._k7RAAnNKAARUreMDsJW8nTOqKl6++,
            _eH3SM3YVjfF4eCVpXAtzXnp2FfF._dBm0NbzoospVK5sHHryk71WeNrh,
            _eH3SM3YVjfF4eCVpXAtzXnp2FfF._EQwlqYKfroun7DLI1CT3RbFfaxA++,
            _eH3SM3YVjfF4eCVpXAtzXnp2FfF._EQwlqYKfroun7DLI1CT3RbFfaxA++);

        if (_N1dF49T8a42gCAhi7MIA5gXWHiP != AuthenticationType.None)
        {
            var authHeader = _TQy7BRA6i7ZtA5IBbk4jTwGOHUO("SETUP");
            setup += string.Format("Authorization: {0}\r\n", authHeader);
        }

        // This empty line ends the header block; InsertHeader is not applied to SETUP, so this
        // request carries no Require header.
        setup += "\r\n";
        return setup;
    }

    protected override string BuildDescribeRequest()
    {
        string option = base.BuildDescribeRequest();
        option = InsertHeader(option, BackchannelRequireHeader);
        return option;
    }

    protected override string BuildPlayRequest()
    {
        string option = base.BuildPlayRequest();
        option = InsertHeader(option, BackchannelRequireHeader);
        return option;
    }

    /// <summary>
    /// Inserts the header before the first blank line, making it the last header. Example:
    /// "...CSeq: 2\r\n\r\n" becomes "...CSeq: 2\r\nRequire: ...\r\n\r\n". A null argument, or a
    /// request with no blank line after position 0, is returned unchanged.
    /// </summary>
    private static string InsertHeader(string request, string header)
    {
        if (request != null && header != null)
        {
            int index = request.IndexOf("\r\n\r\n", StringComparison.InvariantCulture);
            if (index > 0)
            {
                request = request.Insert(index, "\r\n" + header);
            }
        }

        return request;
    }
}
