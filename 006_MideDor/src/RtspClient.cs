/*
 * Runs the RTSP request and response cycle with a camera over one TcpClient. ConnectToCamera opens
 * the socket, SendRequest and ReceiveResponse move text over its stream, and the Build and Parse
 * overrides write and check each RTSP message. Host, Port, Path, the credentials,
 * AuthenticationMode and the shared Session all come from the ICamera base type; Session carries
 * CSeq, the session id, the control URLs, the interleaved channel counter and the digest
 * challenge. Each builder moves Session.CSeq on by one, and each SETUP builder uses two channel
 * numbers, so the order of calls fixes the numbers sent. A 401 reply to DESCRIBE sets the auth
 * mode used by later builders.
 */
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Net;
using System.Net.Sockets;

public abstract class RtspClient : ICamera
{
    /// <summary>
    /// The one connection used by every send and receive here. It is null when not connected,
    /// replaced by each ConnectToCamera and closed and cleared by TryTeardown.
    /// </summary>
    protected TcpClient tcpClient;

    /// <summary>
    /// Passes every argument to the base constructor unchanged; no socket is made here, only in
    /// ConnectToCamera.
    /// </summary>
    public RtspClient(string cameraName, string cameraId, NetworkStreamType type, string ipAddress, int portNo, string streamName, bool dynamicTransport, bool directTransportConnect)
        : base(cameraName, cameraId, type, ipAddress, portNo, streamName, dynamicTransport, directTransportConnect)
    {
    }

