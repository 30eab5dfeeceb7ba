/*
 * Builds the RTSP requests for a camera session and carries them over one TCP connection,
 * overriding the hooks of RtspClientBase8. The single TcpClient in Connection carries both
 * requests and replies: Connect opens it, SendCommand and ReceiveResponse pass its stream to the
 * static SendRequest and ReadResponse helpers of the base, and StopSession closes it. Each
 * Build...Request method formats one request from SessionInfo and ClientInfo and advances
 * SessionInfo.CSeq, and each Check...Response method accepts only reply code 200. Within this
 * class, only CheckDescribeResponse changes AuthType and SessionInfo.Challenge, and it does so on
 * a 401 reply. Every later builder reads those two values to choose its Authorization header, so a
 * DESCRIBE reply must have been checked before SETUP, PLAY and TEARDOWN can be built with
 * credentials.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Net;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using Newtonsoft.Json;

/// <summary>
/// Класс TCP-соединения с RTSP-камерой (TRACKID)
/// </summary>
public abstract class TcpRtspClient5 : RtspClientBase8
{
    /// <summary>
    /// Null whenever no connection is open. Connect sets it, and both a failed Connect and
    /// StopSession reset it; SendCommand and ReceiveResponse test for null before touching the
    /// stream.
    /// </summary>
    protected TcpClient Connection;


    /// <summary>
    /// Stores nothing itself: every argument goes unchanged to the base constructor, and no socket
    /// is opened until Connect runs.
    /// </summary>
    public TcpRtspClient5(string a_strLogin, string a_strPassword, RtspStreamType a_StreamType,
           string a_strCameraIP, int a_iCameraIPPort, string a_strCameraFullURI,
           bool a_bEmulateRecordPabel, bool a_bEmulateOSDPabel)
           : base(a_strLogin, a_strPassword, a_StreamType, a_strCameraIP, a_iCameraIPPort,
           a_strCameraFullURI, a_bEmulateRecordPabel, a_bEmulateOSDPabel)
    {
    }

    public override bool StopSession()
    {
        // The base session is stopped first, while the socket is not yet closed, and only then is
        // the TCP connection released.
        bool Result = base.StopSession();

        try
        {
            if (Connection != null)
            {
                // Send and receive timeouts of 1 ms are set before Close, so any further blocking
                // send or receive on this client gives up almost at once.
                Connection.SendTimeout = 1;
                Connection.ReceiveTimeout = 1;
                Connection.Close();
                Connection = null;
            }
        }
        catch (Exception _E)
        {
            Logger.LogError2(_E, "");
            // A failure while closing is logged and reported as false even if the base stop
            // succeeded; in that case Connection keeps its old value, because the assignment to
            // null is skipped.
            return false;
        }


        return Result;
    }

    /// <summary>
    /// Установление TCP-соединения с IP-камерой
    /// </summary>
    /// <returns>True - соединение установлено, иначе - False</returns>
    protected override bool Connect()
    {
        try
        {
            // A client left from an earlier attempt is closed first, so a repeated call releases
            // the old socket before creating a new one.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            // The client comes from SocketFactory with the UseTcp and AllowRedirect settings of
            // the base. Connect then blocks until the camera at Host and Port accepts the
            // connection or the attempt throws.
            Connection = SocketFactory.CreateClient(UseTcp, AllowRedirect);

            Connection.Connect(Host, Port);

            return true;
        }
        catch (Exception _E)
        {
            // On any failure the half-made client is closed and nulled, so callers see the same
            // null state as before the first connection.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            // The full exception text, including its stack, goes into the log after the Russian
            // message line.
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", _E.ToString()));

            return false;
        }
    }

    /// <summary>
    /// Отправка данных по протоколу RTSP 
    /// </summary>
    /// <param name="strMessage">Отправляемое сообщение</param>
    /// <param name="a_eRTSPCmdLocal">Тип отправляемой команды протокола</param>
    /// <returns>True - данные отправлены, иначе - False</returns>
    protected override bool SendCommand(string strMessage, RtspCommandType a_eRTSPCmdLocal)
    {
        // Попытка записи данных в поток
        try
        {
            // Проверка того, что соединение установлено
            if ((Connection != null) && (Connection.GetStream() != null))
            {
                // Writing is delegated to the static SendRequest of the base, which receives the
                // stream and the command type, and its result is returned as is.
                // TcpClient.GetStream throws InvalidOperationException on a client that is not
                // connected, and the catch below turns that into false.
                return RtspClientBase8.SendRequest(Connection.GetStream(), strMessage, a_eRTSPCmdLocal);
            }
            else
            {
                // Without a connection nothing can be sent, and the caller gets false without an
                // exception.
                return false;
            }
        }
        catch (Exception _E)
        {
            // Any exception from the stream or from SendRequest is logged and mapped to false, so
            // send failures reach the caller only as a false result.
            Logger.LogError2(_E, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Чтение данных по протоколу RTSP
    /// </summary>
    /// <param name="a_TimeOut">Таймаут ожидания данных в мс</param>
    /// <param name="a_eRTSPCmdLocal">Тип команды протокола RTSP, данные по которой пришли</param>
    /// <returns>Строка, принятая от камеры</returns>
    protected override string ReceiveResponse(int a_TimeOut, RtspCommandType a_eRTSPCmdLocal)
    {
        try
        {
            // Проверка того, что соединение установлено
            if ((Connection != null) && (Connection.GetStream() != null))
            {
                // The header terminator of the base marks where a reply header ends, and a_TimeOut
                // in milliseconds bounds the wait. The reading itself happens in the static
                // ReadResponse.
                return RtspClientBase8.ReadResponse(Connection.GetStream(), HeaderTerminator, a_TimeOut, a_eRTSPCmdLocal);
            }
            else
            {
                // Null, not an empty string, signals that no reply could be read, both here and in
                // the catch below, so callers must test for null before parsing.
                return null;
            }
        }
        catch (Exception _E)
        {
            Logger.LogError2(_E, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Формирование OPTIONS-запроса
    /// </summary>
    /// <returns>Строка OPTIONS-запроса</returns>
    protected override string BuildOptionsRequest()
    {
        // CSeq is post-incremented: with CSeq 5 the request carries 5 and the field becomes 6, so
        // each built request uses up one number whether or not it is sent. Session and
        // Authorization headers are always written here, whatever AuthType is. The Basic value is
        // the Base64 of ServerUrl and UserName joined by a colon.
        string RTSP_OPTIONS = string.Format("OPTIONS * RTSP/1.0\r\n" +
            "CSeq: {0}\r\n" +
            "User-Agent: {1}\r\n" +
            "Session: {2}\r\n" +
            "Authorization: Basic {3}\r\n\r\n",
            SessionInfo.CSeq++, ClientInfo.UserAgent,
            SessionInfo.SessionId,
            TBase64.Base64Encode(string.Format("{0}:{1}", ServerUrl, UserName)));

        return RTSP_OPTIONS;
    }

    /// <summary>
    /// Разборка ответа камеры на запрос OPTIONS
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос OPTIONS</param>
    /// <returns>True - OPTIONS-запрос выполнен успешно, иначе - False</returns>
    protected override bool CheckOptionsResponse(string a_strResp)
    {
        // The field after the status-line prefix is taken as the reply code. An empty field fails
        // the check. A field that is not a number makes Convert.ToInt32 throw FormatException,
        // which is not caught in this method.
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Status "200 OK"
        if ((REPLY_STATUS == string.Empty) ||
            (Convert.ToInt32(
                REPLY_STATUS) != 200))
            return false;

        return true;
    }

    /// <summary>
    /// Формирование DESCRIBE-запроса
    /// </summary>
    /// <returns>Строка DESCRIBE-запроса</returns>
    protected override string BuildDescribeRequest()
    {
        string RTSP_DESCRIBE = ""; // Запрос RTSP установления соединения с камерой

        if (AuthType == AuthenticationType.None)
        {
            RTSP_DESCRIBE = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Accept: application/sdp\r\n\r\n",
                Host, Path, SessionInfo.CSeq++,
                ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                // The Basic credential is built by the encoder from ServerUrl and UserName.
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed from the Realm and Nonce that CheckDescribeResponse
                // saved, together with the method name. Each request type therefore passes its own
                // name, DESCRIBE here, and gets a different digest. Challenge is set together with
                // this AuthType, so it is present whenever this branch runs.
                strAuthorization = "Digest " + BasicAuthEncoder.DigestWithoutQop(ServerUrl, UserName,
                    SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce,
                    "DESCRIBE", SessionInfo.Challenge.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
                strAuthorization = "";

            // For DigestWithQop the value stays empty, and the header line is written as
            // "Authorization: " with nothing after it. Only DESCRIBE stores the value in
            // SessionInfo.Authorization; the other builders keep it in a local variable.
            SessionInfo.Authorization = strAuthorization;

            // This is the same request as the unauthenticated one, with the Authorization line
            // added. CSeq advances in either branch.
            RTSP_DESCRIBE = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
           "CSeq: {2}\r\n" +
           "User-Agent: {3}\r\n" +
           "Authorization: {4}\r\n" +
           "Accept: application/sdp\r\n\r\n",
           Host, Path, SessionInfo.CSeq++,
           ClientInfo.UserAgent, SessionInfo.Authorization);
        }
        return RTSP_DESCRIBE;

    }

    /// <summary>
    /// Разборка ответа камеры на запрос DESCRIBE
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос DESCRIBE</param>
    /// <returns>True - DESCRIBE-запрос выполнен успешно, иначе - False (необходимо пройти аутентификацию на камере)</returns>
    protected override bool CheckDescribeResponse(string a_strResp)
    {
        // A 401 reply is handled before the 200 test, so the authentication scheme for the next
        // DESCRIBE is chosen from it.
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // "Status: Unauthorized". Error reaction status 401.
        if ((REPLY_STATUS != string.Empty) &&
            (Convert.ToInt32(REPLY_STATUS) == 401))
        {
            // The tests search the whole reply text, headers and body alike, in this order. Any
            // occurrence of "Basic" wins even when Digest is also offered, and "qop" anywhere in
            // the text decides between the two Digest kinds.
            if (a_strResp.Contains("Basic"))
            {
                AuthType = AuthenticationType.Basic;
            }
            else if (a_strResp.Contains("Digest") && !a_strResp.Contains("qop"))
            {
                AuthType = AuthenticationType.DigestWithoutQop;
                SessionInfo.Challenge = new DigestChallenge8(a_strResp, "rtsp://" + Host + Path);
            }
            else if (a_strResp.Contains("Digest") && (a_strResp.Contains("qop")))
            {
                AuthType = AuthenticationType.DigestWithQop;
                // AuthType is switched before the throw, and the exception leaves this method
                // uncaught. Builders that later see this AuthType send an empty Authorization
                // value.
                throw new Exception("На камере используется Digest-аутентификация с полем qop.");
            }
            // Every 401 returns false, including one that names no known scheme; in that case
            // AuthType is left as it was.
            return false;
        }
        else if ((REPLY_STATUS == string.Empty) || // Status "200 OK"
            (Convert.ToInt32(REPLY_STATUS) != 200))
        {
            // Any other code, or no code at all, fails, so only 200 reaches the true branch.
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Формирование SETUP-запроса видео
    /// </summary>
    /// <returns>Строка запроса</returns>
    protected override string BuildSetupVideoRequest()
    {
        string RTSP_SETUP = "";
        // When VideoTrackUrl is empty, the track URL is built from ContentBase. ContentBase must
        // then be non-empty, because its last character is read with Substring(Length - 1), which
        // throws on an empty string.
        string URL_Stream = SessionInfo.ContentBase;

        if (AuthType == AuthenticationType.None)
        {
            RTSP_SETUP = string.Format("SETUP {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "User-Agent: {2}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                (SessionInfo.VideoTrackUrl == "") ?
                URL_Stream + ((URL_Stream.Substring(URL_Stream.Length - 1) == "/") ?
                SessionInfo.VideoTrackName : "/" + SessionInfo.VideoTrackName) :
                SessionInfo.VideoTrackUrl,
                SessionInfo.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                // The credential is chosen as for DESCRIBE, but the digest is computed for the
                // method name SETUP.
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.DigestWithoutQop(ServerUrl, UserName,
                    SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce,
                    "SETUP", SessionInfo.Challenge.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
                strAuthorization = "";

            // In this branch Authorization precedes Transport, and the track URL is chosen exactly
            // as in the unauthenticated branch.
            RTSP_SETUP = string.Format("SETUP {0} RTSP/1.0\r\n" +
            "CSeq: {1}\r\n" +
            "User-Agent: {2}\r\n" +
            "Authorization: {3}\r\n" +
            "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
            (SessionInfo.VideoTrackUrl == "") ?
            URL_Stream + ((URL_Stream.Substring(URL_Stream.Length - 1) == "/") ?
            SessionInfo.VideoTrackName : "/" + SessionInfo.VideoTrackName) :
            SessionInfo.VideoTrackUrl,
            SessionInfo.CSeq++, ClientInfo.UserAgent, strAuthorization);
        }

        return RTSP_SETUP;
    }

    /// <summary>
    /// Разборка ответа камеры на запрос SETUP видео
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос SETUP видео</param>
    /// <returns>True - SETUP-запрос выполнен успешно, иначе - False</returns>
    protected override bool CheckSetupVideoResponse(string a_strResp)
    {
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((REPLY_STATUS == string.Empty) || // Status "200 OK"
            (Convert.ToInt32(REPLY_STATUS) != 200))
        {
            return false;
        }
        else
            return true;
    }

    /// <summary>
    /// Формирование SETUP-запроса аудио
    /// </summary>
    /// <returns>Строка запроса</returns>
    protected override string BuildSetupAudioRequest()
    {
        string URL_Stream = SessionInfo.ContentBase;

        string RTSP_SETUP = ""; 

        if (AuthType == AuthenticationType.None)
        {
            // Audio uses interleaved channels 2 and 3 and, unlike the video SETUP, carries a
            // Session header with SessionInfo.SessionId. The URL is AudioTrackUrl when set;
            // otherwise it is ContentBase and AudioTrackName joined with the same single-slash
            // rule.
            RTSP_SETUP = string.Format("SETUP {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "Session: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                (SessionInfo.AudioTrackUrl == "") ? 
                URL_Stream + ((URL_Stream.Substring(URL_Stream.Length - 1) == "/") ? 
                SessionInfo.AudioTrackName : "/" + SessionInfo.AudioTrackName) : 
                SessionInfo.AudioTrackUrl,
                SessionInfo.CSeq++,
                SessionInfo.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed for SETUP from the saved challenge, as in the video
                // request.
                strAuthorization = "Digest " + BasicAuthEncoder.DigestWithoutQop(ServerUrl, UserName,
                    SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce,
                    "SETUP", SessionInfo.Challenge.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
                strAuthorization = "";

            // The format slots follow the header order: CSeq, Session, User-Agent, then
            // Authorization.
            RTSP_SETUP = string.Format("SETUP {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "Session: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Authorization: {4}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                (SessionInfo.AudioTrackUrl == "") ? URL_Stream + 
                ((URL_Stream.Substring(URL_Stream.Length - 1) == "/") ? 
                SessionInfo.AudioTrackName : "/" + SessionInfo.AudioTrackName) : 
                SessionInfo.AudioTrackUrl,
                SessionInfo.CSeq++, SessionInfo.SessionId, 
                ClientInfo.UserAgent, strAuthorization);
        }

        return RTSP_SETUP;
    }

    /// <summary>
    /// Разборка ответа камеры на запрос SETUP аудио
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос SETUP аудио</param>
    /// <returns>True - SETUP-запрос выполнен успешно, иначе - False</returns>
    protected override bool CheckSetupAudioResponse(string a_strResp)
    {
        // As with the other replies, only code 200 passes, so a camera answering the audio SETUP
        // with 461 makes this return false.
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((REPLY_STATUS == string.Empty) || // Status "200 OK"
            (Convert.ToInt32(REPLY_STATUS) != 200))
        {
            return false;
        }
        else
            return true;
    }
    /// <summary>
    /// Формирование SETUP-запроса META
    /// </summary>
    /// <returns>Строка запроса</returns>
    protected override string BuildSetupMetadataRequest()
    {
        string RTSP_SETUP = "";
        string URL_Stream = SessionInfo.ContentBase;

        if (AuthType == AuthenticationType.None)
        {
            // Metadata uses interleaved channels 4 and 5 and includes the session id. Its URL
            // comes from MetadataTrackUrl, or from ContentBase plus MetadataTrackName when the URL
            // is empty.
            RTSP_SETUP = string.Format("SETUP {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "Session: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n",
                (SessionInfo.MetadataTrackUrl == "") ? 
                URL_Stream + ((URL_Stream.Substring(URL_Stream.Length - 1) == "/") ? 
                SessionInfo.MetadataTrackName : "/" + SessionInfo.MetadataTrackName) : 
                SessionInfo.MetadataTrackUrl,
                SessionInfo.CSeq++, SessionInfo.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is again computed for the method name SETUP.
                strAuthorization = "Digest " + BasicAuthEncoder.DigestWithoutQop(ServerUrl, UserName,
                    SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce,
                    "SETUP", SessionInfo.Challenge.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
                strAuthorization = "";

            // Here the headers run Transport, Session, Authorization, User-Agent. The argument
            // list follows that order, with strAuthorization in slot 3 and the user agent in slot
            // 4.
            RTSP_SETUP = string.Format("SETUP {0} RTSP/1.0\r\n" +
            "CSeq: {1}\r\n" +
            "Transport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n" +
            "Session: {2}\r\n" +
            "Authorization: {3}\r\n" +
            "User-Agent: {4}\r\n\r\n",
                (SessionInfo.MetadataTrackUrl == "") ? URL_Stream +
                ((URL_Stream.Substring(URL_Stream.Length - 1) == "/") ? 
                SessionInfo.MetadataTrackName : "/" + SessionInfo.MetadataTrackName) : 
                SessionInfo.MetadataTrackUrl,
            SessionInfo.CSeq++, SessionInfo.SessionId, strAuthorization, ClientInfo.UserAgent);
        }

        return RTSP_SETUP;
    }

    /// <summary>
    /// Разборка ответа камеры на запрос SETUP META
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос SETUP META</param>
    /// <returns>True - SETUP-запрос выполнен успешно, иначе - False</returns>
    protected override bool CheckSetupMetadataResponse(string a_strResp)
    {
        // A reply with no recognisable code or any code other than 200 leaves the metadata SETUP
        // unconfirmed.
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((REPLY_STATUS == string.Empty) || // Status "200 OK"
            (Convert.ToInt32(REPLY_STATUS) != 200))
        {
            return false;
        }
        else
            return true;
    }

    /// <summary>
    /// Формирование PLAY-запроса
    /// </summary>
    /// <returns>Строка запроса</returns>
    protected override string BuildPlayRequest()
    {
        string RTSP_PLAY = "";

        if (AuthType == AuthenticationType.None)
        {
            // PLAY addresses the aggregate ContentBase rather than a track URL and carries the
            // session id. The Range value npt=0.000- asks for playback from the start with no end
            // point.
            RTSP_PLAY = string.Format("PLAY {0} RTSP/1.0\r\n" +
              "CSeq: {1}\r\n" +
              "User-Agent: {2}\r\n" +
              "Session: {3}\r\n" +
              "Range: npt=0.000-\r\n\r\n",
              SessionInfo.ContentBase, SessionInfo.CSeq++,
              ClientInfo.UserAgent, SessionInfo.SessionId);
        }
        else
        {
            string strAuthorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed for the method name PLAY.
                strAuthorization = "Digest " + BasicAuthEncoder.DigestWithoutQop(ServerUrl, UserName,
                    SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce,
                    "PLAY", SessionInfo.Challenge.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
                strAuthorization = "";

            // The authenticated PLAY carries Authorization and Session but no Range header.
            RTSP_PLAY = string.Format("PLAY {0} RTSP/1.0\r\n" +
               "CSeq: {1}\r\n" +
               "User-Agent: {2}\r\n" +
               "Authorization: {3}\r\n" +
               "Session: {4}\r\n\r\n",
               SessionInfo.ContentBase, SessionInfo.CSeq++,
               ClientInfo.UserAgent, strAuthorization,
               SessionInfo.SessionId);
        }

        return RTSP_PLAY;
    }

    /// <summary>
    /// Разборка ответа камеры на запрос PLAY
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос PLAY</param>
    /// <returns>True - PLAY-запрос выполнен успешно, иначе - False</returns>
    protected override bool CheckPlayResponse(string a_strResp)
    {
        // True only for a reply whose code parses to 200.
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((REPLY_STATUS == string.Empty) || // Status "200 OK"
            (Convert.ToInt32(REPLY_STATUS) != 200))
        {
            return false;
        }
        else
            return true;
    }

    /// <summary>
    /// Формирование TEARDOWN-запроса
    /// </summary>
    /// <returns>Строка запроса</returns>
    protected override string BuildTeardownRequest()
    {
        string RTSP_TEARDOWN = "";

        if (AuthType == AuthenticationType.None)
        {
            // TEARDOWN names the aggregate ContentBase and the session id, so it ends every stream
            // set up under that session.
            RTSP_TEARDOWN = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "User-Agent: {2}\r\n" +
                "Session: {3}\r\n\r\n",
                SessionInfo.ContentBase, SessionInfo.CSeq++,
                ClientInfo.UserAgent, SessionInfo.SessionId);
        }
        else
        {
            string strAuthorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(ServerUrl, UserName);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed for the method name TEARDOWN from the same saved realm
                // and nonce.
                strAuthorization = "Digest " + BasicAuthEncoder.DigestWithoutQop(ServerUrl, UserName,
                    SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce,
                    "TEARDOWN", SessionInfo.Challenge.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
                strAuthorization = "";

            RTSP_TEARDOWN = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
               "CSeq: {1}\r\n" +
               "User-Agent: {2}\r\n" +
               "Authorization: {3}\r\n" +
               "Session: {4}\r\n\r\n",
               SessionInfo.ContentBase, SessionInfo.CSeq++,
               ClientInfo.UserAgent, strAuthorization,
               SessionInfo.SessionId);
        }

        return RTSP_TEARDOWN;
    }

    /// <summary>
    /// Разборка ответа камеры на запрос TEARDOWN
    /// </summary>
    /// <param name="a_strResp">Строка ответа камеры на запрос TEARDOWN</param>
    /// <returns>True - TEARDOWN-запрос выполнен успешно, иначе - False</returns>
    protected override bool CheckTeardownResponse(string a_strResp)
    {
        // An empty code or any value other than 200 yields false, and a non-numeric code throws
        // FormatException out of this method.
        string REPLY_STATUS = TConvert.GetFieldValue(a_strResp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((REPLY_STATUS == string.Empty) || // Status "200 OK"
            (Convert.ToInt32(REPLY_STATUS) != 200))
        {
            return false;
        }
        else
            return true;
    }
}
