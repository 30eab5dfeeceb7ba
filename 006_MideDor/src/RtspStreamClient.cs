/*
 * Implements the RTSP control dialogue with a camera over one TCP connection. OpenTunnel connects
 * to Host and Port, and SendRequest and ReadResponse pass request and response text through the
 * inherited SendData and ReceiveData helpers on that socket's stream. The Build methods produce
 * each request in turn (OPTIONS, DESCRIBE, three SETUPs, PLAY, TEARDOWN), and the matching Check
 * methods accept a response only when its status code is 200. Every Build call reads
 * SessionData.CSeq and then increments it, so the order of the calls fixes the sequence numbers.
 * CheckDescribeResponse sets AuthMode and the Digest challenge from a 401 reply, and every later
 * Build reads them.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;

using MideDor.DevCon.Acumen.Basic.RTP.Core;

/// <summary>
/// The RTSP requests, the responses and the interleaved SETUP channels all go through the single
/// TcpConnection socket, so this class needs nothing but that field and the base session state.
/// </summary>
public abstract class RtspStreamClient : RtspClientBase14

{

    #region TCP Variables

    /// <summary>
    /// This is null until OpenTunnel succeeds, and it is set back to null after a close or a failed
    /// connect. SendRequest and ReadResponse test it and return false or null when it is missing.
    /// </summary>
    protected TcpClient TcpConnection;

    #endregion

    #region Constructor

    /// <summary>
    /// All arguments go to the base constructor unchanged, and this class adds no state of its own.
    /// </summary>
    public RtspStreamClient

(string NewCameraName, string NewGalsaVelName,

        RtspStreamType NewStreamType, string NewServerName,

        int NewServerPort, string NewRelativeUrl,

        bool NewIsExportAudio, bool NewIsExportTimestamp)

        : base

(NewCameraName, NewGalsaVelName, NewStreamType, NewServerName,

        NewServerPort, NewRelativeUrl, NewIsExportAudio, NewIsExportTimestamp)

    {

    }

    #endregion

    #region Abstract

    /// <summary>
    /// The base connections close first and the TCP socket second. The base result is returned
    /// unless closing the socket throws, in which case the result is false whatever the base
    /// reported.
    /// </summary>
    public override bool CloseConnections()

    {

        bool res = base.CloseConnections();



        try

        {

            if (TcpConnection != null)

            {

                // Both timeouts are cut to 1 millisecond, the unit TcpClient uses for them, just
                // before the socket closes.
                TcpConnection.SendTimeout = 1;

                TcpConnection.ReceiveTimeout = 1;

                TcpConnection.Close();



                // Clearing the field makes later SendRequest and ReadResponse calls report that
                // there is no connection, instead of using a closed client.
                TcpConnection = null;

            }

        }

        catch (Exception ex)

        {

            // If Close throws, the field is not cleared, so a later OpenTunnel closes this client
            // again before it creates a new one.
            Logger.LogError2

(ex, string.Empty);

            return false;

        }



        return res;

    }



    /// <summary>
    /// Any earlier client is closed and dropped first, so only one socket is ever held. The new
    /// client comes from SocketFactory using UseTcp and AutoReconnect and connects synchronously.
    /// The method returns true only when Connect returns without throwing.
    /// </summary>
    protected override bool OpenTunnel()

    {

        try

        {

            if (TcpConnection != null)

            {

                TcpConnection.Close();

                TcpConnection = null;

            }



            TcpConnection = SocketFactory.CreateClient

(UseTcp, AutoReconnect);

            TcpConnection.Connect(Host, Port);



            return true;

        }

        catch (Exception ex)

        {

            // On failure a client that was created but never connected is closed and cleared, so
            // after a false return the field is always null.
            if (TcpConnection != null)

            {

                TcpConnection.Close();

                TcpConnection = null;

            }



            // The whole exception text is logged and not rethrown, so the caller sees only the
            // false result.
            Logger.Log

(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));

            return false;

        }

    }



    /// <summary>
    /// The request text and command type go to the inherited SendData on the network stream.
    /// GetStream throws when the client is not connected, and that case ends in the catch and
    /// returns false, just like a send error.
    /// </summary>
    protected override bool SendRequest(string request,

        RtspCommandType rtspType)

    {

        try

        {

            if (TcpConnection != null && TcpConnection.GetStream() != null)

            {

                return

                    SendData(

TcpConnection.GetStream(), request, rtspType);

            }

            else

            {

                return false;

            }

        }

        catch (Exception ex)

        {

            Logger.LogError2

(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");

            return false;

        }

    }



    /// <summary>
    /// ReceiveData reads from the stream until HeaderTerminator arrives or the timeout runs out. A
    /// null return stands for three cases: no connection, an exception, or whatever ReceiveData
    /// itself returns. Callers must treat null as a failure before they parse anything.
    /// </summary>
    protected override string ReadResponse(int timeout,

        RtspCommandType rtspType)

    {

        try

        {

            if (TcpConnection != null && TcpConnection.GetStream() != null)

            {

                return

ReceiveData(

TcpConnection.GetStream(), HeaderTerminator,

     timeout, rtspType);

            }

            else

            {

                return null;

            }

        }

        catch (Exception ex)

        {

            Logger.LogError2

(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");

            return null;

        }

    }



    /// <summary>
    /// The asterisk target asks about the server as a whole, not about one stream. The CSeq is sent
    /// first and then incremented; for example, 1 goes out and the field becomes 2 for the next
    /// request.
    /// </summary>
    protected override string BuildOptionsRequest()

    {

        string script = string.Format(

                "OPTIONS * RTSP/1.0\r\n" +



"CSeq: {0}\r\n" +



"User-Agent: {1}\r\n\r\n",



SessionData.CSeq++, "ProVideo Filter V1.0");



        return script;

    }



    /// <summary>
    /// The status code is read as the space-delimited field after "RTSP/1.0", so "RTSP/1.0 200 OK"
    /// should yield "200" and pass, while "RTSP/1.0 404 Not Found" fails. An empty field gives
    /// false. A field that is not numeric makes Convert.ToInt32 throw FormatException, which is not
    /// caught here.
    /// </summary>
    protected override bool CheckOptionsResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    /// <summary>
    /// On the first call AuthMode is None, so no credentials are sent. Once CheckDescribeResponse
    /// has seen a 401, the next DESCRIBE carries an Authorization header. For Basic it is built
    /// from the user name and password. For Digest it is built from the stored realm, nonce and
    /// URI, with "DESCRIBE" as the method.
    /// </summary>
    protected override string BuildDescribeRequest()

    {

        string script = "";

        if (AuthMode == AuthenticationType.None)

        {

            script = string.Format(

                "DESCRIBE rtsp://{0}:{1}{2} RTSP/1.0\r\n" +



"CSeq: {3}\r\n" +

"Accept: application/sdp\r\n" +

"USer-Agent: {4}\r\n\r\n",

                Host, Port, Path, SessionData.CSeq++,

"ProVideo Filter V1.0");

        }

        else

        {

            string authStr = "";

            if (AuthMode == AuthenticationType.Basic)

            {

                authStr = "Basic " +

                    BasicAuthEncoder.EncodeBasic(

UserName, Password);

            }

            else if (AuthMode == AuthenticationType.DigestWithoutQop)

            {

                authStr = "Digest " +

BasicAuthEncoder.

EncodeDigest(

UserName, Password,

SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce,

"DESCRIBE", SessionData.CredInfo.Uri, "");

            }

            else if (AuthMode == AuthenticationType.DigestWithQop)

            {

                authStr = "";

            }

            // The SETUP, PLAY and TEARDOWN builds write this stored value into their Authorization
            // headers, so DESCRIBE must be built with credentials before them.
            SessionData.Authorization = authStr;





            script = string.Format(

"DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +

"CSeq: {2}\r\n" +

"User-Agent: {3}\r\n" +

"Authorization: {4}\r\n" +

"Accept: application/sdp\r\n\r\n",

                Host, Path, SessionData.CSeq++, ClientInfo.UserAgent,

SessionData.Authorization);

        }



        return script;

    }



    /// <summary>
    /// A 401 reply returns false so that the caller can send DESCRIBE again, now with credentials
    /// chosen by substring tests on the whole response. "Basic" is tested first, so a reply that
    /// offers both Basic and Digest selects Basic. Only a 200 reply returns true, and every other
    /// code returns false.
    /// </summary>
    protected override bool CheckDescribeResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr != "" && Convert.ToInt32(codeStr) == 401)

        {

            if (response.Contains("Basic"))

            {

                AuthMode = AuthenticationType.Basic;

            }

            else if (response.Contains("Digest") && !response.Contains("qop"))

            {

                AuthMode = AuthenticationType.DigestWithoutQop;

                // The Digest challenge is kept in SessionData.CredInfo. Every later Digest request
                // (SETUP, PLAY, TEARDOWN) builds its response from this realm, nonce and URI.
                SessionData.CredInfo = new DigestAuthChallenge(response, "rtsp://" +

Host + Path);

            }

            else if (response.Contains("Digest") && response.Contains("qop"))

            {

                AuthMode = AuthenticationType.DigestWithQop;

                // AuthMode stays DigestWithQop when this exception leaves the method, because
                // nothing here catches it.
                throw new Exception("На камере используется Digest-аутентификация с полем qop.");

            }



            return false;

        }

        else if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    protected override string BuildSetupRequest()

    {

        string addr = SessionData.ContentBaseUrl;

        string url = SessionData.VideoControlUrl == "" ? addr + (addr.Substring

(addr.Length - 1) == "/" ? SessionData.VideoTrackId : "/" + SessionData.VideoTrackId) : SessionData.VideoControlUrl;



        string script = "";

        if (AuthMode == AuthenticationType.None)

        {

            // No Session header is sent because this SETUP is the first one. The interleaved=0-1
            // transport asks for this track's RTP and RTCP packets on channels 0 and 1 of the same
            // TCP connection.
            script = string.Format(

                "SETUP {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "User-Agent: {2}\r\n" +

                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",

                url, SessionData.CSeq++, ClientInfo.UserAgent);

        }

        else

        {

            string authStr = "";

            if (AuthMode == AuthenticationType.Basic)

            {

                authStr = "Basic " +

                    BasicAuthEncoder.EncodeBasic(

UserName, Password);

            }

            else if (AuthMode == AuthenticationType.DigestWithoutQop)

            {

                authStr = "Digest " +

                    BasicAuthEncoder.EncodeDigest(

                    UserName, Password,

SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce,

"SETUP", SessionData.CredInfo.Uri, "");

            }

            else if (AuthMode == AuthenticationType.DigestWithQop)

            {

                authStr = "";

            }



            // The Authorization value is the one stored by the last DESCRIBE build.
            script = string.Format(

                "SETUP {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "User-Agent: {2}\r\n" +

                "Authorization: {3}\r\n" +

                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",

                url, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.Authorization);

        }



        return script;

    }



    /// <summary>
    /// Only status 200 passes, with the same parsing and the same FormatException behaviour as
    /// CheckOptionsResponse.
    /// </summary>
    protected override bool CheckSetupResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    /// <summary>
    /// This builds the audio SETUP from AudioControlUrl or from ContentBaseUrl plus AudioTrackId,
    /// using the same slash rule as the video SETUP. It carries SessionData.SessionId, which this
    /// code never sets, and it asks for interleaved channels 2 and 3.
    /// </summary>
    protected override string BuildSessionSetupRequest()

    {

        int index = Path.IndexOf("?");

        string controlServerURL = string.Empty;



        if (index == -1)

        {

            controlServerURL = Path;

        }

        else

        {

            controlServerURL = Path.Substring(0, index);

        }



        string addr = SessionData.ContentBaseUrl;

        string url = SessionData.AudioControlUrl == "" ? addr + (addr.Substring

(addr.Length - 1) == "/" ? SessionData.AudioTrackId : "/" + SessionData.AudioTrackId) : SessionData.AudioControlUrl;



        string script = "";

        if (AuthMode == AuthenticationType.None)

        {

            // The Session header joins this track to the session opened by the video SETUP, so
            // this request must follow that one.
            script = string.Format(

                "SETUP {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "Session: {2}\r\n" +

                "User-Agent: {3}\r\n" +

                "Transport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",

                url, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent);

        }

        else

        {

            string authStr = "";

            if (AuthMode == AuthenticationType.Basic)

            {

                authStr = "Basic " +

                    BasicAuthEncoder.EncodeBasic(

UserName, Password);

            }

            else if (AuthMode == AuthenticationType.DigestWithoutQop)

            {

                authStr = "Digest " +

                    BasicAuthEncoder.EncodeDigest(

                    UserName, Password,

SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce,

"SETUP", SessionData.CredInfo.Uri, "");

            }

            else if (AuthMode == AuthenticationType.DigestWithQop)

            {

                authStr = "";

            }



            script = string.Format(

                "SETUP {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "Session: {2}\r\n" +

                "User-Agent: {3}\r\n" +

                "Authorization: {4}\r\n" +

                "Transport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",

                url, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent, SessionData.Authorization);

        }



        return script;

    }



    /// <summary>
    /// Only status 200 passes, and an empty status field gives false.
    /// </summary>
    protected override bool CheckSessionSetupResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    /// <summary>
    /// This builds the metadata SETUP from MetadataControlUrl or from ContentBaseUrl plus
    /// MetadataTrackId, with the same slash rule, on interleaved channels 4 and 5. Those channels
    /// are separate from the 0-1 and 2-3 pairs, so all three tracks can share one TCP stream.
    /// </summary>
    protected override string BuildSecondSetupRequest()

    {

        string addr = SessionData.ContentBaseUrl;

        string url = SessionData.MetadataControlUrl == "" ? addr + (addr.Substring

(addr.Length - 1) == "/" ? SessionData.MetadataTrackId : "/" + SessionData.MetadataTrackId) :

SessionData.MetadataControlUrl;



        string script = "";

        if (AuthMode == AuthenticationType.None)

        {

            script = string.Format(

                "SETUP {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "Session: {2}\r\n" +

                "User-Agent: {3}\r\n" +

                "Transport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n",

                url, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent);

        }

        else

        {

            string authStr = "";

            if (AuthMode == AuthenticationType.Basic)

            {

                authStr = "Basic " +

                    BasicAuthEncoder.EncodeBasic(

UserName, Password);

            }

            else if (AuthMode == AuthenticationType.DigestWithoutQop)

            {

                authStr = "Digest " +

                    BasicAuthEncoder.EncodeDigest(

                    UserName, Password,

SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce,

"SETUP", SessionData.CredInfo.Uri, "");

            }

            else if (AuthMode == AuthenticationType.DigestWithQop)

            {

                authStr = "";

            }



            script = string.Format(

                "SETUP {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "Transport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n" +

                "Session: {2}\r\n" +

                "Authorization: {3}\r\n" +

                "User-Agent: {4}\r\n\r\n",

                url, SessionData.CSeq++, SessionData.SessionId, SessionData.Authorization, ClientInfo.UserAgent);

        }



        return script;

    }



    /// <summary>
    /// Only status 200 passes, and a code that is not numeric throws from Convert.ToInt32.
    /// </summary>
    protected override bool CheckSecondSetupResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    /// <summary>
    /// PLAY targets the aggregate ContentBaseUrl, not one track, and names the session. In the
    /// branch without authentication, Range npt=0.000- asks for playback from the start with no end
    /// point.
    /// </summary>
    protected override string BuildPlayRequest()

    {

        string script = "";

        if (AuthMode == AuthenticationType.None)

        {

            script = string.Format("PLAY {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "User-Agent: {2}\r\n" +

                "Session: {3}\r\n" +

                "Range: npt=0.000-\r\n\r\n",

                SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.SessionId);

        }

        else

        {

            string authStr = "";

            if (AuthMode == AuthenticationType.Basic)

            {

                authStr = "Basic " +

                    BasicAuthEncoder.EncodeBasic(

UserName, Password);

            }

            else if (AuthMode == AuthenticationType.DigestWithoutQop)

            {

                authStr = "Digest " +

                    BasicAuthEncoder.EncodeDigest(

                    UserName, Password,

SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce,

"PLAY", SessionData.CredInfo.Uri, "");

            }

            else if (AuthMode == AuthenticationType.DigestWithQop)

            {

                authStr = "";

            }



            script = string.Format(

                "PLAY {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "User-Agent: {2}\r\n" +

                "Authorization: {3}\r\n" +

                "Session: {4}\r\n\r\n",

                SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.Authorization, SessionData.SessionId);

        }



        return script;

    }



    /// <summary>
    /// A 200 reply means the server accepted PLAY, and any other code returns false.
    /// </summary>
    protected override bool CheckPlayResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    /// <summary>
    /// TEARDOWN targets the aggregate ContentBaseUrl and the current SessionId, so it ends all the
    /// tracks set up under that session at once. It still increments CSeq like every other request.
    /// </summary>
    protected override string BuildTeardownRequest()

    {

        string script = "";

        if (AuthMode == AuthenticationType.None)

        {

            script = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "User-Agent: {2}\r\n" +

                "Session: {3}\r\n\r\n",

                SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.SessionId);

        }

        else

        {

            string authStr = "";

            if (AuthMode == AuthenticationType.Basic)

            {

                authStr = "Basic " +

                    BasicAuthEncoder.EncodeBasic(

UserName, Password);

            }

            else if (AuthMode == AuthenticationType.DigestWithoutQop)

            {

                authStr = "Digest " +

                    BasicAuthEncoder.EncodeDigest(

                    UserName, Password,

SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce,

"TEARDOWN", SessionData.CredInfo.Uri, "");

            }

            else if (AuthMode == AuthenticationType.DigestWithQop)

            {

                authStr = "";

            }



            script = string.Format(

                "TEARDOWN {0} RTSP/1.0\r\n" +

                "CSeq: {1}\r\n" +

                "User-Agent: {2}\r\n" +

                "Authorization: {3}\r\n" +

                "Session: {4}\r\n\r\n",

                SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.Authorization, SessionData.SessionId);

        }



        return script;

    }



    /// <summary>
    /// Only status 200 passes, and an empty status field gives false.
    /// </summary>
    protected override bool CheckTeardownResponse(string response)

    {

        string codeStr = ResponseParser.GetFieldValue

(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (codeStr == string.Empty || Convert.ToInt32(codeStr) != 200)

        {

            return false;

        }

        else

        {

            return true;

        }

    }



    #endregion

}