    /// <summary>
    /// Runs the base teardown first, then closes the socket. The base result is returned unless
    /// closing the socket throws, in which case the error is logged and false is returned whatever
    /// the base reported.
    /// </summary>
    public override bool TryTeardown()
    {
        bool resultop = base.TryTeardown();

        try
        {
            if (tcpClient != null)
            {
                // Both timeouts are cut to 1 ms before Close, so synchronous sends and receives on
                // this socket wait at most that long.
                tcpClient.SendTimeout = 1;
                tcpClient.ReceiveTimeout = 1;
                tcpClient.Close();
                // Clearing the field makes later SendRequest and ReceiveResponse calls take their
                // null branch and return false or null.
                tcpClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        return resultop;
    }

    protected override bool ConnectToCamera()
    {
        try
        {
            // An earlier client is closed before a new one is made, so a reconnect does not keep
            // the old socket open.
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }
            // The factory gets UseTcp and UseBasicAuth; Connect then blocks until the socket is
            // connected or throws into the catch below.
            tcpClient = SocketFactory.CreateClient(UseTcp, UseBasicAuth);
            tcpClient.Connect(Host, Port);
            return true;
        }
        catch (Exception ex)
        {
            // After a failed create or connect the field is closed and set to null, so a failed
            // attempt leaves no client behind.
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override bool SendRequest(string atext, RtspCommandType _type)
    {
        try
        {
            // TcpClient.GetStream throws InvalidOperationException when the client is not
            // connected; that exception lands in the catch and yields false, the same result as a
            // null client.
            if (tcpClient != null && tcpClient.GetStream() != null)
                return WriteRequest(tcpClient.GetStream(), atext, _type);
            else
                return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int dtimeout, RtspCommandType _type)
    {
        try
        {
            // Works like SendRequest but yields null on failure; the caller's timeout and the
            // HeaderTerminator value are passed unchanged to ReadResponse.
            if (tcpClient != null && tcpClient.GetStream() != null)
                return ReadResponse(tcpClient.GetStream(), HeaderTerminator, dtimeout, _type);
            else
                return null;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Builds an OPTIONS request on "*", with the Session header and, once an auth mode is set, an
    /// Authorization header.
    /// </summary>
    protected override string BuildOptionsRequest()
    {
        string text = "";
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            // CSeq is post-incremented: with Session.CSeq at 1 the header reads "CSeq: 1" and
            // Session.CSeq becomes 2 for the next request.
            text = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n",
                new object[] {
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    Session.SessionId
                });
        }
        else
        {
            string auth = "";
            // The digest variants get "OPTIONS" as the method, since the digest response is
            // computed over the method of the request it is sent with.
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "OPTIONS", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    // int.Parse throws FormatException if NonceCount is not a decimal integer
                    // string, and nothing in this method catches it.
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "OPTIONS", Session.Challenge.DigestUri, "");
                    break;
            }
            // If AuthenticationMode matches none of the three cases, auth stays "" and the header
            // is sent with an empty value.
            text = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                new object[] {
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    Session.SessionId,
                    auth
                });
        }
        return text;
    }

    protected override bool IsOptionsResponseValid(string achar)
    {
        // The status code is the field after "RTSP/1.0" with space delimiters. An empty field
        // gives false; a non-numeric field makes Convert.ToInt32 throw FormatException out of this
        // method.
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildDescribeRequest()
    {
        string text = "";
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            text = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                    new object[] {
                        Host,
                        Path,
                        Session.CSeq++,
                        ClientInfo.UserAgent
                    });
        }
        else
        {
            string auth = "";
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "DESCRIBE", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "DESCRIBE", Session.Challenge.DigestUri, "");
                    break;
            }
            // Only the DESCRIBE builder stores the header it made in Session.Authorization; the
            // other builders send their auth value without storing it.
            Session.Authorization = auth;
            text = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                 new object[] {
                    Host,
                    Path,
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    Session.Authorization
        });
        }
        return text;
    }
    protected override bool ParseDescribeResponse(string achar)
    {
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 reply is where the auth mode is learned: the scheme named in the reply is recorded
        // for all later requests.
        if (response != "" && Convert.ToInt32(response) == 401)
        {
            // "Digest" is tested before "Basic", so a reply that offers both leads to digest. Both
            // tests are case-sensitive substring checks on the whole reply.
            if (achar.Contains("Digest"))
            {
                // Digest is always set to the no-qop form here; DigestAuthQop is never chosen by
                // this method.
                AuthenticationMode = AuthenticationType.DigestNoneQop;
                // The challenge is parsed from the full reply, with the digest URI set to the same
                // URL the DESCRIBE request line used.
                Session.Challenge = new DigestChallenge7(achar, "rtsp://" + Host + Path);
            }
            else if (achar.Contains("Basic"))
                AuthenticationMode = AuthenticationType.Basic;
            // False is returned even after the scheme is recorded, so DESCRIBE must be built and
            // sent again for the Authorization header to appear.
            return false;
        }
        // Any code other than 200, or an empty field, gives false; 401 never reaches this check
        // because it returns above.
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupVideoRequest()
    {
        string text = "";
        string rtspurl = Session.BaseUrl;
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            // The channel counter is read and raised twice, left to right: with Session.Channel at
            // 0 the header says interleaved=0-1 and the counter ends at 2. This request has no
            // Session header, unlike the audio and metadata SETUP requests.
            text = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={3}-{4}\r\n\r\n",
                new object[] {
                    Session.VideoUrl=="" ?
                    rtspurl + ( (rtspurl.Substring(rtspurl.Length-1) == "/") ? Session.VideoControl : "/"+Session.VideoControl) :
                    Session.VideoUrl,
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    Session.Channel++,
                    Session.Channel++
                });
        }
        else
        {
            string auth = "";
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "SETUP", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "SETUP", Session.Challenge.DigestUri, "");
                    break;
            }
            // This form uses VideoUrl when given, else joins BaseUrl and VideoControl with a "/" when needed.
            text = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n\r\n",
                new object[] {
                    Session.VideoUrl=="" ?
                    rtspurl + ( (rtspurl.Substring(rtspurl.Length-1) == "/") ? Session.VideoControl : "/"+Session.VideoControl) :
                    Session.VideoUrl,
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    auth,
                    Session.Channel++,
                    Session.Channel++
                });
        }
        return text;
    }
    /// <summary>
    /// Same 200-only check as the other parsers; a 401 here is not handled and simply gives false.
    /// </summary>
    protected override bool ParseSetupVideoResponse(string achar)
    {
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupAudioRequest()
    {
        string text = "";
        string rtspurl = Session.BaseUrl;

        // text2 holds the Authorization value for this request; it stays "" in the unauthenticated
        // branch.
        string text2 = "";
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            // Audio uses the next two channel numbers: after a video SETUP that left the counter
            // at 2, this sends interleaved=2-3 and leaves 4. The Session header carries the id
            // from an earlier reply.
            text = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n\r\n",
            new object[] {
                    Session.AudioUrl=="" ?
                    rtspurl + ( (rtspurl.Substring(rtspurl.Length-1) == "/") ? Session.AudioControl : "/"+Session.AudioControl) :
                    Session.AudioUrl,
                    Session.CSeq++,
                    Session.SessionId,
                    ClientInfo.UserAgent,
                    Session.Channel++,
                    Session.Channel++
            });
        }
        else
        {
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    text2 = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    text2 = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "SETUP", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    text2 = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "SETUP", Session.Challenge.DigestUri, "");
                    break;
            }
            // This form uses AudioUrl when given, else joins BaseUrl and AudioControl with a "/" when needed.
            text = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={5}-{6}\r\n\r\n",
                        new object[] {
                            Session.AudioUrl=="" ?
                            rtspurl + ( (rtspurl.Substring(rtspurl.Length-1) == "/") ? Session.AudioControl : "/"+Session.AudioControl) :
                            Session.AudioUrl,
                            Session.CSeq++,
                            Session.SessionId,
                            ClientInfo.UserAgent, text2,
                            Session.Channel++,
                            Session.Channel++
                            });
        }
        return text;
    }

    /// <summary>
    /// Returns true only for a 200 status; an empty status field gives false.
    /// </summary>
    protected override bool ParseSetupAudioResponse(string achar)
    {
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupMetadataRequest()
    {
        string text = "";
        string rtspurl = Session.BaseUrl;
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            // Joins BaseUrl and MetadataControl by the same slash rule as video and audio when
            // MetadataUrl is "", and takes the next two channel numbers.
            text = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n\r\n",
                new object[] {
                    Session.MetadataUrl=="" ?
                    rtspurl + ( (rtspurl.Substring(rtspurl.Length-1) == "/") ? Session.MetadataControl : "/"+Session.MetadataControl) :
                    Session.MetadataUrl,
                    Session.CSeq++,
                    Session.SessionId,
                    ClientInfo.UserAgent,
                    Session.Channel++,
                    Session.Channel++
                });
        }
        else
        {
            string auth = "";
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "SETUP", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "SETUP", Session.Challenge.DigestUri, "");
                    break;
            }
            // The header order differs from the other SETUP forms, but the indexes still match the
            // argument array: {5} and {6} are the two channel values, {3} the auth and {4} the
            // user agent.
            text = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={5}-{6}\r\nSession: {2}\r\nAuthorization: {3}\r\nUser-Agent: {4}\r\n\r\n",
                new object[] {
                    Session.MetadataUrl=="" ?
                    rtspurl + ( (rtspurl.Substring(rtspurl.Length-1) == "/") ? Session.MetadataControl : "/"+Session.MetadataControl) :
                    Session.MetadataUrl,
                    Session.CSeq++,
                    Session.SessionId,
                    auth,
                    ClientInfo.UserAgent,
                    Session.Channel++,
                    Session.Channel++
                });
        }
        return text;
    }

    /// <summary>
    /// Returns true only for a 200 status; an empty status field gives false.
    /// </summary>
    protected override bool ParseSetupMetadataResponse(string achar)
    {
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// PLAY goes to the aggregate BaseUrl, not to a per-track URL, and carries the session id from
    /// the SETUP replies.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        string text = "";
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            // "npt=0.000-" asks for play from time zero with no end point; only this
            // unauthenticated form sends the Range header.
            text = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
                new object[] {
                    Session.BaseUrl,
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    Session.SessionId
                });
        }
        else
        {
            string auth = "";
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "PLAY", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "PLAY", Session.Challenge.DigestUri, "");
                    break;
            }

            // The same request with an Authorization header and without the Range header.
            text = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                new object[] {
                Session.BaseUrl,
                Session.CSeq++,
                ClientInfo.UserAgent, auth,
                Session.SessionId
                    });
        }
        return text;
    }
    /// <summary>
    /// Returns true only for a 200 status; an empty status field gives false.
    /// </summary>
    protected override bool ParsePlayResponse(string achar)
    {
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// TEARDOWN ends the session named by Session.SessionId on BaseUrl and, like every builder,
    /// uses up one CSeq value.
    /// </summary>
    protected override string BuildTeardownRequest()
    {
        string text = "";
        if (AuthenticationMode == AuthenticationType.NotAuthenticated)
        {
            text = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                new object[] {
                    Session.BaseUrl,
                    Session.CSeq++,
                    ClientInfo.UserAgent,
                    Session.SessionId
                });
        }
        else
        {
            string auth = "";
            switch (AuthenticationMode)
            {
                case AuthenticationType.Basic:
                    auth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                    break;

                case AuthenticationType.DigestNoneQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseNoneQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "TEARDOWN", Session.Challenge.DigestUri, "");
                    break;

                case AuthenticationType.DigestAuthQop:
                    auth = "Digest " + BasicAuthEncoder.GetDigestResponseWithAuthQop(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, int.Parse(Session.Challenge.NonceCount), Session.Challenge.CNonce, Session.Challenge.Qop, "TEARDOWN", Session.Challenge.DigestUri, "");
                    break;
            }

            // The digest value here is computed with "TEARDOWN" as the method, matching the
            // request line.
            text = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                new object[] {
                    Session.BaseUrl,
                    Session.CSeq++,
                    ClientInfo.UserAgent, auth,
                    Session.SessionId
                    });
        }
        return text;
    }
    /// <summary>
    /// A reply other than 200 gives false; the socket itself is closed separately in TryTeardown.
    /// </summary>
    protected override bool ParseTeardownResponse(string achar)
    {
        string response = CommonFuncs.GetFieldValue(achar, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (response == string.Empty || Convert.ToInt32(response) != 200)
        {
            return false;
        }
        return true;
    }
}
