using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;
using HttpRequestSender = CgiWebClient;

/// <summary>
/// RTSP provider for CIVS-IPC-3421V that must log in over HTTP to get a session id before the
/// stream path can be built.
/// </summary>
internal class SessionStreamProvider : RtspFrameProvider
{
    public SessionStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Empty until Authenticate succeeds; GetStreamPath and Logout both put it into their URLs.
    /// </summary>
    private string _sessionId;

    private readonly HttpRequestSender _requestSender = new HttpRequestSender();
    /// <summary>
    /// Takes only the digits after "sessionID=", in any letter case.
    /// </summary>
    private readonly Regex _sessionIdRegex = new Regex("sessionID=(?<sessionId>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        const string login = "/login.cs";
        // Login and password are escaped before they are put into the form body.
        var parameters = string.Format("action=login&userName={0}&password={1}", System.Uri.EscapeDataString(base.ConParams.Login ?? string.Empty), System.Uri.EscapeDataString(base.ConParams.Password ?? string.Empty));
        var getSessionAckResponse = HttpRequestHelper.ExecutePostRequest(_requestSender, base.ConParams, login, parameters);
        var match = _sessionIdRegex.Match(getSessionAckResponse);
        // A reply without a session id is treated as failed login, and the base connection is not
        // tried.
        if (!match.Success) { throw new UnauthorizedException(); }
        // Stored before base.OpenStream so that anything the base does afterwards sees the new
        // session.
        _sessionId = match.Groups["sessionId"].Value;
        return base.OpenStream(cancellationToken);
    }

    protected override void ClearSources()
    {
        // The camera session is closed first, then the base closes the stream.
        var logoutRequest = string.Format("/logout.cs?sessionID={0}&action=logout", _sessionId);
        HttpRequestHelper.ExecuteGetRequest(_requestSender, base.ConParams, logoutRequest);
        base.ClearSources();
    }

    protected override string GetMediaPath()
    {
        // Main maps to channel 1; every other stream type maps to channel 3. The name below must
        // match, e.g. 3 with "Channel3".
        var streamId = base.SubParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 3;
        var streamName = base.SubParams.StreamType == Gardalor.StreamTypes.Main ? "Channel1" : "Channel3";
        var setupStreamAddress = string.Format("/StreamingSetting?version=1.0&sessionID={0}&action=getRTSPStream&ChannelID={1}&ChannelName={2}&EncoderPort=0", _sessionId, streamId, streamName);
        return setupStreamAddress;
    }

    protected override int GetTcpPort() { return 554; }
}
