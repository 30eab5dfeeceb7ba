/*
 * Sets up RTSP over an HTTP tunnel: two TCP connections to the camera share one session cookie, a
 * GET connection from which every reply is read and a POST connection on which every later request
 * is written. OpenSocket must run first; it opens both halves and settles the authentication
 * scheme, first from a 401 on the GET and later from a 401 on DESCRIBE. The Build methods then
 * turn each RTSP step into text with an Authorization header for that scheme and pass it through
 * MessageEncoder.Encode. The Parse methods accept only a 200 status line, and Stop closes both
 * connections.
 */
using System;
using System.Linq;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Net.Sockets;
using System.Net;
using System.IO;

/// <summary>
/// Mutable state is shared across calls: Authentication, SessionState (CSeq, SessionId, digest
/// data, control URLs) and the two connections.
/// </summary>
public abstract class RtspTunnelBase : RtspClientBase3
{
    public RtspTunnelBase(
        string devName, 
        string strAddr, 
        RtspStreamType streamType, 
        string strContentName, 
        int nPort, 
        string channel,            
        bool bHeaderExtensions, 
        bool bRetransmitOnError)
        : base(                
                devName, 
                strAddr,
                streamType, 
                strContentName, 
                nPort, 
                channel,                    
                bHeaderExtensions, 
                bRetransmitOnError)
    {
    }

