/*
 * Two parts serve the playback calls: DeviceResponse holds the JSON fields returned by the
 * recorder's HTTP calls, and PlayRtspRequest builds the text of the RTSP PLAY request for archive
 * playback. The PLAY text is assembled from the current RTSP session (URL, CSeq, session ID) and,
 * unless authentication is NONE, gets an Authorization header built from the login, password and
 * stored digest state.
 */
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.EFMPluginSDK.DataEncoding;
using Gardalor.Netprovider.Common;
using Gardalor.Netprovider.Common.Utils;
using Gardalor.Netprovider.InternetProtocols.Rtsp;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using System;
using System.Net;

/// <summary>
/// Протокол: JSON
/// {"Code":"Ok","Motion":-1,"Alarm":"fw_clock:22"}
/// </summary>
internal class DeviceResponse
{
    private string _code;
    /// <summary>
    /// Filled from the JSON key "Msg", not "Message", per the attribute on the Message property.
    /// </summary>
    private string _message;
    /// <summary>
    /// Stays 0 if the JSON has no "Motion" key, since Json.NET leaves unset members at their
    /// defaults.
    /// </summary>
    private Int32 _motion;

    //
    // Summary:
    //     Name = value, Name of property, encoded to property of object.
    [JsonProperty("Code")]
    public String Code
    {
        get
        {
            return _code;
        }
        set
        {
            _code = value;
        }
    }

    //
    // Summary:
    //     Name = value, Name of property, encoded to property of object.
    [JsonProperty("Msg")]
    public String Message
    {
        get
        {
            return _message;
        }
        set
        {
            _message = value;
        }
    }

    //
    // Summary:
    //     Name = value, Name of property, encoded to property of object.
    [JsonProperty("Motion")]
    public Int32 Motion
    {
        get
        {
            return _motion;
        }
        set
        {
            _motion = value;
        }
    }

    /// <summary>
    /// Kept as the raw string from the response; nothing here splits or interprets it.
    /// </summary>
    private string _alarm;

    //
    // Summary:
    //     Name = value, Name of property, encoded to property of object.
    [JsonProperty("Alarm")]
    public String Alarm
    {
        get
        {
            return _alarm;
        }
        set
        {
            _alarm = value;
        }
    }
}

/// <summary>
/// Overrides only the PLAY request text; connection handling and the other RTSP steps come from
/// ArchivePlaybackRequest.
/// </summary>
internal class PlayRtspRequest :
ArchivePlaybackRequest
{
    /// <summary>
    /// Forwards every argument unchanged and passes null as the CGI query parameters.
    /// </summary>
    public PlayRtspRequest(
        ArchiveStreamSettings settings,
        Gardalor.ITcpClientFactory tcpClientFactory,
        DateTime startTime,
        DateTime endTime,
        String protocolVersion = "1.000",
        String query = null)
        : base(settings, tcpClientFactory, startTime, endTime, protocolVersion, query, (CgiQueryParameters)null)
    {
    }

    protected override string BuildPlayRequest()
    {
        // CSeq is post-incremented, so a session value of 4 goes into this request and the session
        // moves to 5. The Range header always asks for npt 0.000 onward, so startTime and endTime
        // do not appear in this text.
        String request = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nSession:{4}\r\nRange:npt=0.000-\r\n", new object[]
        {
            host,
            RtspSession4.Url,
            RtspSession4.CSeq++,
            RtspSession4.UserAgent,
             RtspSession4.SessionId
        });
        if (authenticationType != AuthenticationType.NONE)
        {
            Int32 nonceCount;
            String authorization = "";
            if (authenticationType == AuthenticationType.BASIC)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(login, password);
            }
            else if (authenticationType == AuthenticationType.DIGEST)
            {
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(login, password, RtspSession4.State.Realm, RtspSession4.State.Nonce, "PLAY", RtspSession4.State.Uri, "");
            }
            else if (authenticationType == AuthenticationType.DIGEST_ONE_POINT_ONE)
            {
                String prefix = "Digest ";
                String user = login;
                String pass = password;
                String realm = RtspSession4.State.Realm;
                String nonce = RtspSession4.State.Nonce;
                RtspSessionState3 state = RtspSession4.State;
                // The nonce count is stored back before encoding, so each qop digest PLAY uses the
                // next count: a stored 2 gives a header with 3, and 3 is kept.
                nonceCount = state.NonceCount + 1;
                state.NonceCount = nonceCount;
                authorization = prefix + BasicAuthEncoder.EncodeDigestWithQop(user, pass, realm, nonce, nonceCount, RtspSession4.State.ClientNonce, RtspSession4.State.Qop, "PLAY", RtspSession4.State.Uri, "");
            }
            request += string.Format("Authorization: {0}\r\n", (Object)authorization);
        }
        // The blank line ends the RTSP header block, as RTSP framing requires.
        request += "\r\n";
        return request;
    }
}
