/*
 * Implements the TCP transport and the text requests of an RTSP client that a camera session is
 * negotiated through: OPTIONS, DESCRIBE, SETUP for video, audio and metadata tracks, PLAY and
 * TEARDOWN. Connect opens a socket from SocketFactory, and SendCommand and ReceiveResponse pass
 * the shared stream to the base class writer and reader. Each Build method reads the shared
 * SessionState and the current Authentication mode and consumes one CSeq value, and each Parse
 * method accepts only status 200. ParseDescribeResponse is where a 401 challenge switches
 * Authentication, which changes the Authorization header that the Build methods called afterwards
 * put in.
 */
namespace MideDor.DevCon.Caldabex.Basic.RTP.Core
{
    using System;
    using System.Net.Sockets;

    /// <summary>
    /// Abstract, so a subclass supplies whatever RtspClientBase still needs; the constructor only
    /// forwards its arguments to the base, with the two flags later passed to SocketFactory in
    /// Connect.
    /// </summary>
    public abstract class RtspTcpClient : RtspClientBase
    {
        /// <summary>
        /// Shared by Connect, Stop, SendCommand and ReceiveResponse; null means there is no open
        /// connection, and every method that uses it checks for null first.
        /// </summary>
        protected TcpClient Client;

        public 
        RtspTcpClient(string
        host, string
        path, RtspStreamType
        streamType, string
        userName, int
        port, string
        password, bool
        isFirstFlag, bool
        isSecondFlag) : base(host, path, streamType, userName, port, password, isFirstFlag, isSecondFlag)
        {
        }

