/*
 * Connects to a camera by tunnelling RTSP through two HTTP connections that share one random
 * x-sessioncookie. The GET connection supplies every reply that is read. The POST connection
 * receives every command except the opening GET. Connect must run first: it opens the GET side,
 * requires a 200 reply, and only then opens and primes the POST side. The Build methods produce
 * RTSP text with a fresh CSeq and an Authorization header chosen from Authentication, and return
 * it Base64-encoded. The Validate methods accept only status 200, except that a 401 to DESCRIBE
 * switches Authentication and stores digest data for later requests.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Derives from Connection and overrides its connect, send, receive and per-command build and
/// validate steps for the tunnelled transport; it declares no abstract members of its own.
/// </summary>
public abstract class RtspTunnelClient2 : Connection {
    /// <summary>
    /// The HTTP GET connection. Connect writes the opening GET on it, and ReceiveResponse reads
    /// every reply from it, so replies depend on it staying open for the whole session.
    /// </summary>
    protected TcpClient _tcpClientCommand;
    /// <summary>
    /// The HTTP POST connection. SendCommand writes every command type other than Init1 here, and
    /// this class never reads a reply from it.
    /// </summary>
    protected TcpClient PostSocket;

    /// <summary>
    /// Has two roles. With a literal 1 appended, it forms HTTP/1.1 in both request lines. Connect
    /// also uses it as the marker that locates the status code in the GET reply, so changing it
    /// affects both.
    /// </summary>
    protected string HttpVersionPrefix = "HTTP/1.";

    public RtspTunnelClient2(string id, string camName, RtspStreamType streamType, string uri, int port, string vendorName, bool isAudioAttached, bool isMetadataAttached)
        : base(id, camName, streamType, uri, port, vendorName, isAudioAttached, isMetadataAttached) {
    }

    /// <summary>
    /// Closes both tunnel connections after the base stop. Each socket is closed in its own try
    /// block, so a failure on the GET side still lets the POST side close. Any failure, or a false
    /// from base.Stop, makes the result false. The fields are nulled, so a second call skips them.
    /// </summary>
    public override bool Stop() {
        // base.Stop runs first; its result is kept, but a false here does not prevent the sockets
        // from being closed.
        bool res = base.Stop();
        try {
            if(_tcpClientCommand != null) {
                _tcpClientCommand.SendTimeout = 1;
                _tcpClientCommand.ReceiveTimeout = 1;
                _tcpClientCommand.Close();
                _tcpClientCommand = null;
            }
        } catch(Exception ex) {
            Logger.LogError2(ex, "");
            res = false;
        }
        try {
            if(PostSocket != null) {
                PostSocket.SendTimeout = 1;
                PostSocket.ReceiveTimeout = 1;
                PostSocket.Close();
                PostSocket = null;
            }
        } catch(Exception ex) {
            Logger.LogError2(ex, "");
            res = false;
        }
        return res;
    }

    /// <summary>
    /// Opens the tunnel in a fixed order: create both clients, connect and send the GET, read and
    /// check its reply, then connect and send the POST header. Any exception is logged and returns
    /// false, including the FormatException Convert.ToInt32 throws on a non-numeric status. Sockets
    /// created before a failure remain in the fields for Stop to close.
    /// </summary>
    protected override bool Connect() {
        try {
            //  запрос HTTP-сессии с камерой:

            string strSessionCookie = Guid.NewGuid().ToString("N");

            _tcpClientCommand = SocketFactory.CreateClient(EnableKeepAlive, UseTcpTransport);
            // With HttpVersionPrefix at HTTP/1., the request line reads GET <Path> HTTP/1.1. The
            // Authorization line, and with it placeholder {6}, is added only when Username or
            // Password is non-empty; otherwise the encoded credentials are still computed but not
            // used. Host carries the port here, for example Host: camera:554.
            string getString = string.Format("GET {0} {1}1\r\n"
                                        + "x-sessioncookie: {2}\r\n"
                                        + "User-Agent: {3}\r\n"
                                        + "Host: {4}:{5}\r\n"
                                        + "Connection: Keep-Alive\r\n"
                                        + "Accept: application/x-rtsp-tunnelled\r\n"
                                        + "Pragma: no-cache\r\n"
                                        + "Cache-Control: no-cache\r\n"
                                        + (String.IsNullOrEmpty(Username) && String.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n")
                                        + "\r\n",
                                        Path, HttpVersionPrefix, strSessionCookie, ClientInfo.UserAgent, Host, Port,
                                        Base64Helper.Encode(string.Format("{0}:{1}", Username, Password)));


            // Built now but sent only after the GET is accepted. Content-Length is a fixed large
            // value rather than a real body size, since the body is the stream of encoded commands
            // that follow. Unlike the GET, its Host header has no port.
            PostSocket = SocketFactory.CreateClient(EnableKeepAlive, UseTcpTransport);
            string postString = string.Format("POST {0} {1}1\r\n"
                                        + "Content-Type: application/x-rtsp-tunnelled\r\n"
                                        + "x-sessioncookie: {2}\r\n"
                                        + "Content-Length: {3}\r\n"
                                        + "User-Agent: {4}\r\n"
                                        + "Host: {5}\r\n"
                                        + "Connection: Keep-Alive\r\n"
                                        + "Pragma: no-cache\r\n"
                                        + "Cache-Control: no-cache\r\n"
                                        + (String.IsNullOrEmpty(Username) && String.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n")
                                        + "\r\n",
                                        Path, HttpVersionPrefix, strSessionCookie, "32767 ", ClientInfo.UserAgent, Host,
                                        Base64Helper.Encode(string.Format("{0}:{1}", Username, Password)));

            //  устанавливаем соединение с камерой для передачи данных по RTSP:
            _tcpClientCommand.Connect(Host, Port);
            // Init1 makes SendCommand write to the GET connection.
            if(!SendCommand(getString, RtspCommandType.Init1)) {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            string responseGet;
            // Reads through ReadResponse on the GET connection with HeaderTerminator and
            // ResponseTimeout; null signals a failed or timed-out read.
            if((responseGet = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1)) == null) {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            // The status code is expected from the reply's status line, for example 200 from
            // HTTP/1.1 200 OK. An empty value, or any code other than 200, ends the attempt
            // without a log entry.
            string stat = StringProcessingHelper.GetFieldValue(responseGet, HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });
            if(stat == String.Empty || Convert.ToInt32(stat) != 200)
                return false;
            // The POST side connects only now, after the GET has been accepted.
            PostSocket.Connect(Host, Port);

            // Init2 routes to the POST connection. No response is read for the POST, so success
            // means only that the header was written.
            if(!SendCommand(postString, RtspCommandType.Init2)) {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            return true;
        } catch(Exception ex) {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Routes by command type: Init1 goes to the GET connection and every other type to the POST
    /// connection, so all RTSP commands after the handshake travel on the POST side. Returns false
    /// if the chosen client is null. GetStream throws when the client is not connected; that
    /// exception is caught, logged and reported as false.
    /// </summary>
    protected override bool SendCommand(string data, RtspCommandType rtspCommandType) {
        try {
            if(rtspCommandType == RtspCommandType.Init1) {
                if(_tcpClientCommand != null && _tcpClientCommand.GetStream() != null)
                    return WriteCommand(_tcpClientCommand.GetStream(), data, rtspCommandType);
            } else {
                if(PostSocket != null && PostSocket.GetStream() != null)
                    return WriteCommand(PostSocket.GetStream(), data, rtspCommandType);
            }
            return false;
        } catch(Exception ex) {
            Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Ignores rtspCommandType and always reads from the GET connection, because replies to
    /// commands written on the POST side arrive on the GET side. Returns null when the GET client
    /// is absent or the read throws.
    /// </summary>
    protected override string ReceiveResponse(int timeout, RtspCommandType rtspCommandType) {
        try {
            if(_tcpClientCommand != null && _tcpClientCommand.GetStream() != null)
                return ReadResponse(_tcpClientCommand.GetStream(), HeaderTerminator, timeout, rtspCommandType);
            return null;
        } catch(Exception ex) {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Always includes Basic credentials, whatever Authentication says, plus a Session header from
    /// SessionInfo. CSeqCounter is post-incremented, so each call consumes one number even if the
    /// request is never sent: a counter at 3 gives CSeq: 3 and leaves 4 for the next build.
    /// </summary>
    protected override string BuildOptionsRequest() {
        string res = string.Format("OPTIONS * RTSP/1.0\r\n"
                                  + "CSeq: {0}\r\n"
                                  + "User-Agent: {1}\r\n"
                                  + "Session: {2}\r\n"
                                  + "Authorization: Basic {3}\r\n\r\n",
                                SessionInfo.CSeqCounter++, ClientInfo.UserAgent, SessionInfo.SessionId,
                                Base64Helper.Encode(string.Format("{0}:{1}", Username, Password)));
        // The whole RTSP text is Base64-encoded, the form written onto the POST connection. Every
        // Build method here ends the same way.
        return Base64Helper.Encode(res);
    }

    /// <summary>
    /// Accepts only 200, read from the text after RTSP/1.0. A non-numeric value makes
    /// Convert.ToInt32 throw out of this method.
    /// </summary>
    protected override bool ValidateOptionsResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

    protected override string BuildDescribeRequest() {
        string request = "";
        if(Authentication == AuthenticationType.None) {
            request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n"
                                + "CSeq: {2}\r\n"
                                + "User-Agent: {3}\r\n"
                                + "Accept: application/sdp\r\n\r\n", Host, Path, SessionInfo.CSeqCounter++, ClientInfo.UserAgent);
        } else {
            string strAuth = "";
            // Both digest variants reuse SessionInfo.DigestAuth. The qop variant passes
            // DigestFieldFive through int.Parse, which throws if that value is not an integer.
            if(Authentication == AuthenticationType.Basic)
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
            else if(Authentication == AuthenticationType.DigestNoneQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataNonQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    "DESCRIBE", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            else if(Authentication == AuthenticationType.DigestAuthQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    int.Parse(SessionInfo.DigestAuth.DigestFieldFive), SessionInfo.DigestAuth.DigestFieldFour,
                                    SessionInfo.DigestAuth.Qop, "DESCRIBE", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n"
                                + "CSeq: {2}\r\n"
                                + "User-Agent: {3}\r\n"
                                + "Authorization: {4}\r\n"
                                + "Accept: application/sdp\r\n\r\n", Host, Path, SessionInfo.CSeqCounter++, ClientInfo.UserAgent, strAuth);
        }
        return Base64Helper.Encode(request);
    }

    /// <summary>
    /// Handles 401 specially: it picks the scheme from the challenge text and returns false, so the
    /// next BuildDescribeRequest carries credentials. Basic is tested first, so a reply offering
    /// both Basic and Digest selects Basic. If neither word appears, Authentication is left
    /// unchanged. Any other status except 200 also returns false.
    /// </summary>
    protected override bool ValidateDescribeResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat != "" && Convert.ToInt32(stat) == 401) {
            if(response.Contains("Basic"))
                Authentication = AuthenticationType.Basic;
            else if(response.Contains("Digest")) {
                if(!response.Contains("qop")) {
                    Authentication = AuthenticationType.DigestNoneQop;
                    SessionInfo.DigestAuth = new DigestChallenge9(response, "rtsp://" + Host + Path);
                } else {
                    // The qop value is looked up with a quote and a comma as its bounding
                    // characters. Any value containing auth-int is rejected by throwing, and the
                    // exception leaves this method.
                    string qopValue = StringProcessingHelper.GetFieldValue(response, "qop=", new char[] { '\"' }, new char[] { ',' });
                    if(qopValue.Contains("auth-int"))
                        throw new Exception("На камере используется Digest-аутентификация с полем qop со значением auth-int.");
                    Authentication = AuthenticationType.DigestAuthQop;
                    SessionInfo.DigestAuth = new DigestChallenge9(response, "rtsp://" + Host + Path);
                }
            }
            return false;
        }
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

    /// <summary>
    /// Carries no Session header, unlike the audio and metadata SETUP built below. The target is
    /// VideoUri when it is non-empty; otherwise it is ControlPath joined to VideoTrack with exactly
    /// one slash between them.
    /// </summary>
    protected override string BuildSetupVideoRequest() {
        string request = "";
        string controlPath = SessionInfo.ControlPath;
        if(Authentication == AuthenticationType.None) {
            request = string.Format("SETUP {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "User-Agent: {2}\r\n"
                                + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                SessionInfo.VideoUri == "" ? controlPath + (controlPath.Substring(controlPath.Length - 1) == "/" ? SessionInfo.VideoTrack : "/" + SessionInfo.VideoTrack) : SessionInfo.VideoUri,
                                SessionInfo.CSeqCounter++, ClientInfo.UserAgent);
        } else {
            string strAuth = "";
            // Uses the same scheme selection as DESCRIBE, but with SETUP as the digest method;
            // DigestMethodOrUri still comes from the stored challenge.
            if(Authentication == AuthenticationType.Basic)
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
            else if(Authentication == AuthenticationType.DigestNoneQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataNonQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    "SETUP", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            else if(Authentication == AuthenticationType.DigestAuthQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    int.Parse(SessionInfo.DigestAuth.DigestFieldFive), SessionInfo.DigestAuth.DigestFieldFour,
                                    SessionInfo.DigestAuth.Qop, "SETUP", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            request = string.Format("SETUP {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "User-Agent: {2}\r\n"
                                + "Authorization: {3}\r\n"
                                + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                SessionInfo.VideoUri == "" ? controlPath + (controlPath.Substring(controlPath.Length - 1) == "/" ? SessionInfo.VideoTrack : "/" + SessionInfo.VideoTrack) : SessionInfo.VideoUri,
                                SessionInfo.CSeqCounter++, ClientInfo.UserAgent, strAuth);
        }
        return Base64Helper.Encode(request);
    }

    /// <summary>
    /// Only 200 passes; no session id is read from the reply here.
    /// </summary>
    protected override bool ValidateSetupVideoResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

    /// <summary>
    /// Uses the same URI rule as the video SETUP, with AudioUri and AudioTrack. It adds a Session
    /// header from SessionInfo.SessionId, so it relies on that id being set before it is built.
    /// </summary>
    protected override string BuildSetupAudioRequest() {
        string controlPath = SessionInfo.ControlPath;
        string request = "";
        if(Authentication == AuthenticationType.None) {
            request = string.Format("SETUP {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "Session: {2}\r\n"
                                + "User-Agent: {3}\r\n"
                                + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                SessionInfo.AudioUri == "" ? controlPath + (controlPath.Substring(controlPath.Length - 1) == "/" ? SessionInfo.AudioTrack : "/" + SessionInfo.AudioTrack) : SessionInfo.AudioUri,
                                SessionInfo.CSeqCounter++, SessionInfo.SessionId, ClientInfo.UserAgent);
        } else {
            string strAuth = "";
            if(Authentication == AuthenticationType.Basic)
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
            else if(Authentication == AuthenticationType.DigestNoneQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataNonQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    "SETUP", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            else if(Authentication == AuthenticationType.DigestAuthQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    int.Parse(SessionInfo.DigestAuth.DigestFieldFive), SessionInfo.DigestAuth.DigestFieldFour,
                                    SessionInfo.DigestAuth.Qop, "SETUP", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            request = string.Format("SETUP {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "Session: {2}\r\n"
                                + "User-Agent: {3}\r\n"
                                + "Authorization: {4}\r\n"
                                + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                SessionInfo.AudioUri == "" ? controlPath + (controlPath.Substring(controlPath.Length - 1) == "/" ? SessionInfo.AudioTrack : "/" + SessionInfo.AudioTrack) : SessionInfo.AudioUri,
                                SessionInfo.CSeqCounter++, SessionInfo.SessionId, ClientInfo.UserAgent, strAuth);
        }
        return Base64Helper.Encode(request);
    }

    protected override bool ValidateSetupAudioResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

    /// <summary>
    /// Mirrors the audio SETUP using MetadataUri and MetadataTrack; the slash joining and the
    /// non-empty ControlPath precondition are the same.
    /// </summary>
    protected override string BuildSetupMetadataRequest() {
        string controlPath = SessionInfo.ControlPath;
        string request = "";
        if(Authentication == AuthenticationType.None) {
            request = string.Format("SETUP {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "Session: {2}\r\n"
                                + "User-Agent: {3}\r\n"
                                + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                SessionInfo.MetadataUri == "" ? controlPath + (controlPath.Substring(controlPath.Length - 1) == "/" ? SessionInfo.MetadataTrack : "/" + SessionInfo.MetadataTrack) : SessionInfo.MetadataUri,
                                SessionInfo.CSeqCounter++, SessionInfo.SessionId, ClientInfo.UserAgent);
        } else {
            string strAuth = "";
            if(Authentication == AuthenticationType.Basic)
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
            else if(Authentication == AuthenticationType.DigestNoneQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataNonQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    "SETUP", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            else if(Authentication == AuthenticationType.DigestAuthQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    int.Parse(SessionInfo.DigestAuth.DigestFieldFive), SessionInfo.DigestAuth.DigestFieldFour,
                                    SessionInfo.DigestAuth.Qop, "SETUP", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            request = string.Format("SETUP {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "Session: {2}\r\n"
                                + "User-Agent: {3}\r\n"
                                + "Authorization: {4}\r\n"
                                + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                SessionInfo.MetadataUri == "" ? controlPath + (controlPath.Substring(controlPath.Length - 1) == "/" ? SessionInfo.MetadataTrack : "/" + SessionInfo.MetadataTrack) : SessionInfo.MetadataUri,
                                SessionInfo.CSeqCounter++, SessionInfo.SessionId, ClientInfo.UserAgent, strAuth);
        }
        return Base64Helper.Encode(request);
    }

    protected override bool ValidateSetupMetadataResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

    /// <summary>
    /// Targets the aggregate ControlPath rather than a track URI, and asks for playback from the
    /// start with Range npt=0.000-. It sends the Session id and uses PLAY as the digest method.
    /// </summary>
    protected override string BuildPlayRequest() {
        string request = "";
        if(Authentication == AuthenticationType.None) {
            request = string.Format("PLAY {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "User-Agent: {2}\r\n"
                                + "Range: npt=0.000-\r\n"
                                + "Session: {3}\r\n\r\n",
                                SessionInfo.ControlPath, SessionInfo.CSeqCounter++, ClientInfo.UserAgent, SessionInfo.SessionId);
        } else {
            string strAuth = "";
            if(Authentication == AuthenticationType.Basic)
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
            else if(Authentication == AuthenticationType.DigestNoneQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataNonQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    "PLAY", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            else if(Authentication == AuthenticationType.DigestAuthQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    int.Parse(SessionInfo.DigestAuth.DigestFieldFive), SessionInfo.DigestAuth.DigestFieldFour,
                                    SessionInfo.DigestAuth.Qop, "PLAY", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            request = string.Format("PLAY {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "User-Agent: {2}\r\n"
                                + "Range: npt=0.000-\r\n"
                                + "Authorization: {3}\r\n"
                                + "Session: {4}\r\n\r\n",
                                SessionInfo.ControlPath, SessionInfo.CSeqCounter++, ClientInfo.UserAgent, strAuth,
                                SessionInfo.SessionId);
        }
        return Base64Helper.Encode(request);
    }

    /// <summary>
    /// Applies the same 200-only check as the other validators.
    /// </summary>
    protected override bool ValidatePlayResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

    /// <summary>
    /// Ends the session on ControlPath with its Session id. Like every Build method here, it
    /// consumes a CSeq and returns Base64 text.
    /// </summary>
    protected override string BuildTeardownRequest() {
        string request = "";
        if(Authentication == AuthenticationType.None) {
            request = string.Format("TEARDOWN {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "User-Agent: {2}\r\n"
                                + "Session: {3}\r\n\r\n",
                                SessionInfo.ControlPath, SessionInfo.CSeqCounter++, ClientInfo.UserAgent, SessionInfo.SessionId);
        } else {
            string strAuth = "";
            if(Authentication == AuthenticationType.Basic)
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
            else if(Authentication == AuthenticationType.DigestNoneQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataNonQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    "TEARDOWN", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            else if(Authentication == AuthenticationType.DigestAuthQop)
                strAuth = "Digest " + BasicAuthEncoder.CreateDigestAuthDataQop(
                                    Username, Password, SessionInfo.DigestAuth.Realm, SessionInfo.DigestAuth.Nonce,
                                    int.Parse(SessionInfo.DigestAuth.DigestFieldFive), SessionInfo.DigestAuth.DigestFieldFour,
                                    SessionInfo.DigestAuth.Qop, "TEARDOWN", SessionInfo.DigestAuth.DigestMethodOrUri, "");
            request = string.Format("TEARDOWN {0} RTSP/1.0\r\n"
                                + "CSeq: {1}\r\n"
                                + "User-Agent: {2}\r\n"
                                + "Authorization: {3}\r\n"
                                + "Session: {4}\r\n\r\n",
                                SessionInfo.ControlPath, SessionInfo.CSeqCounter++, ClientInfo.UserAgent, strAuth,
                                SessionInfo.SessionId);
        }
        return Base64Helper.Encode(request);
    }

    /// <summary>
    /// Only a 200 reply counts as a completed teardown.
    /// </summary>
    protected override bool ValidateTeardownResponse(string response) {
        string stat = StringProcessingHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if(stat == String.Empty || Convert.ToInt32(stat) != 200)
            return false;
        return true;
    }

}
