/*
 * Tunnels an RTSP session to a camera through two HTTP connections. A GET connection carries every
 * reply, a POST connection carries every command, and one random x-sessioncookie ties the two
 * together. Connect opens GET first and needs a 200 before it opens POST. After that, SendCommand
 * routes the Init1 type to GET and all other types to POST, while ReceiveResponse reads only from
 * GET. Each Build* method formats a full RTSP request, takes the next CSeq and returns it
 * Base64-encoded; its Check* partner accepts only status 200, and CheckDescribeResponse also picks
 * the scheme the builders authenticate with.
 */
using System;
using System.Net;
using System.IO;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using System.Net.Sockets;

namespace MideDor.DevCon.IPc.Basic.RTP
{
    /// <summary>
    /// Shares SessionInfo and AuthType with the base class: every builder reads them,
    /// CheckDescribeResponse writes AuthType, and StopSession releases both sockets after the base
    /// session stops.
    /// </summary>
    public abstract class RtspOverHttpClient : RtspClientBase8
    {
        /// <summary>
        /// Downstream socket: Connect opens it first and checks its reply, and it is the only
        /// socket ReceiveResponse reads from.
        /// </summary>
        protected TcpClient GetChannel;
        /// <summary>
        /// Upstream socket: it carries the POST headers and then every Base64-encoded RTSP command;
        /// nothing is read from it here.
        /// </summary>
        protected TcpClient PostChannel;

        /// <summary>
        /// The request formats append "1" to this value, giving "HTTP/1.1" on the request line, and
        /// the same prefix is the key passed to TextParser to find the status in the GET reply.
        /// </summary>
        protected string HttpVersion = "HTTP/1.";

        public RtspOverHttpClient(string host, string login, RtspStreamType streamType, string password, int port, string path, bool useTcp, bool allowRedirect) : base(host, login, streamType, password, port, path, useTcp, allowRedirect) { }