        /// <summary>
        /// Runs the base Stop first, then closes and clears the socket. It returns the base result,
        /// unless closing the socket throws, in which case it returns false even if the base stop
        /// succeeded.
        /// </summary>
        public override bool Stop()
        {
            bool
            result = base.Stop();
            try
            {
                if (Client != null)
                {
                    // Both timeouts are cut to 1 ms before Close is called on the client.
                    Client.SendTimeout = 1;
                    Client.ReceiveTimeout = 1;
                    Client.Close();
                    Client = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                return
                false;
            }
            return result;
        }
        /// <summary>
        /// Any earlier socket is closed and dropped first, so calling Connect again replaces the
        /// connection instead of leaving the old one open.
        /// </summary>
        protected override bool Connect()
        {
            try
            {
                if (Client != null)
                {
                    Client.Close();
                    Client = null;
                }
                // The two flags from the constructor decide how SocketFactory builds the client;
                // the client is stored before Connect so that the catch block can close it if
                // connecting fails.
                Client = SocketFactory.CreateClient(IsFirstFlag, IsSecondFlag);
                Client.Connect(Host, Port);
                return true;
            }
            catch (Exception ex)
            {
                // A client that was created but failed to connect is closed and cleared here, so
                // Client is null after any failed Connect.
                if (Client != null)
                {
                    Client.Close();
                    Client = null;
                }
                Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
                return
                false;
            }
        }
        /// <summary>
        /// Returns false without writing when there is no client. A failure inside GetStream or
        /// WriteCommand is logged and also turned into false; GetStream throws on a client that is
        /// not connected.
        /// </summary>
        protected override bool SendCommand(string
        command, RtspCommandType
        commandType)
        {
            try
            {
                if (Client != null && Client.GetStream() != null)
                {
                    return
                        RtspClientBase.WriteCommand(Client.GetStream(), command, commandType);
                }
                return
                false;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
                return
                false;
            }
        }
        /// <summary>
        /// Mirrors SendCommand: returns null when there is no client or when reading throws, and
        /// otherwise hands the stream, HeaderTerminator and the timeout to ReadResponse.
        /// </summary>
        protected override string ReceiveResponse(int
        timeout, RtspCommandType
        commandType)
        {
            try
            {
                if (Client != null && Client.GetStream() != null)
                {
                    return
                        RtspClientBase.ReadResponse(Client.GetStream(), HeaderTerminator, timeout, commandType);
                }
                return
                null;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
                return
                null;
            }
        }
        /// <summary>
        /// Uses the request URI "*" and always sends a Session header. Only Basic and
        /// DigestWithoutQop add an Authorization header; None and DigestWithQop both fall through
        /// to the plain form.
        /// </summary>
        protected override string BuildOptionsRequest()
        {
            string
            request; 
            if (Authentication == AuthenticationType.Basic)
            {
                // CSeq++ is a post-increment, so the current number is sent and the state moves
                // on; with CSeq at 3 this request carries 3 and the next one built carries 4.
                request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n", SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId, Base64Helper.Encode(string.Format("{0}:{1}", UserName, Password)));
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed with "OPTIONS" as the method argument and the realm and
                // nonce kept from the last DESCRIBE challenge, so SessionState.Digest must already
                // be set.
                string
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "OPTIONS", SessionState.Digest.Method, "");
                request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId, authorization);
            }
            else
            {
                request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n", SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
            }
            return
            request;
        }
        protected override bool ParseOptionsResponse(string
        response)
        {
            // Takes the space-delimited field after "RTSP/1.0" from the response, which on a
            // status line holds the numeric code.
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            // An empty code fails the check, and so does a null one because Convert.ToInt32 turns
            // null into 0; a field that is not a number makes Convert.ToInt32 throw out of this
            // method.
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
        protected override string BuildDescribeRequest()
        {
            string
            request = "";
            if (Authentication == AuthenticationType.None)
            {
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", Host, StreamPath, SessionState.CSeq++, ClientInfo.UserAgent);
            }
            else
            {
                string
                authorization = "";
                if (Authentication == AuthenticationType.Basic)
                {
                    authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (Authentication == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "DESCRIBE", SessionState.Digest.Method, "");
                }
                else if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                // Of all the Build methods only DESCRIBE saves its header in
                // SessionState.AuthorizationHeader; the others compute theirs again each time.
                SessionState.AuthorizationHeader = authorization;
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", Host, StreamPath, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.AuthorizationHeader);
            }
            return
            request;
        }
        /// <summary>
        /// A 401 answer picks the next authentication mode from the challenge text and returns
        /// false; the new Authentication and Digest values only take effect in requests built after
        /// this call.
        /// </summary>
        protected override bool ParseDescribeResponse(string
        response)
        {
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (code != "" && Convert.ToInt32(code) == 401)
            {
                // The checks run in this order, so a challenge that holds both "Digest" and
                // "Basic" but no "qop" selects DigestWithoutQop. Contains is a case-sensitive
                // search over the whole response, headers included.
                if (response.Contains("Digest") && !response.Contains("qop"))
                {
                    Authentication = AuthenticationType.DigestWithoutQop;
                    // The challenge is parsed from the full response together with the same URI
                    // that DESCRIBE uses, and every later digest reads its realm and nonce from
                    // it.
                    SessionState.Digest = new DigestChallenge(response, "rtsp://" + Host + StreamPath);
                }
                else if (response.Contains("Basic"))
                {
                    Authentication = AuthenticationType.Basic;
                }
                else if (response.Contains("Digest") && response.Contains("qop"))
                {
                    Authentication = AuthenticationType.DigestWithQop;
                    // Authentication is set before the throw, so it stays DigestWithQop for the
                    // caller. A 401 that matches none of the three branches leaves Authentication
                    // unchanged and still returns false.
                    throw new Exception("На камере используется Digest-аутентификация с полем qop.");
                }
                return
                false;
            }
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
        /// <summary>
        /// SETUP for the video track goes out without a Session header and asks for interleaved
        /// channels 0-1 on the same TCP connection.
        /// </summary>
        protected override string BuildSetupVideoRequest()
        {
            string
            request = "";
            string
            contentBase = SessionState.ContentBase;
            if (Authentication == AuthenticationType.None)
            {
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", SessionState.VideoControlUrl == "" ? contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? SessionState.VideoTrack : ("/" + SessionState.VideoTrack)) : SessionState.VideoControlUrl, SessionState.CSeq++, ClientInfo.UserAgent);
            }
            else
            {
                string
                authorization = "";
                if (Authentication == AuthenticationType.Basic)
                {
                    authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (Authentication == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "SETUP", SessionState.Digest.Method, "");
                }
                else if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", SessionState.VideoControlUrl == "" ? contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? SessionState.VideoTrack : ("/" + SessionState.VideoTrack)) : SessionState.VideoControlUrl, SessionState.CSeq++, ClientInfo.UserAgent, authorization);
            }
            return
            request;
        }
        protected override bool ParseSetupVideoResponse(string
        response)
        {
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
        /// <summary>
        /// Audio SETUP joins the track URL the same way as video but sends the Session header and
        /// channels 2-3, so it depends on a session id that is already stored.
        /// </summary>
        protected override string BuildSetupAudioRequest()
        {
            int
            queryIndex = StreamPath.IndexOf("?");
            string
            path = string.Empty;
            if (queryIndex == -1)
            {
                path = StreamPath;
            }
            else
            {
                path = StreamPath.Substring(0, queryIndex);
            }
            string
            contentBase = SessionState.ContentBase;
            string
            request = "";
            if (Authentication == AuthenticationType.None)
            {
                // The join rule is the same as for video, with AudioControlUrl and AudioTrack, so
                // an empty ContentBase with an empty AudioControlUrl throws in the same way.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", SessionState.AudioControlUrl == "" ? contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? SessionState.AudioTrack : ("/" + SessionState.AudioTrack)) : SessionState.AudioControlUrl, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
            }
            else
            {
                string
                authorization = "";
                if (Authentication == AuthenticationType.Basic)
                {
                    authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (Authentication == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "SETUP", SessionState.Digest.Method, "");
                }
                else if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", SessionState.AudioControlUrl == "" ? contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? SessionState.AudioTrack : ("/" + SessionState.AudioTrack)) : SessionState.AudioControlUrl, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent, authorization);
            }
            return
            request;
        }
        protected override bool ParseSetupAudioResponse(string
        response)
        {
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
        /// <summary>
        /// Metadata SETUP uses channels 4-5, so the three tracks share one TCP stream with separate
        /// interleaved channel pairs.
        /// </summary>
        protected override string BuildSetupMetadataRequest()
        {
            string
            request = "";
            string
            contentBase = SessionState.ContentBase;
            if (Authentication == AuthenticationType.None)
            {
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n", SessionState.MetadataControlUrl == "" ? contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? SessionState.MetadataTrack : ("/" + SessionState.MetadataTrack)) : SessionState.MetadataControlUrl, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
            }
            else
            {
                string
                authorization = "";
                if (Authentication == AuthenticationType.Basic)
                {
                    authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (Authentication == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "SETUP", SessionState.Digest.Method, "");
                }
                else if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                // The headers come in a different order here than in the unauthenticated branch,
                // but they carry the same values, with the Authorization header added.
                request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\nSession: {2}\r\nAuthorization: {3}\r\nUser-Agent: {4}\r\n\r\n", SessionState.MetadataControlUrl == "" ? contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? SessionState.MetadataTrack : ("/" + SessionState.MetadataTrack)) : SessionState.MetadataControlUrl, SessionState.CSeq++, SessionState.SessionId, authorization, ClientInfo.UserAgent);
            }
            return
            request;
        }
        protected override bool ParseSetupMetadataResponse(string
        response)
        {
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
        /// <summary>
        /// PLAY targets ContentBase itself, not a track URL, and carries the Session id from the
        /// SETUP exchange.
        /// </summary>
        protected override string BuildPlayRequest()
        {
            string
            request = "";
            if (Authentication == AuthenticationType.None)
            {
                // The Range header starting at npt 0 appears only in this branch; the
                // authenticated PLAY below has none.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n", SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
            }
            else
            {
                string
                authorization = "";
                if (Authentication == AuthenticationType.Basic)
                {
                    authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (Authentication == AuthenticationType.DigestWithoutQop)
                {
                    // Digest requests pass the RTSP method name, here "PLAY", so a header built
                    // for one method cannot be reused for another.
                    authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "PLAY", SessionState.Digest.Method, "");
                }
                else if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, authorization, SessionState.SessionId);
            }
            return
            request;
        }
        protected override bool ParsePlayResponse(string
        response)
        {
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
        /// <summary>
        /// TEARDOWN is built like PLAY: aimed at ContentBase with the Session id, and with an
        /// Authorization header only when Authentication is not None.
        /// </summary>
        protected override string BuildTeardownRequest()
        {
            string
            request = "";
            if (Authentication == AuthenticationType.None)
            {
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n", SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
            }
            else
            {
                string
                authorization = "";
                if (Authentication == AuthenticationType.Basic)
                {
                    authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (Authentication == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "TEARDOWN", SessionState.Digest.Method, "");
                }
                else if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, authorization, SessionState.SessionId);
            }
            return
            request;
        }
        /// <summary>
        /// Like the other Parse methods except ParseDescribeResponse, this one takes no action on a
        /// 401 and treats any code other than 200 as failure.
        /// </summary>
        protected override bool ParseTeardownResponse(string
        response)
        {
            string
            code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return
                false;
            }
            return
                true;
        }
    }
}
