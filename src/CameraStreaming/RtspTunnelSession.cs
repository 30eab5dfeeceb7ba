/*
 * Carries RTSP over an HTTP tunnel made of two TCP connections: the server's replies arrive on a
 * GET connection, and client commands go out on a POST connection. Both connections are tied
 * together by one random x-sessioncookie. OpenSession must run first: it connects GET, requires a
 * 200 reply, and only then connects and sends the POST header. Afterwards each Build*Request
 * method produces a Base64-encoded RTSP request for the POST channel and advances the shared
 * Session.CSeq counter, and each Check*Response method accepts only status 200.
 * CheckDescribeResponse reads a 401 challenge and sets AuthType, which decides the Authorization
 * header that every later builder emits.
 */
using System;
using System.Net.Sockets;
using System.IO;
using MideDor.DevCon.Acumen.Basic.RTP.Core;

namespace CameraStreaming
{
    /// <summary>
    /// SendCommand and ReadResponse are overridden here so that the base class's command and
    /// response flow runs over the tunnel's two connections instead of one.
    /// </summary>
    public abstract class RtspTunnelSession : RtspConnection
    {
        /// <summary>
        /// Holds the incoming half of the tunnel, and ReadResponse reads from it. It is null until
        /// OpenSession creates it and again after Disconnect.
        /// </summary>
        protected TcpClient GetConnection = null;
        /// <summary>
        /// Holds the outgoing half of the tunnel, and every command except Init1 is written to it.
        /// It is null outside an open session.
        /// </summary>
        protected TcpClient PostConnection = null;
        /// <summary>
        /// The minor digit is left off on purpose: the request templates append "1" to make
        /// HTTP/1.1, and OpenSession uses this prefix as the marker when it looks for the status
        /// code.
        /// </summary>
        protected string HttpVersion = "HTTP/1.";

        /// <summary>
        /// Passes every argument through to the base class unchanged; no socket is created until
        /// OpenSession runs.
        /// </summary>
        public RtspTunnelSession(string host, string path, RtspStreamType streamType, string login, int port, string password, bool useTunnel, bool isArchive)
            : base(host, path, streamType, login, port, password, useTunnel, isArchive) 
        { }

        /// <summary>
        /// Shuts down the base connection first and then each tunnel socket. Any exception during
        /// the closes is logged, and it makes the method return false without stopping the rest of
        /// the cleanup.
        /// </summary>
        public override bool Disconnect()
        {
            // The base result is kept, so a base failure still yields false even when both sockets
            // close without error.
            bool result = base.Disconnect();

            try
            {
                // Each socket is closed inside its own try block, so an exception on GET does not
                // leave the POST socket open.
                if (GetConnection != null)
                {
                    // The timeouts are cut to 1 ms before Close, and the field is cleared
                    // afterwards so that a second Disconnect skips this block.
                    GetConnection.SendTimeout = 1;
                    GetConnection.ReceiveTimeout = 1;
                    GetConnection.Close();
                    GetConnection = null;
                }
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.LogException(ex, "");
                result = false;
            }

            try
            {
                if (PostConnection != null)
                {
                    PostConnection.SendTimeout = 1;
                    PostConnection.ReceiveTimeout = 1;
                    PostConnection.Close();
                    PostConnection = null;
                }
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.LogException(ex, "");
                result = false;
            }

            return result;
        }