        public override bool StopSession()
        {
            // The base result is kept, and a failure closing either channel turns it false.
            bool result = base.StopSession();
            // Each channel has its own try, so an exception on the GET socket still lets the POST
            // socket close.
            try
            {
                if (GetChannel != null)
                {
                    GetChannel.SendTimeout = 1;
                    GetChannel.ReceiveTimeout = 1;
                    GetChannel.Close();
                    // A null field makes SendCommand return false and ReceiveResponse return null
                    // instead of touching a closed client.
                    GetChannel = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                result = false;
            }
            try
            {
                if (PostChannel != null)
                {
                    PostChannel.SendTimeout = 1;
                    PostChannel.ReceiveTimeout = 1;
                    PostChannel.Close();
                    PostChannel = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                result = false;
            }
            return result;
        }

        protected override bool Connect()
        {
            try
            {
                // Both requests carry this same 32-hex-digit cookie ("N" format), which lets the
                // server pair the GET and POST connections into one tunnel.
                string sessionCookie = Guid.NewGuid().ToString("N");
                
                // Both clients are created up front, but POST is connected only after GET has
                // answered 200.
                GetChannel = SocketFactory.CreateClient(UseTcp, AllowRedirect);

                // The Authorization line appears when ServerUrl or UserName is non-empty and holds
                // Base64 of "ServerUrl:UserName". When both are empty the {6} placeholder is left
                // out of the format and its argument goes unused.
                string getRequest = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(ServerUrl) && string.IsNullOrEmpty(UserName) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", new object[]{Path, HttpVersion, sessionCookie, ClientInfo.UserAgent, Host, Port, Base64Converter.Encode(string.Format("{0}:{1}", ServerUrl, UserName)) });
                PostChannel = SocketFactory.CreateClient(UseTcp, AllowRedirect);
                // Mirrors the GET headers with the same cookie and credentials; the fixed
                // Content-Length stands for the open-ended stream of Base64 commands that follows
                // on this socket.
                string postRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(ServerUrl) && string.IsNullOrEmpty(UserName) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", new object[] { Path, HttpVersion, sessionCookie, "32767 ", ClientInfo.UserAgent, Host, Base64Converter.Encode(string.Format("{0}:{1}", ServerUrl, UserName)) });

                GetChannel.Connect(Host, Port);
                // SendCommand sends Init1 over GetChannel.
                if (!SendCommand(getRequest, RtspCommandType.Init1))
                {
                    Logger.Log("Неудача при посылке GET-запроса камере.");
                    return false;
                }
                // Reads up to the base HeaderTerminator within ReceiveTimeout; null means no
                // channel or a failed read.
                string response = ReceiveResponse(ReceiveTimeout, RtspCommandType.Init1);
                if (response == null)
                {
                    Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                    return false;
                }
                string status = TextParser.GetFieldValue(response, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
                // An empty status fails, a non-numeric one makes Convert.ToInt32 throw into the
                // catch below, and any code other than 200 (for example 401) ends Connect with
                // false.
                if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }

                PostChannel.Connect(Host, Port);
                // SendCommand sends Init2 over PostChannel. No reply is awaited here, because
                // answers to tunnelled commands come back on GET.
                if (!SendCommand(postRequest, RtspCommandType.Init2))
                {
                    Logger.Log("Неудача при посылке POST-запроса камере.");
                    return false;
                }
                // Success is reported as soon as the POST headers are written.
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                return false;
            }
        }

        protected override bool SendCommand(string request, RtspCommandType commandType)
        {
            try
            {
                // Only Init1 uses GetChannel; Init2 and every RTSP command type go to PostChannel.
                if (commandType == RtspCommandType.Init1)
                {
                    if (GetChannel != null && GetChannel.GetStream() != null)
                    {
                        return RtspClientBase8.SendRequest(GetChannel.GetStream(), request, commandType);
                    }
                }
                else
                {
                    if (PostChannel != null && PostChannel.GetStream() != null)
                    {
                        return RtspClientBase8.SendRequest(PostChannel.GetStream(), request, commandType);
                    }
                }
                // Reached when the chosen channel was never created or StopSession has cleared it.
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
                return false;
            }
        }

        protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
        {
            try
            {
                // Replies always come from GetChannel whatever commandType is, and commandType is
                // only passed on to ReadResponse. GetStream throws if the client is not connected,
                // and the catch turns that into null.
                if (GetChannel != null && GetChannel.GetStream() != null)
                {
                    return RtspClientBase8.ReadResponse(GetChannel.GetStream(), HeaderTerminator, timeout, commandType);
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
                return null;
            }
        }

        protected override string BuildOptionsRequest()
        {
            // Unlike the other builders, OPTIONS omits the Authorization line entirely for
            // Undefined and DigestWithQop, and the header text carries its own line end.
            string authorization = "";
            // Basic here Base64-encodes "ServerUrl:UserName" directly instead of calling
            // BasicAuthEncoder.EncodeBasic.
            if (AuthType == AuthenticationType.Basic) { authorization = "Authorization: Basic " + Base64Converter.Encode(string.Format("{0}:{1}", ServerUrl, UserName)) + "\r\n"; }
            else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Authorization: Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "OPTIONS", SessionInfo.DigestChallenge.Method, "") + "\r\n"; }
            // CSeq++ is a post-increment: with CSeq at 5 the request carries 5 and leaves 6, so
            // each call uses up a number even if the request is never sent. The trailing "{3}\r\n"
            // makes the blank line that ends the headers, with or without an Authorization line.
            string request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n", new object[] { SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId, authorization });
            // The whole request is Base64-encoded, as it travels inside the tunnel's POST body.
            return Base64Converter.Encode(request);
        }

        protected override bool CheckOptionsResponse(string response)
        {
            // The status is the field after the "RTSP/1.0" token; empty or anything other than 200
            // fails.
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }

        protected override string BuildDescribeRequest()
        {
            string request = "";
            // Undefined means no 401 has been seen yet, so this DESCRIBE goes out without
            // credentials.
            if (AuthType == AuthenticationType.Undefined)
            {
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                new object[] { Host,
                    Path, 
                    SessionInfo.CSeq++,
                    ClientInfo.UserAgent });
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic) { authorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName); }
                else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "DESCRIBE", SessionInfo.DigestChallenge.Method, ""); }
                else if (AuthType == AuthenticationType.DigestWithQop) { authorization = ""; }
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                new object[] { Host,
                    Path,
                    SessionInfo.CSeq++,
                    ClientInfo.UserAgent,
                    authorization});
            }
            return Base64Converter.Encode(request);
        }

        protected override bool CheckDescribeResponse(string response)
        {
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            // A 401 still returns false, but it first sets AuthType from the challenge text, so
            // the next DESCRIBE built will carry credentials.
            if (status != "" && Convert.ToInt32(status) == 401)
            {
                // Order matters: a reply that mentions Basic anywhere selects Basic, even if it
                // also offers Digest.
                if (response.Contains("Basic")) AuthType = AuthenticationType.Basic;
                else if (response.Contains("Digest") && !response.Contains("qop"))
                {
                    AuthType = AuthenticationType.DigestWithoutQop;
                    SessionInfo.DigestChallenge = new DigestChallenge8(response, "rtsp://" + Host + Path);
                }
                else if (response.Contains("Digest") && response.Contains("qop"))
                {
                    // No challenge is stored here, so every builder sends an empty Authorization
                    // value for this type.
                    AuthType = AuthenticationType.DigestWithQop;
                }
                return false;
            }
            // Any other status except 200 also fails and leaves AuthType unchanged.
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }

        protected override string BuildSetupVideoRequest()
        {
            string request = "";
            string baseUrl = SessionInfo.ContentBase;
            if (AuthType == AuthenticationType.Undefined)
            {
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.VideoUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionInfo.VideoTrack : "/" + SessionInfo.VideoTrack) : SessionInfo.VideoUrl,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent);
            }
            else
            {
                string authorization = "";
                // Basic here goes through BasicAuthEncoder.EncodeBasic, as in every builder except
                // OPTIONS.
                if (AuthType == AuthenticationType.Basic) { authorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName); }
                else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "SETUP", SessionInfo.DigestChallenge.Method, ""); }
                else if (AuthType == AuthenticationType.DigestWithQop) { authorization = ""; }
                // The authenticated form differs only by the Authorization line, with the digest
                // computed for method SETUP.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.VideoUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionInfo.VideoTrack : "/" + SessionInfo.VideoTrack) : SessionInfo.VideoUrl,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                authorization);
            }
            return Base64Converter.Encode(request);
        }

        protected override bool CheckSetupVideoResponse(string response)
        {
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            // Same 200-only rule as the other checks; nothing is extracted from the reply here.
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }

        protected override string BuildSetupAudioRequest()
        {
            string baseUrl = SessionInfo.ContentBase;
            string request = "";
            if (AuthType == AuthenticationType.Undefined)
            {
                // Uses the same URL rule as video, with AudioUrl and AudioTrack, and carries
                // SessionId so the audio stream is added to the current session.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.AudioUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionInfo.AudioTrack : "/" + SessionInfo.AudioTrack) : SessionInfo.AudioUrl,
                SessionInfo.CSeq++,
                SessionInfo.SessionId,
                ClientInfo.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic) { authorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName); }
                else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "SETUP", SessionInfo.DigestChallenge.Method, ""); }
                else if (AuthType == AuthenticationType.DigestWithQop) { authorization = ""; }
                // The Authorization line is placed after User-Agent and before Transport.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.AudioUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionInfo.AudioTrack : "/" + SessionInfo.AudioTrack) : SessionInfo.AudioUrl,
                SessionInfo.CSeq++,
                SessionInfo.SessionId,
                ClientInfo.UserAgent,
                authorization);
            }
            return Base64Converter.Encode(request);
        }

        protected override bool CheckSetupAudioResponse(string response)
        {
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }

        protected override string BuildSetupMetadataRequest()
        {
            string baseUrl = SessionInfo.ContentBase;
            string request = "";
            if (AuthType == AuthenticationType.Undefined)
            {
                // Uses the same URL rule with MetadataUrl and MetadataTrack and, like audio, sends
                // SessionId.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.MetadataUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionInfo.MetadataTrack : "/" + SessionInfo.MetadataTrack) : SessionInfo.MetadataUrl,
                SessionInfo.CSeq++,
                SessionInfo.SessionId,
                ClientInfo.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic) { authorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName); }
                else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "SETUP", SessionInfo.DigestChallenge.Method, ""); }
                else if (AuthType == AuthenticationType.DigestWithQop) { authorization = ""; }
                // Digest is again computed for SETUP; DigestWithQop leaves the header value empty.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.MetadataUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionInfo.MetadataTrack : "/" + SessionInfo.MetadataTrack ) : SessionInfo.MetadataUrl, 
                SessionInfo.CSeq++,
                SessionInfo.SessionId,
                ClientInfo.UserAgent,
                authorization);
            }
            return Base64Converter.Encode(request);
        }

        protected override bool CheckSetupMetadataResponse(string response)
        {
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }

        protected override string BuildPlayRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.Undefined)
            {
                // PLAY addresses the aggregate ContentBase rather than a track URL. Range
                // npt=0.000- asks for playback from the start with no end point.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n",
                SessionInfo.ContentBase,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                SessionInfo.SessionId);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic) { authorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName); }
                else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "PLAY", SessionInfo.DigestChallenge.Method, ""); }
                else if (AuthType == AuthenticationType.DigestWithQop) { authorization = ""; }
                // The authenticated form adds only the Authorization line, between Range and
                // Session.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                SessionInfo.ContentBase,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                authorization,
                SessionInfo.SessionId);
            }
            return Base64Converter.Encode(request);
        }

        protected override bool CheckPlayResponse(string response)
        {
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            // Any status other than 200, including an empty one, reports that playback did not
            // start.
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }

        protected override string BuildTeardownRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.Undefined)
            {
                // TEARDOWN also targets ContentBase with SessionId and, like every builder, uses
                // up one CSeq.
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                SessionInfo.ContentBase,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                SessionInfo.SessionId);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic) { authorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName); }
                else if (AuthType == AuthenticationType.DigestWithoutQop) { authorization = "Digest " + BasicAuthEncoder.EncodeDigest(ServerUrl, UserName, SessionInfo.DigestChallenge.Realm, SessionInfo.DigestChallenge.Nonce, "TEARDOWN", SessionInfo.DigestChallenge.Method, ""); }
                else if (AuthType == AuthenticationType.DigestWithQop) { authorization = ""; }
                // The digest for this request is computed with method TEARDOWN.
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                SessionInfo.ContentBase,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                authorization,
                SessionInfo.SessionId);
            }
            return Base64Converter.Encode(request);
        }

        protected override bool CheckTeardownResponse(string response)
        {
            string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            // Only 200 counts as a successful teardown.
            if (status == string.Empty || Convert.ToInt32(status) != 200) { return false; }
            return true;
        }
    }
}