    /// <summary>
    /// The base Stop runs first, then each connection is closed in its own try block, so a failure
    /// closing GET still lets POST be closed. The result is false if the base call or either close
    /// fails.
    /// </summary>
    public override bool Stop()
    {
        bool succ = base.Stop();

        try
        {
            if (GetConnection != null)
            {
                // One millisecond is the shortest timeout that still means something, since a
                // TcpClient timeout of 0 means wait without limit.
                GetConnection.SendTimeout = 1;
                GetConnection.ReceiveTimeout = 1;


                GetConnection.Close();
                // Clearing the field lets SendCommand and ReceiveResponse see a closed tunnel and
                // return false or null instead of using a disposed client.
                GetConnection = null;
            }
        }
        catch (Exception objException)
        {
            Logger.LogError2(objException, "");
            succ = false;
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
        catch (Exception objException)
        {
            Logger.LogError2(objException, "");
            succ = false;
        }

        return succ;
    }

    /// <summary>
    /// The GET half, from which ReceiveResponse reads every reply, including replies to requests
    /// written on the POST half.
    /// </summary>
    protected TcpClient GetConnection = null;
    /// <summary>
    /// The POST half, to which SendCommand writes every request except the Init1 GET request.
    /// </summary>
    protected TcpClient PostConnection = null;
    /// <summary>
    /// Holds only the prefix; each request template appends "1", so the request line reads
    /// "HTTP/1.1". The same prefix is passed to GetFieldValue to find the status code in HTTP
    /// replies.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";


    /// <summary>
    /// Returns true once GET has been answered with 200 and the POST headers have been sent. It
    /// returns false on any send, read or status failure, or on any exception, including a
    /// FormatException when the status field is not numeric.
    /// </summary>
    protected override bool OpenSocket()
    {
        try
        {
            // The cookie ties the GET and POST halves of the tunnel together, so both requests
            // must send this same value. A new Guid gives each tunnel its own cookie.
            string nSessionCookie = Guid.NewGuid().ToString("N");

            string strPOSTTemplate = String.Empty;
            string strGETTemplate = String.Empty;
            string strReplay = String.Empty;
            string strStatus = String.Empty;
            string strAuthorization = "";


            // Both clients are created up front, but only GET is connected now; POST is connected
            // after GET has been accepted.
            GetConnection = SocketFactory.CreateClient(UseTcp, KeepAlive);
            PostConnection = SocketFactory.CreateClient(UseTcp, KeepAlive);


            GetConnection.Connect(Host, Port);
            strGETTemplate = String.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n\r\n",
                Path,
                HttpVersion,
                nSessionCookie,
                ClientInfo.UserAgent,
                Host
                );

            // Init1 makes SendCommand write to GetConnection.
            if (!SendCommand(strGETTemplate, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }


            // ResponseTimeout bounds the wait; a null result means nothing usable arrived on the
            // GET stream.
            if ((strReplay = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // The status code is taken with the HttpVersion prefix and space delimiters; an empty
            // result is treated as failure below.
            strStatus = StringManipulators.GetFieldValue(strReplay, HttpVersion, new char[] { ' ' }, new char[] { ' ' });

            // A 401 means the camera wants credentials. A reply that mentions "Basic" is taken as
            // Basic even if it also mentions "Digest", because that check comes first.
            if (strStatus != "" && Convert.ToInt32(strStatus) == 401)
            {
                if (strReplay.Contains("Basic"))
                {
                    Authentication = AuthenticationType.Basic;
                }
                else
                    if (strReplay.Contains("Digest"))
                    {
                        Authentication = AuthenticationType.DigestNoneQop;
                        SessionState.Digest
                            = new DigestAuthorization(strReplay, "rtsp://" + Host + ":" + Port +
                                Path);
                    }

                // The header is built for "GET", the method of the request being retried.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else
                    if (Authentication == AuthenticationType.DigestNoneQop)
                    {
                        strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop
                            (UserName,
                            Password,
                            SessionState.Digest.Realm,
                            SessionState.Digest.Nonce,
                            "GET",
                            SessionState.Digest.Username,
                            "");
                    }
                    else if (Authentication == AuthenticationType.DigestAuthQop)
                    {
                        strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(
                            UserName,
                            Password,
                            SessionState.Digest.Realm,
                            SessionState.Digest.Nonce,
                            int.Parse(SessionState.Digest.NonceCount),
                            SessionState.Digest.ClientNonce,
                            SessionState.Digest.Qop,
                            "GET",
                            SessionState.Digest.Username,
                            "");
                    }

                // Same request as before, now with the Authorization header and the same cookie,
                // so the POST can still be paired with this GET.
                strGETTemplate = String.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nAuthorization: {5}\r\n\r\n",
                Path,
                HttpVersion,
                nSessionCookie,//"Session Cookie",		
                ClientInfo.UserAgent,//"User Agent",			
                Host,
                strAuthorization
                );

                // The GET is retried on a fresh TcpClient, connected again, instead of reusing the
                // connection that carried the 401.
                GetConnection.Close();
                GetConnection = SocketFactory.CreateClient(UseTcp, KeepAlive);

                GetConnection.Connect(Host, Port);
                if (!SendCommand(strGETTemplate, RtspCommandType.Init1))
                {
                    Logger.Log("Неудача при посылке GET-запроса камере.");
                    return false;
                }


                if ((strReplay = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                    return false;
                }

                strStatus = StringManipulators.GetFieldValue(strReplay, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
                // After the retry only 200 is accepted; a second 401 also ends in false.
                if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
                {
                    return false;
                }
            }
            else
                if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
                {
                    return false;
                }


            // The POST header is computed separately because digest hashes include the method,
            // here "POST". Authentication may still be NoAuth at this point, and then no header is
            // added.
            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else
                if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop
                        (UserName,
                        Password,
                        SessionState.Digest.Realm,
                        SessionState.Digest.Nonce,
                        "POST",
                        SessionState.Digest.Username,
                        "");
                }
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(
                        UserName,
                        Password,
                        SessionState.Digest.Realm,
                        SessionState.Digest.Nonce,
                        int.Parse(SessionState.Digest.NonceCount),
                        SessionState.Digest.ClientNonce,
                        SessionState.Digest.Qop,
                        "POST",
                        SessionState.Digest.Username,
                        "");
                }

            if (Authentication == AuthenticationType.NoAuth)
            {
                // Content-Length is declared as 32767 and no body follows the headers; the RTSP
                // requests written later by SendCommand form the body of this POST.
                strPOSTTemplate = String.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n\r\n",
                    Path,
                    HttpVersion,
                    nSessionCookie,//"Session Cookie",
                    "32767",//"Maximum Length Allowed for POST Request",
                    ClientInfo.UserAgent,//"User Agent",	
                    Host
                    );
            }
            else
            {
                strPOSTTemplate = String.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nAuthorization: {6}\r\n\r\n",
                    Path,
                    HttpVersion,
                    nSessionCookie,//"Session Cookie",
                    "32767",//"Maximum Length Allowed for POST Request",
                    ClientInfo.UserAgent,//"User Agent",
                    Host,
                    strAuthorization
                    );
            }

            // No reply is read for the POST. Success means only that the headers were written.
            PostConnection.Connect(Host, Port);
            if (!SendCommand(strPOSTTemplate, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }

            return true;
        }
        catch (Exception objException)
        {
            Logger.LogError2(objException, "");
            return false;
        }
    }

    /// <summary>
    /// Init1 goes to GetConnection and every other command type goes to PostConnection. If the
    /// chosen connection is null the result is false, and exceptions are logged and turned into
    /// false.
    /// </summary>
    protected override bool SendCommand(
        string strMessage,
        RtspCommandType typeOfCommand)
    {
        try
        {
            if (typeOfCommand == RtspCommandType.Init1)
            {
                if (GetConnection != null &&
                    GetConnection.GetStream() != null)
                {
                    // SendRequest writes the text to the stream of the chosen connection and
                    // returns its success flag.
                    return RtspClientBase3.SendRequest(GetConnection.GetStream(),
                        strMessage, typeOfCommand);
                }
            }
            else
            {
                if (PostConnection != null &&
                    PostConnection.GetStream() != null)
                {
                    return RtspClientBase3.SendRequest(PostConnection.GetStream(),
                        strMessage, typeOfCommand);
                }
            }

            return false;
        }
        catch (Exception objException)
        {
            Logger.LogError2(objException, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// typeOfCommand does not choose the connection: replies always come from the GET stream. The
    /// read ends at HeaderTerminator or after nTimeOut. A null result means no connection or an
    /// exception.
    /// </summary>
    protected override string ReceiveResponse(
        int nTimeOut, RtspCommandType typeOfCommand)
    {
        try
        {
            if (GetConnection != null &&
                GetConnection.GetStream() != null)
            {
                return RtspClientBase3.ReadResponse(
                    GetConnection.GetStream(), HeaderTerminator, nTimeOut,
                    typeOfCommand);
            }
            return null;
        }
        catch (Exception objException)
        {
            Logger.LogError2(objException,
                "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Builds "OPTIONS * RTSP/1.0", which also carries the current SessionId. The text goes through
    /// MessageEncoder.Encode before it is returned, like every request built below.
    /// </summary>
    protected override string BuildOptionsRequest()
    {
        // The Authorization header follows the scheme the camera challenged with, as in DESCRIBE;
        // with NoAuth none is sent. CSeq is post-incremented, so each built request uses up one
        // sequence number even if it is never sent.
        string strAuthorization = "";

        if (Authentication == AuthenticationType.Basic)
        {
            strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
        }
        else if (Authentication == AuthenticationType.DigestNoneQop)
        {
            strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                Password, SessionState.Digest.Realm,
                SessionState.Digest.Nonce, "OPTIONS",
                SessionState.Digest.Username, "");
        }
        else if (Authentication == AuthenticationType.DigestAuthQop)
        {
            // For qop digests the nonce count is stored as text and parsed here. A non-numeric
            // value throws FormatException, which this method does not catch.
            strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                Password, SessionState.Digest.Realm,
                SessionState.Digest.Nonce,
                int.Parse(SessionState.Digest.NonceCount),
                SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                "OPTIONS", SessionState.Digest.Username, "");
        }

        string mess;
        // Only NoAuth leaves the Authorization header out.
        if (Authentication == AuthenticationType.NoAuth)
        {
            mess = String.Format("{0}\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                "OPTIONS * RTSP/1.0",
                SessionState.CSeq++,
                ClientInfo.UserAgent,
                SessionState.SessionId
                );
        }
        else
        {
            mess = String.Format("{0}\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nAuthorization: {4}\r\n\r\n",
                "OPTIONS * RTSP/1.0",
                SessionState.CSeq++,
                ClientInfo.UserAgent,
                SessionState.SessionId,
                strAuthorization
                );
        }
        return MessageEncoder.Encode(mess);
    }


    /// <summary>
    /// Only the status after "RTSP/1.0" is checked. A missing status gives false, and a non-numeric
    /// one throws from Convert.ToInt32 instead of returning.
    /// </summary>
    protected override bool ParseOptionsResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }

        return true;
    }

    protected override string BuildDescribeRequest()
    {
        string strMessage = "";

        if (Authentication == AuthenticationType.NoAuth)
        {
            // The reply is requested as SDP (application/sdp).
            strMessage = String.Format("{0} rtsp://{1}{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nAccept: application/sdp\r\n\r\n",
                "DESCRIBE",
                Host,
                Path,
                SessionState.CSeq++,
                ClientInfo.UserAgent
                );
        }
        else
        {

            string strAuthorization = "";

            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce, "DESCRIBE",
                    SessionState.Digest.Username, "");
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce,
                    int.Parse(SessionState.Digest.NonceCount),
                    SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                    "DESCRIBE", SessionState.Digest.Username, "");
            }

            strMessage = String.Format("{0} rtsp://{1}{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nAccept: application/sdp\r\n\r\n",
                "DESCRIBE",
                Host,
                Path,
                SessionState.CSeq++,
                ClientInfo.UserAgent,
                strAuthorization
                );
        }

        return MessageEncoder.Encode(strMessage);
    }