        protected override bool OpenSession()
        {
            try
            {
                // Format "N" gives 32 hex digits without hyphens. The same value goes into both
                // requests and is what pairs the GET and POST connections.
                string sessionCookie = Guid.NewGuid().ToString("N");
                //Создаем два Tcp соединения для передачи данных для GET(вход) и POST(выход) запросов.
                GetConnection = StreamHelpers.SocketFactory.CreateTcpClient(ReceiveTimeout, SendTimeout);
                PostConnection = StreamHelpers.SocketFactory.CreateTcpClient(ReceiveTimeout, SendTimeout);
                // With {1}1 the request line becomes HTTP/1.1. The Authorization line is added
                // only when Login or Password is non-empty. When it is left out, placeholder {6}
                // does not occur in the template, so string.Format ignores the Base64 argument it
                // was given.
                string getRequest = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\n" +
                                                                "User-Agent: {3}\r\n" +
                                                                "Host: {4}:{5}\r\n" +
                                                                "Connection: Keep-Alive\r\n" +
                                                                "Accept: application/x-rtsp-tunnelled\r\n" +
                                                                "Pragma: no-cache\r\n" +
                                                                "Cache-Control: no-cache\r\n" +
                                                                (string.IsNullOrEmpty(Login) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") +
                                                                "\r\n",
                    Path, HttpVersion, sessionCookie,
                    StreamHelpers.AppSettings.UserAgent,
                    Host, Port,
                    StreamHelpers.StringEncoder.ToBase64(string.Format("{0}:{1}", Login, Password)));

                // The POST declares a fixed Content-Length of 32767, and no body is written here;
                // later RTSP commands are written onto this connection as the body. Unlike the GET
                // request, its Host header has no port.
                string postRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\n" +
                                                                "x-sessioncookie: {2}\r\nContent-Length: {3}\r\n" +
                                                                "User-Agent: {4}\r\n" +
                                                                "Host: {5}\r\n" +
                                                                "Connection: Keep-Alive\r\n" +
                                                                "Pragma: no-cache\r\n" +
                                                                "Cache-Control: no-cache\r\n" +
                                                                (string.IsNullOrEmpty(Login) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") +
                                                                "\r\n",
                    Path, HttpVersion, sessionCookie, "32767 ",
                    StreamHelpers.AppSettings.UserAgent,
                    Host,
                    StreamHelpers.StringEncoder.ToBase64(string.Format("{0}:{1}", Login, Password)));


                // The connection must exist before the Init1 send, because SendCommand gets the
                // stream from it. If it is not connected, GetStream throws, and the catch below
                // turns that into false.
                GetConnection.Connect(Host, Port);
                //В первую очередь нужно отправить GET запрос.
                if (SendCommand(getRequest, RtspCommandType.Init1) == false)
                {
                    StreamHelpers.Logger.LogError("Failure when sending the GET request to the camera.");
                    return false;
                }
                string response;
                // The reply to the GET arrives on the same GET connection that every later RTSP
                // reply will use.
                if ((response = ReadResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
                {
                    StreamHelpers.Logger.LogError("Error reading a response to a get request.");
                    return false;
                }

                // The status is taken from the text between spaces after the HttpVersion marker,
                // so for a line such as "HTTP/1.1 200 OK" the token compared is 200.
                string statusCode = TextParser.ExtractBetweenChars(response, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
                // A non-numeric token makes Convert.ToInt32 throw a FormatException, which the
                // catch below handles by returning false. An empty token returns false without
                // parsing.
                if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }

                // The POST connection is opened only after the GET has been accepted with status
                // 200.
                PostConnection.Connect(Host, Port);
                //Затем отправляем POST запрос.
                if (SendCommand(postRequest, RtspCommandType.Init2) == false)
                {
                    StreamHelpers.Logger.LogError("Failure when sending a POST request to the camera.");
                    return false;
                }
                // No reply is read for the POST; from here on, replies to commands are read from
                // the GET connection.
                return true;
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.LogException(ex, "");
                return false;
            }
        }
        /// <summary>
        /// Picks the socket by command type: only Init1 goes to the GET connection, and every other
        /// type, including Init2 and all RTSP commands, goes to POST.
        /// </summary>
        protected override bool SendCommand(string command, RtspCommandType commandType)
        {
            try
            {
                if (commandType == RtspCommandType.Init1)
                {
                    // TcpClient.GetStream throws on an unconnected client, so the real guard in
                    // practice is the catch below, which returns false.
                    if (GetConnection == null || GetConnection.GetStream() == null) { return false; }
                    return RtspConnection.WriteCommand(GetConnection.GetStream(), command, commandType);
                }
                else
                {
                    if (PostConnection == null || PostConnection.GetStream() == null) { return false; }
                    return RtspConnection.WriteCommand(PostConnection.GetStream(), command, commandType);
                }
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.LogException(ex,
                   "Error when sending data to the camera when establishing a connection.");
                return false;
            }
        }
        /// <summary>
        /// Reads from the GET connection whatever the command type, into the shared ReceiveBuffer.
        /// The commandType is only passed on to the base reader.
        /// </summary>
        protected override string ReadResponse(int timeout, RtspCommandType commandType)
        {
            try
            {
                // Returns null rather than false on a missing connection or an exception, matching
                // the null check that OpenSession makes.
                if (GetConnection == null || GetConnection.GetStream() == null) { return null; }
                return RtspConnection.ReadCommandResponse(GetConnection.GetStream(), ReceiveBuffer, timeout, commandType);
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.LogException(ex,
                    "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
                return null;
            }
        }
        /// <summary>
        /// Builds the OPTIONS request with an asterisk as its target. Unlike the other builders, it
        /// always sends a Session header, and the header takes whatever SessionId currently holds.
        /// </summary>
        protected override string BuildOptionsRequest()
        {
            string authorization = "";
            // Only Basic and DigestWithoutQop add a header here; for None and DigestWithQop the
            // authorization string stays empty.
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Authorization: Basic " + StreamHelpers.StringEncoder.ToBase64(string.Format("{0}:{1}", Login, Password)) + "\r\n";
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                authorization = "Authorization: Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password, Session.Digest.Realm,
                        Session.Digest.Nonce, "OPTIONS", Session.Digest.Uri, "") + "\r\n";
            }
            // The authorization text already ends in a line break, so {3} followed by a line break
            // closes the header block whether the text is empty or not. Session.CSeq++ uses the
            // current value and then advances it: a counter of 3 puts 3 in the request and leaves
            // 4.
            return StreamHelpers.StringEncoder.ToBase64(string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\n" +
                                                                                "User-Agent: {1}\r\nSession: {2}\r\n" +
                                                                                "{3}\r\n",

                Session.CSeq++, StreamHelpers.AppSettings.UserAgent,
                Session.SessionId,
                authorization));
        }
        /// <summary>
        /// Accepts only status 200 after the RTSP/1.0 marker. A non-numeric token throws from
        /// Convert.ToInt32, because this method has no catch.
        /// </summary>
        protected override bool CheckOptionsResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
        /// <summary>
        /// With no authentication, DESCRIBE has no Authorization line; otherwise the line is always
        /// present and carries the value built for the current AuthType.
        /// </summary>
        protected override string BuildDescribeRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.None)
            {
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                    "CSeq: {2}\r\n" +
                    "User-Agent: {3}\r\n" +
                    "Accept: application/sdp\r\n\r\n", Host, Path, Session.CSeq++, StreamHelpers.AppSettings.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + StreamHelpers.Base64Helper.BuildBasic(Login, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    // The Digest response is computed for the DESCRIBE method using the realm,
                    // nonce and URI stored from the earlier 401 challenge.
                    authorization = "Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password, Session.Digest.Realm,
                        Session.Digest.Nonce, "DESCRIBE", Session.Digest.Uri, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                    "CSeq: {2}\r\nUser-Agent: {3}\r\n" +
                    "Authorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                    Host, Path, Session.CSeq++, StreamHelpers.AppSettings.UserAgent, authorization);
            }
            // Every RTSP request is Base64-encoded before it leaves the builder, because the
            // tunnel's POST channel carries only the encoded form.
            return StreamHelpers.StringEncoder.ToBase64(request);
        }
        /// <summary>
        /// Handles a 401 by learning the server's authentication scheme from the reply text and
        /// storing it in AuthType, which all later builders read.
        /// </summary>
        protected override bool CheckDescribeResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode != "" && Convert.ToInt32(statusCode) == 401)
            {
                // The checks are plain substring searches in order, so a reply that mentions both
                // Basic and Digest selects Basic.
                if (response.Contains("Basic")) { AuthType = AuthenticationType.Basic; }
                else if (response.Contains("Digest") && !response.Contains("qop"))
                {
                    AuthType = AuthenticationType.DigestWithoutQop;
                    // The realm and nonce are kept in Session.Digest together with the full rtsp
                    // URL of the stream, and every later Digest header is built from them.
                    Session.Digest = new DigestChallenge(response, "rtsp://" + Host + Path);
                }
                else if (response.Contains("Digest") && response.Contains("qop"))
                {
                    AuthType = AuthenticationType.DigestWithQop;
                }
                // A 401 always returns false, even after AuthType has been updated. A reply with
                // an empty status skips this branch and is rejected below.
                return false;
            }
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
        /// <summary>
        /// Sets up the first track over interleaved TCP. An explicit FirstTrackUrl is used as
        /// given; otherwise the URL is ContentBase joined to FirstTrackControl with exactly one
        /// slash.
        /// </summary>
        protected override string BuildSetupRequest()
        {

            string request = "";
            string contentBase = Session.ContentBase;

            if (AuthType == AuthenticationType.None)
            {
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", 
                    Session.FirstTrackUrl == "" ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? Session.FirstTrackControl : "/" + Session.FirstTrackControl) : Session.FirstTrackUrl,
                    Session.CSeq++, StreamHelpers.AppSettings.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + StreamHelpers.Base64Helper.BuildBasic(Login, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    // The Digest response is computed for the SETUP method and reuses the stored
                    // challenge values.
                    authorization = "Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password, Session.Digest.Realm,
                            Session.Digest.Nonce, "SETUP", Session.Digest.Uri, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", 
                    Session.FirstTrackUrl == "" ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? Session.FirstTrackControl : "/" + Session.FirstTrackControl) : Session.FirstTrackUrl,
                    Session.CSeq++, StreamHelpers.AppSettings.UserAgent, authorization);
            }
            return StreamHelpers.StringEncoder.ToBase64(request);
        }
        /// <summary>
        /// Accepts only status 200; a non-numeric status token throws from Convert.ToInt32.
        /// </summary>
        protected override bool CheckSetupResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
        /// <summary>
        /// Sets up the second track in the same way as the first, but adds the Session header, so
        /// it relies on the session id returned by the first SETUP.
        /// </summary>
        protected override string BuildSetupWithSessionRequest()
        {
            string contentBase = Session.ContentBase;

            string request = "";
            if (AuthType == AuthenticationType.None)
            {
                // SecondTrackUrl wins when it is non-empty; otherwise ContentBase and
                // SecondTrackControl are joined with a single slash, as in BuildSetupRequest.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                                                        "User-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", 
                        Session.SecondTrackUrl == "" ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? Session.SecondTrackControl : "/" + Session.SecondTrackControl) : Session.SecondTrackUrl,
                        Session.CSeq++, Session.SessionId, StreamHelpers.AppSettings.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + StreamHelpers.Base64Helper.BuildBasic(Login, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password,
                        Session.Digest.Realm, Session.Digest.Nonce, "SETUP", Session.Digest.Uri, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                    "User-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                        Session.SecondTrackUrl == "" ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? Session.SecondTrackControl : "/" + Session.SecondTrackControl) : Session.SecondTrackUrl,
                        Session.CSeq++, Session.SessionId, StreamHelpers.AppSettings.UserAgent, authorization);
            }
            return StreamHelpers.StringEncoder.ToBase64(request);
        }
        /// <summary>
        /// Accepts only status 200 for the second-track SETUP.
        /// </summary>
        protected override bool CheckSetupWithSessionResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
        /// <summary>
        /// Sets up the third track within the existing session, using ThirdTrackUrl or ContentBase
        /// joined to ThirdTrackControl, in the same way as the second-track builder.
        /// </summary>
        protected override string BuildSetupWithAltSessionRequest()
        {
            string contentBase = Session.ContentBase;

            string request = "";
            if (AuthType == AuthenticationType.None)
            {
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                                                        "User-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                        Session.ThirdTrackUrl == "" ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? Session.ThirdTrackControl : "/" + Session.ThirdTrackControl) : Session.ThirdTrackUrl,
                        Session.CSeq++, Session.SessionId, StreamHelpers.AppSettings.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + StreamHelpers.Base64Helper.BuildBasic(Login, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password,
                        Session.Digest.Realm, Session.Digest.Nonce, "SETUP", Session.Digest.Uri, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                            "User-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                            Session.ThirdTrackUrl == "" ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? Session.ThirdTrackControl : "/" + Session.ThirdTrackControl) : Session.ThirdTrackUrl,
                            Session.CSeq++, Session.SessionId, StreamHelpers.AppSettings.UserAgent, authorization);
            }
            return StreamHelpers.StringEncoder.ToBase64(request);
        }
        /// <summary>
        /// Accepts only status 200 for the third-track SETUP.
        /// </summary>
        protected override bool CheckSetupWithAltSessionResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
        /// <summary>
        /// Starts playback of the whole presentation: the target is ContentBase itself rather than
        /// a track URL, and Range npt=0.000- asks for playback from the start with no end.
        /// </summary>
        protected override string BuildPlayRequest()
        {
            string request = "";

            if (AuthType == AuthenticationType.None)
            {
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\n" +
                                                                "User-Agent: {2}\r\n" +
                                                                "Range: npt=0.000-\r\n" +
                                                                "Session: {3}\r\n\r\n",
                        Session.ContentBase, Session.CSeq++, StreamHelpers.AppSettings.UserAgent, Session.SessionId);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + StreamHelpers.Base64Helper.BuildBasic(Login, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    // The Digest response is computed for the PLAY method with the stored
                    // challenge.
                    authorization = "Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password, Session.Digest.Realm,
                            Session.Digest.Nonce, "PLAY", Session.Digest.Uri, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\n" +
                                                "User-Agent: {2}\r\n" +
                                                "Range: npt=0.000-\r\n" +
                                                "Authorization: {3}\r\n" +
                                                "Session: {4}\r\n\r\n",
                        Session.ContentBase, Session.CSeq++, StreamHelpers.AppSettings.UserAgent, authorization, Session.SessionId);
            }
            return StreamHelpers.StringEncoder.ToBase64(request);
        }
        /// <summary>
        /// Accepts only status 200 for PLAY.
        /// </summary>
        protected override bool CheckPlayResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
        /// <summary>
        /// Ends the session named by SessionId on ContentBase, with the same choice of
        /// Authorization header as the other builders, and consumes one CSeq number like them.
        /// </summary>
        protected override string BuildTeardownRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.None)
            {
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\n" + 
                                                        "User-Agent: {2}\r\n" +
                                                        "Session: {3}\r\n\r\n", 
                        Session.ContentBase, Session.CSeq++, StreamHelpers.AppSettings.UserAgent, Session.SessionId);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + StreamHelpers.Base64Helper.BuildBasic(Login, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + StreamHelpers.Base64Helper.BuildDigest(Login, Password, Session.Digest.Realm,
                            Session.Digest.Nonce, "TEARDOWN", Session.Digest.Uri, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\n" +
                                                                "User-Agent: {2}\r\n" +
                                                                "Authorization: {3}\r\n" +
                                                                "Session: {4}\r\n\r\n",
                        Session.ContentBase, Session.CSeq++, StreamHelpers.AppSettings.UserAgent, authorization, Session.SessionId);
            }
            return StreamHelpers.StringEncoder.ToBase64(request);
        }
        /// <summary>
        /// Accepts only status 200 for TEARDOWN; any other code or an empty token yields false.
        /// </summary>
        protected override bool CheckTeardownResponse(string response)
        {
            string statusCode = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) { return false; }
            return true;
        }
    }
}
