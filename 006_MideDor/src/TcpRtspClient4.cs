/*
 * Drives an RTSP session with a camera over one TcpClient: it opens and closes the socket, writes
 * requests and reads responses through static helpers of RtspClientBase16, and builds and checks
 * each handshake step (OPTIONS, DESCRIBE, up to three SETUPs, PLAY, TEARDOWN). Every Build method
 * takes the next CSeq from Session2 by post-increment, so the order in which they are called sets
 * the sequence numbers. ProcessDescribeResponse picks the Authentication scheme from a 401 reply
 * and, for Digest without qop, stores the challenge whose realm, nonce and URI the later builders
 * use. SETUP targets are formed from Session2 content base and track values.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using MideDor.MimeNo.Sanyo.Basic.RTP.Core;

/// <summary>
/// Abstract TCP transport layer over RtspClientBase16; the base class supplies Host, Port,
/// ResourcePath, credentials, Session2 and the Authentication state used by every builder below.
/// </summary>
public abstract class TcpRtspClient4 : RtspClientBase16
{
    /// <summary>
    /// Null whenever no socket is open; OpenConnection replaces it, Disconnect clears it, and
    /// SendCommand and ReceiveResponse check it before touching the stream.
    /// </summary>
    protected TcpClient Connection;
    public TcpRtspClient4(string host, string path, RtspStreamType streamType, string login, int port, string password, bool useTcp, bool autoReconnect) : base(host, path, streamType, login, port, password, useTcp, autoReconnect)
    {
    }
    public override bool Disconnect()
    {
        // The base disconnect runs first, and its result is what this method returns unless
        // closing the socket throws.
        bool result = base.Disconnect();
        try
        {
            if (Connection != null)
            {
                // Both timeouts are in milliseconds, so any further send or receive on this client
                // times out almost at once before Close.
                Connection.SendTimeout = 1;
                Connection.ReceiveTimeout = 1;
                Connection.Close();
                // Clearing the field makes SendCommand and ReceiveResponse report failure until
                // OpenConnection creates a new client.
                Connection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            // The base result is dropped here; if Close threw, the field keeps the old client
            // because the assignment to null was never reached.
            return false;
        }
        return result;
    }
    /// <summary>
    /// Метод, определяющий возможность установления сокет-соединения.
    /// </summary>
    /// <returns>Проконнектился по сокету или нет.</returns>
    protected override bool OpenConnection()
    {
        try
        {
            // An earlier client is closed first, so calling OpenConnection again for a reconnect
            // does not leave the previous socket open.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            // The client comes from SocketFactory with the UseTcp and AutoReconnect flags taken
            // from the constructor.
            Connection = SocketFactory.CreateClient(UseTcp, AutoReconnect);

            // Connect blocks until the connection succeeds or throws; any failure is handled by
            // the catch below.
            Connection.Connect(Host, Port);

            return true;
        }
        catch (Exception ex)
        {
            // A client that was created but failed to connect is closed and dropped, so no
            // half-open object survives a failed attempt.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            // Failure is logged with the full exception text and reported as false instead of
            // being rethrown.
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override bool SendCommand(string command, RtspCommandType commandType)
    {
        try
        {
            // TcpClient.GetStream throws when the client is not connected; that case is caught
            // below and turned into false, as is any error from WriteToStream.
            if (Connection != null && Connection.GetStream() != null)
                return RtspClientBase16.WriteToStream(Connection.GetStream(), command, commandType);
            else
                return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
    {
        try
        {
            // Null is returned both when there is no connection and on any read error, so callers
            // must read null as no response; HeaderTerminator and the timeout are passed through
            // to the shared reader.
            if (Connection != null && Connection.GetStream() != null)
                return RtspClientBase16.ReadFromStream(Connection.GetStream(), HeaderTerminator, timeout, commandType);
            else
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
        // Unlike the later builders, OPTIONS always sends a Basic Authorization header built from
        // UserName and Password, whatever Authentication holds, together with the current
        // SessionId.
        string request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
                        Session2.CSeq++,
                        ClientInfo.UserAgent,
                        Session2.SessionId,
                        Base64Helper.Encode(string.Format("{0}:{1}", UserName, Password)));
        return request;
    }

    protected override bool IsOptionsResponse(string response)
    {
        // The status code is the field after "RTSP/1.0" delimited by spaces; Convert.ToInt32
        // throws on a non-numeric field, and that exception is not caught here.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // An empty status or any code other than 200 fails, so a 401 or 302 reply to OPTIONS is
        // reported as false.
        if (status == string.Empty || Convert.ToInt32(status) != 200) return false;
        return true;
    }

    protected override string BuildDescribeRequest()
    {
        string request = "";
        // Authentication defaults to Basic here until a 401 reply chooses the scheme.
        if (Authentication == AuthenticationType.None)
            Authentication = AuthenticationType.Basic;

        string auth = "";
        // The header is chosen by scheme: Basic and Digest without qop produce credentials, while
        // DigestWithQop leaves it empty.
        if (Authentication == AuthenticationType.Basic)
        {
            auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
        }
        else if (Authentication == AuthenticationType.DigestWithoutQop)
        {
            // The digest is computed for method DESCRIBE against the URI saved in the challenge,
            // so BuildDescribeRequest needs a DigestChallenge already set by an earlier 401.
            auth = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "DESCRIBE", Session2.DigestChallenge.Uri, "");
        }
        else if (Authentication == AuthenticationType.DigestWithQop)
        {
            auth = "";
        }
        // The value is saved in Session2, where BuildSecondSetupRequest and BuildThirdSetupRequest
        // later read it for their Authorization headers.
        Session2.AuthorizationHeader = auth;

        request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nX-UserID: 0\r\nAccept: application/sdp\r\n\r\n",
            Host,
            ResourcePath,
            Session2.CSeq++,
            ClientInfo.UserAgent,
            Session2.AuthorizationHeader
            );

        return request;
    }

    protected override bool ProcessDescribeResponse(string response)
    {
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 sets the scheme by plain substring search of the whole reply; "Basic" is tested
        // first, so a reply that offers both Basic and Digest selects Basic.
        if (status != string.Empty && Convert.ToInt32(status) == 401)
        {
            if (response.Contains("Basic"))
            {
                Authentication = AuthenticationType.Basic;
            }
            else if (response.Contains("Digest") && !response.Contains("qop"))
            {
                Authentication = AuthenticationType.DigestWithoutQop;
                Session2.DigestChallenge = new DigestChallenge4(response, "rtsp://" + Host + ResourcePath);
            }
            else if (response.Contains("Digest") && response.Contains("qop"))
            {
                Authentication = AuthenticationType.DigestWithQop;
                // Authentication is set to DigestWithQop before the throw, and the exception
                // leaves this method to its caller.
                throw new Exception("На камере используется Digest-аутентификация с полем qop.");
            }

            // Every 401 returns false, even when a scheme was chosen, so the DESCRIBE has to be
            // rebuilt with the new credentials.
            return false;
        }

        // Any reply other than 401 succeeds only with status 200.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
            return false;

        return true;
    }

    protected override string BuildSetupRequest()
    {
        string request = "";
        string baseUrl = Session2.ContentBase;
        if (Authentication == AuthenticationType.None)
        {
            request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                                Session2.FirstTrackUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? Session2.FirstTrackControl : "/" + Session2.FirstTrackControl) : Session2.FirstTrackUrl,
                                Session2.CSeq++,
                                ClientInfo.UserAgent);
        }
        else
        {
            string auth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // The digest for SETUP uses the URI from the challenge, not the track URL placed
                // on the request line.
                auth = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "SETUP", Session2.DigestChallenge.Uri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                auth = "";
            }

            // The header value is the local auth string built above.
            request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                                Session2.FirstTrackUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? Session2.FirstTrackControl : "/" + Session2.FirstTrackControl) : Session2.FirstTrackUrl,
                                Session2.CSeq++,
                                ClientInfo.UserAgent,
                                auth);
        }

        return request;
    }

    protected override bool IsSetupResponse(string response)
    {
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only status 200 counts as a successful first SETUP.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
            return false;

        return true;
    }

    protected override string BuildSecondSetupRequest()
    {
        int queryIndex = ResourcePath.IndexOf("?");
        string pathWithoutQuery = string.Empty;
        if (queryIndex == -1)
            pathWithoutQuery = ResourcePath;
        else
            pathWithoutQuery = ResourcePath.Substring(0, queryIndex);

        string baseUrl = Session2.ContentBase;
        string request = "";

        if (Authentication == AuthenticationType.None)
        {
            // The second track uses interleaved channels 2-3 and, unlike the first SETUP, carries
            // the Session header with SessionId.
            request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                                Session2.SecondTrackUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? Session2.SecondTrackControl : "/" + Session2.SecondTrackControl) : Session2.SecondTrackUrl,
                                Session2.CSeq++,
                                Session2.SessionId,
                                ClientInfo.UserAgent);
        }
        else
        {
            string auth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                auth = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "SETUP", Session2.DigestChallenge.Uri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                auth = "";
            }
            // The Authorization value here is Session2.AuthorizationHeader, the one stored when
            // the DESCRIBE request was built.
            request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                                Session2.SecondTrackUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? Session2.SecondTrackControl : "/" + Session2.SecondTrackControl) : Session2.SecondTrackUrl,
                                Session2.CSeq++,
                                Session2.SessionId,
                                ClientInfo.UserAgent,
                                Session2.AuthorizationHeader);
        }

        return request;
    }

    protected override bool IsSecondSetupResponse(string response)
    {
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only status 200 counts as a successful second SETUP.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
            return false;

        return true;
    }

    protected override string BuildThirdSetupRequest()
    {
        string request = "";
        string baseUrl = Session2.ContentBase;
        if (Authentication == AuthenticationType.None)
        {
            // The third track uses interleaved channels 4-5; its URL comes from ThirdTrackUrl or
            // ContentBase plus ThirdTrackControl.
            request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n",
                                Session2.ThirdTrackUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? Session2.ThirdTrackControl : "/" + Session2.ThirdTrackControl) : Session2.ThirdTrackUrl,
                                Session2.CSeq++,
                                Session2.SessionId,
                                ClientInfo.UserAgent);
        }
        else
        {
            string auth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                auth = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "SETUP", Session2.DigestChallenge.Uri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                auth = "";
            }

            // This form puts Transport before Session and takes Authorization from
            // Session2.AuthorizationHeader, the value stored by BuildDescribeRequest.
            request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\nSession: {2}\r\nAuthorization: {3}\r\nUser-Agent: {4}\r\n\r\n",
                                Session2.ThirdTrackUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? Session2.ThirdTrackControl : "/" + Session2.ThirdTrackControl) : Session2.ThirdTrackUrl,
                                Session2.CSeq++,
                                Session2.SessionId,
                                Session2.AuthorizationHeader,
                                ClientInfo.UserAgent);
        }

        return request;
    }

    protected override bool IsThirdSetupResponse(string response)
    {
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only status 200 counts as a successful third SETUP.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
            return false;

        return true;
    }

    protected override string BuildPlayRequest()
    {
        string request = "";
        if (Authentication == AuthenticationType.None)
        {
            // PLAY targets the aggregate ContentBase with the session id; Range npt=0.000- asks
            // for playback from the start.
            request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
                                    Session2.ContentBase,
                                    Session2.CSeq++,
                                    ClientInfo.UserAgent,
                                    Session2.SessionId);
        }
        else
        {
            string auth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                auth = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "PLAY", Session2.DigestChallenge.Uri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                auth = "";
            }
            // The authenticated form sends no Range header, and its digest is computed for method
            // PLAY.
            request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                    Session2.ContentBase,
                                    Session2.CSeq++,
                                    ClientInfo.UserAgent,
                                    auth,
                                    Session2.SessionId);
        }

        return request;
    }

    protected override bool IsPlayResponse(string response)
    {
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only status 200 counts as a successful PLAY.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
            return false;

        return true;
    }

    protected override string BuildTeardownRequest()
    {
        string request = "";

        if (Authentication == AuthenticationType.None)
        {
            // TEARDOWN addresses the same ContentBase and SessionId used by PLAY and consumes the
            // next CSeq.
            request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                                    Session2.ContentBase,
                                    Session2.CSeq++,
                                    ClientInfo.UserAgent,
                                    Session2.SessionId);
        }
        else
        {
            string auth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                auth = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "TEARDOWN", Session2.DigestChallenge.Uri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                auth = "";
            }
            // With credentials, the Authorization header is the local value, which for Digest is
            // computed for method TEARDOWN.
            request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                    Session2.ContentBase,
                                    Session2.CSeq++,
                                    ClientInfo.UserAgent,
                                    auth,
                                    Session2.SessionId);
        }

        return request;
    }

    protected override bool IsTeardownResponse(string response)
    {
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only status 200 counts as a successful TEARDOWN; any other code, or an empty status,
        // returns false.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
            return false;

        return true;
    }
}