    /// <summary>
    /// A 401 records the challenged scheme but still returns false. The next BuildDescribeRequest
    /// then carries an Authorization header because Authentication is no longer NoAuth.
    /// </summary>
    protected override bool ParseDescribeResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus != "" && Convert.ToInt32(strStatus) == 401)
        {
            if (strMessage.Contains("Basic"))
            {
                Authentication = AuthenticationType.Basic;
            }
            else
                if (strMessage.Contains("Digest"))
                {
                    Authentication = AuthenticationType.DigestNoneQop;
                    SessionState.Digest = new DigestAuthorization(strMessage,
                        "rtsp://" + Host + Path);
                }

            return false;
        }

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each SETUP asks for RTP over TCP (RTP/AVP/TCP;unicast), so media is requested over the
    /// connection rather than separate UDP ports.
    /// </summary>
    protected override string BuildSetupVideoRequest()
    {
        string strMessage = "";
        string strControl = SessionState.ControlUrl;


        if (Authentication == AuthenticationType.NoAuth)
        {
            strMessage = String.Format(
                "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", "SETUP",
                SessionState.VideoControlUrl == ""
                    ? strControl + (strControl.Substring(strControl.Length - 1) == "/"
                        ? SessionState.VideoControl
                        : "/" + SessionState.VideoControl)
                    : SessionState.VideoControlUrl,
                SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";

            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce, "SETUP",
                    SessionState.Digest.Username, "");
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce,
                    int.Parse(SessionState.Digest.NonceCount),
                    SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                    "SETUP", SessionState.Digest.Username, "");
            }

            // Same URI choice as the NoAuth branch. This video SETUP sends no Session header.
            strMessage = String.Format(
                "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                "SETUP",
                SessionState.VideoControlUrl == ""
                    ? strControl + (strControl.Substring(strControl.Length - 1) == "/"
                        ? SessionState.VideoControl
                        : "/" + SessionState.VideoControl)
                    : SessionState.VideoControlUrl,
                SessionState.CSeq++, ClientInfo.UserAgent,
                strAuthorization);
        }

        return MessageEncoder.Encode(strMessage);
    }

    /// <summary>
    /// Accepts only status 200 on the "RTSP/1.0" line; a non-numeric status throws.
    /// </summary>
    protected override bool ParseSetupVideoResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Audio SETUP differs from video in sending the Session header with SessionState.SessionId.
    /// </summary>
    protected override string BuildSetupAudioRequest()
    {
        int nIndex = Path.IndexOf("?");
        string strURL = string.Empty;
        if (nIndex == -1)
        {
            strURL = Path;
        }
        else
        {
            strURL = Path.Substring(0, nIndex);
        }

        string strControl = SessionState.ControlUrl;
        string strMessage = "";

        if (Authentication == AuthenticationType.NoAuth)
        {
            // The track URI is AudioControlUrl if set, otherwise ControlUrl joined with
            // AudioControl by a single slash. An empty ControlUrl makes Substring throw.
            strMessage = String.Format(
            "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", "SETUP",
            SessionState.AudioControlUrl == ""
                ? strControl + (strControl.Substring(strControl.Length - 1) == "/"
                    ? SessionState.AudioControl
                    : "/" + SessionState.AudioControl)
                : SessionState.AudioControlUrl,
            SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";

            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce, "SETUP",
                    SessionState.Digest.Username, "");
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce,
                    int.Parse(SessionState.Digest.NonceCount),
                    SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                    "SETUP", SessionState.Digest.Username, "");
            }

            // Same URI rule as above, with Authorization placed between User-Agent and Transport.
            strMessage = String.Format(
                "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                "SETUP",
                SessionState.AudioControlUrl == ""
                    ? strControl + (strControl.Substring(strControl.Length - 1) == "/"
                        ? SessionState.AudioControl
                        : "/" + SessionState.AudioControl)
                    : SessionState.AudioControlUrl,
                SessionState.CSeq++, SessionState.SessionId,
                ClientInfo.UserAgent, strAuthorization);
        }

        return MessageEncoder.Encode(strMessage);
    }

    /// <summary>
    /// A missing status gives false and a non-200 status gives false. A non-numeric status is not
    /// caught here.
    /// </summary>
    protected override bool ParseSetupAudioResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Built the same way as the audio SETUP but with MetadataControlUrl and MetadataControl, and
    /// it also sends the current SessionId.
    /// </summary>
    protected override string BuildSetupMetadataRequest()
    {
        int nIndex = Path.IndexOf("?");
        string strURL = string.Empty;
        if (nIndex == -1)
        {
            strURL = Path;
        }
        else
        {
            strURL = Path.Substring(0, nIndex);
        }

        string strControl = SessionState.ControlUrl;
        string strMessage = "";

        if (Authentication == AuthenticationType.NoAuth)
        {
            strMessage = String.Format(
            "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", "SETUP",
            SessionState.MetadataControlUrl == ""
                ? strControl + (strControl.Substring(strControl.Length - 1) == "/"
                    ? SessionState.MetadataControl
                    : "/" + SessionState.MetadataControl)
                : SessionState.MetadataControlUrl,
            SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";

            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce, "SETUP",
                    SessionState.Digest.Username, "");
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce,
                    int.Parse(SessionState.Digest.NonceCount),
                    SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                    "SETUP", SessionState.Digest.Username, "");
            }

            // Same URI rule with an Authorization header added. Digest hashes use "SETUP" as the
            // method.
            strMessage = String.Format(
                "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                "SETUP",
                SessionState.MetadataControlUrl == ""
                    ? strControl + (strControl.Substring(strControl.Length - 1) == "/"
                        ? SessionState.MetadataControl
                        : "/" + SessionState.MetadataControl)
                    : SessionState.MetadataControlUrl,
                SessionState.CSeq++, SessionState.SessionId,
                ClientInfo.UserAgent, strAuthorization);
        }

        return MessageEncoder.Encode(strMessage);
    }

    /// <summary>
    /// Succeeds only on status 200.
    /// </summary>
    protected override bool ParseSetupMetadataResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// PLAY targets the aggregate ControlUrl. "npt=0.000-" asks for play from time zero with no
    /// end.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        string strMessage = "";

        if (Authentication == AuthenticationType.NoAuth)
        {
            strMessage = String.Format("{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nRange: npt=0.000-\r\nSession: {4}\r\n\r\n",
                "PLAY", SessionState.ControlUrl,
                SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
        }
        else
        {

            string strAuthorization = "";

            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce, "PLAY",
                    SessionState.Digest.Username, "");
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce,
                    int.Parse(SessionState.Digest.NonceCount),
                    SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                    "PLAY", SessionState.Digest.Username, "");
            }

            // Header order differs from the NoAuth form only by the inserted Authorization line.
            strMessage = String.Format("{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nRange: npt=0.000-\r\nAuthorization: {4}\r\nSession: {5}\r\n\r\n",
                "PLAY", SessionState.ControlUrl,
                SessionState.CSeq++, ClientInfo.UserAgent,
                strAuthorization, SessionState.SessionId);
        }

        return MessageEncoder.Encode(strMessage);
    }

    /// <summary>
    /// Any status other than 200, or no status at all, gives false.
    /// </summary>
    protected override bool ParsePlayResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// TEARDOWN targets ControlUrl and carries the SessionId to name the session to end. Like every
    /// request it uses up one CSeq number.
    /// </summary>
    protected override string BuildTeardownRequest()
    {
        string strMessage = "";

        if (Authentication == AuthenticationType.NoAuth)
        {
            strMessage = String.Format(
                "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\n\r\n", "TEARDOWN",
                SessionState.ControlUrl, SessionState.CSeq++, ClientInfo.UserAgent,
                SessionState.SessionId);
        }
        else
        {
            string strAuthorization = "";

            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestNoneQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce, "TEARDOWN",
                    SessionState.Digest.Username, "");
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.ComputeDigestAuthQop(UserName,
                    Password, SessionState.Digest.Realm,
                    SessionState.Digest.Nonce,
                    int.Parse(SessionState.Digest.NonceCount),
                    SessionState.Digest.ClientNonce, SessionState.Digest.Qop,
                    "TEARDOWN", SessionState.Digest.Username, "");
            }

            // Digest hashes use "TEARDOWN" as the method.
            strMessage = String.Format(
                "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nSession: {5}\r\n\r\n",
                "TEARDOWN", SessionState.ControlUrl,
                SessionState.CSeq++, ClientInfo.UserAgent, strAuthorization,
                SessionState.SessionId);
        }

        return MessageEncoder.Encode(strMessage);
    }

    /// <summary>
    /// Succeeds only on status 200; a non-numeric status throws from Convert.ToInt32.
    /// </summary>
    protected override bool ParseTeardownResponse(string strMessage)
    {
        string strStatus = StringManipulators.GetFieldValue(strMessage, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strStatus == String.Empty || Convert.ToInt32(strStatus) != 200)
        {
            return false;
        }
        return true;
    }
}
