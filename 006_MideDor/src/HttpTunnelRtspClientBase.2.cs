/*
 * Carries RTSP over an HTTP tunnel made of two TCP connections. A GET connection receives the
 * camera's replies, and a POST connection carries the commands. IsTransportReady opens both and
 * pairs them with a shared x-sessioncookie, and it must succeed before any RTSP command is sent.
 * Each Build*Request method formats an RTSP request, uses MaxRetries as the CSeq and increments
 * it, and returns the whole request passed through Base64Encoder.Encode. SendRequest sends Init1
 * on the GET connection and every other type on the POST connection, while ReceiveResponse always
 * reads from GET. Each Parse*Response accepts a reply only when the status after "RTSP/1.0" is
 * 200.
 */
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// <para>Реализует функции для работы с RTSP и подобных ему протоколов в виде http-запросов RTP-пакетами в заголовках.
/// Потокоблокируемый класс.</para>
/// </summary>
public abstract class HttpTunnelRtspClientBase : RtspSessionBase
{
    /// <summary>
    /// TCP-клиент для посылки GET-запроса.
    /// </summary>
    protected TcpClient ReceiveConnection;
    /// <summary>
    /// TCP-клиент для посылки POST-запроса.
    /// </summary>
    protected TcpClient DataConnection;

    /// <summary>
    /// Версия протокола.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    /// <summary>
    /// Создает новый объект класса.
    /// </summary>
    /// <param name="name"><inheritdoc/></param>
    /// <param name="url"><inheritdoc/></param>
    /// <param name="type"><inheritdoc/></param>
    /// <param name="ip"><inheritdoc/></param>
    /// <param name="port"><inheritdoc/></param>
    /// <param name="absUri"><inheritdoc/></param>
    /// <param name="startTimeStamps"> <inheritdoc cref="RtspSessionBase"/> </param>
    /// <param name="transportMask"> <inheritdoc cref="RtspSessionBase"/> </param>
    public HttpTunnelRtspClientBase(string name, string url, RtspStreamType type, string ip, int port, string absUri,
        bool startTimeStamps, bool transportMask)
        : base(name, url, type, ip, port, absUri, startTimeStamps, transportMask)
    {
    }

    /// <inheritdoc/>
    public override bool Disconnect()
    {
        // The base result is combined with both closes. A failure on either connection turns the
        // result false but does not stop the other from being closed.
        bool res = base.Disconnect();

        try
        {
            if (ReceiveConnection != null)
            {
                ReceiveConnection.SendTimeout = 1;
                ReceiveConnection.ReceiveTimeout = 1;
                // The field is nulled after closing, so a repeated Disconnect skips this
                // connection, and SendRequest and ReceiveResponse return false or null instead of
                // using a closed client.
                ReceiveConnection.Close();
                ReceiveConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            res = false;
        }

        try
        {
            if (DataConnection != null)
            {
                DataConnection.SendTimeout = 1;
                DataConnection.ReceiveTimeout = 1;
                DataConnection.Close();
                DataConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            res = false;
        }

        return res;
    }

    /// <summary>
    /// Скрывает данные авторизации в запросе перед записью в журнал.
    /// </summary>
    private static string HideCredentials(string request)
    {
        // Replaces everything after "Authorization: Basic " up to the end of that line, so
        // "Authorization: Basic abc123" is logged as "Authorization: Basic ***". Only Basic
        // headers are masked.
        return Regex.Replace(request, @"Authorization: Basic [^\r\n]*", "Authorization: Basic ***");
    }

    /// <inheritdoc/>
    protected override bool IsTransportReady()
    {
        try
        {
            // The same value goes into x-sessioncookie on both GET and POST, and that shared
            // cookie is what pairs the two connections. A new Guid gives each tunnel its own cookie.
            string sessionId = Guid.NewGuid().ToString("N");
            // Both clients are created before either connects, so a failure part-way can leave a
            // created but unconnected client in the field until Disconnect.
            ReceiveConnection = SocketFactory.CreateClient(UseTcpTransport, KeepAlive);
            // HttpVersion "HTTP/1." followed by the literal "1" gives "HTTP/1.1", and UserName is
            // the request target. The Authorization line is added only when VideoControlUrl or
            // AudioControlUrl is non-empty, and its value is the encoding of
            // "VideoControlUrl:AudioControlUrl". Without that line the format has no {6}, and
            // String.Format ignores the extra argument.
            string getRequest = String.Format("GET {0} {1}1" + "\r\n" +
                                                    "x-sessioncookie: {2}" + "\r\n" +
                                                    "User-Agent: {3}" + "\r\n" +
                                                    "Host: {4}:{5}" + "\r\n" +
                                                    "Connection: Keep-Alive" + "\r\n" +
                                                    "Cache-Control: no-cache" + "\r\n" +
                                                    (String.IsNullOrEmpty(VideoControlUrl) && String.IsNullOrEmpty(AudioControlUrl) ? "" : "Authorization: Basic {6}" + "\r\n") +
                                                    "\r\n"
                                                    ,
                                                    UserName, HttpVersion, sessionId, ClientInfo.UserAgent, Host, Port,
                                                     Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));

            DataConnection = SocketFactory.CreateClient(UseTcpTransport, KeepAlive);
            // Content-Length is passed as the fixed text "32767 " rather than computed, because
            // the commands written later on this connection make up the body. Unlike the GET
            // request, this Host header carries no port.
            string postRequest = String.Format("POST {0} {1}1" + "\r\n" +
                                                    "Content-Type: application/x-rtsp-tunnelled" + "\r\n" +
                                                    "x-sessioncookie: {2}" + "\r\n" +
                                                    "Content-Length: {3}" + "\r\n" +
                                                    "User-Agent: {4}" + "\r\n" +
                                                    "Host: {5}" + "\r\n" +
                                                    "Connection: Keep-Alive" + "\r\n" +
                                                    "Cache-Control: no-cache" + "\r\n" +
                                                    (String.IsNullOrEmpty(VideoControlUrl) && String.IsNullOrEmpty(AudioControlUrl) ? "" : "Authorization: Basic {6}" + "\r\n") +
                                                    "\r\n"
                                                    ,
                                                    UserName, HttpVersion, sessionId, "32767 ", ClientInfo.UserAgent,
                                                    Host, Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));

            // The GET side is connected and must answer before the POST side is even connected, so
            // a rejected GET never opens the second socket.
            ReceiveConnection.Connect(Host, Port);
            Logger.Log("Начинается отправление GET-запроса." + Environment.NewLine + "Запрос: " + HideCredentials(getRequest));
            if (!SendRequest(getRequest, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }
            string reply;
            if ((reply = ReceiveResponse(ReadTimeoutMs, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            Logger.Log("Принят ответ на GET-запрос." + Environment.NewLine + "Ответ: " + reply);
            // Takes the status code that follows the version prefix. An empty result or any code
            // other than 200 fails, and a non-numeric value makes Convert.ToInt32 throw, which the
            // catch below turns into false.
            string res = HeaderParser.GetFieldValue(reply, HttpVersion, new[] { ' ' }, new[] { ' ' });
            if (res == String.Empty || Convert.ToInt32(res) != 200)
            {
                return false;
            }
            DataConnection.Connect(Host, Port);
            Logger.Log("Начинается отправление POST-запроса." + Environment.NewLine + "Запрос: " + HideCredentials(postRequest));
            if (!SendRequest(postRequest, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            // No reply is read for the POST request; success means only that it was sent, since
            // replies arrive on the GET connection.
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <inheritdoc/>
    protected override bool SendRequest(string request, RtspCommandType reqType)
    {
        try
        {
            // Only Init1 goes over the GET connection; Init2 and every RTSP command go over the
            // POST connection.
            if (reqType == RtspCommandType.Init1)
            {
                if (ReceiveConnection != null && ReceiveConnection.GetStream() != null)
                {
                    return RtspSessionBase.SendCommand(ReceiveConnection.GetStream(), request, reqType);
                }
            }
            else
            {
                if (DataConnection != null && DataConnection.GetStream() != null)
                {
                    return RtspSessionBase.SendCommand(DataConnection.GetStream(), request, reqType);
                }
            }
            // Also reached when the chosen connection is null, that is, before IsTransportReady or
            // after Disconnect.
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }


    /// <inheritdoc/>
    protected override string ReceiveResponse(int timeout, RtspCommandType reqType)
    {
        try
        {
            // The reply is always read from the GET connection whatever reqType is, up to
            // HeaderTerminator.
            if (ReceiveConnection != null && ReceiveConnection.GetStream() != null)
            {
                return RtspSessionBase.ReadResponse(ReceiveConnection.GetStream(), HeaderTerminator, timeout, reqType);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <inheritdoc/>
    protected override string BuildDescribeRequest()
    {
        string describeRequest = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0" + "\r\n" +
                                    "CSeq: {2}" + "\r\n" +
                                    "User-Agent: {3}" + "\r\n" +
                                    "Accept: application/sdp" + "\r\n" +
                                    (String.IsNullOrEmpty(VideoControlUrl) && String.IsNullOrEmpty(AudioControlUrl) ? "" : "Authorization: Basic {4}" + "\r\n") +
                                    "\r\n"
                                    ,
                                    Host, UserName, MaxRetries++, ClientInfo.UserAgent,
                                     Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));
        // The whole request text is encoded before it is returned, and SendRequest writes it to
        // the POST connection.
        return Base64Encoder.Encode(describeRequest);
    }

    /// <inheritdoc/>
    protected override bool ParseDescribeResponse(string answerdescribe)
    {
        // There is no try here, so a non-numeric status makes Convert.ToInt32 throw to the caller
        // instead of returning false.
        string res = HeaderParser.GetFieldValue(answerdescribe, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (res == String.Empty || Convert.ToInt32(res) != 200)
        {
            return false;
        }
        return true;
    }

    /// <inheritdoc/>
    protected override string BuildSetupVideoRequest()
    {
        // The URL is StreamConfigValue.Encoding, then "/", then StreamConfigValue.Path. Unlike the
        // second SETUP and PLAY, this request sends no Session header.
        string requestSetupAudio = String.Format("SETUP {0}/{1} RTSP/1.0" + "\r\n" +
                                        "CSeq: {2}" + "\r\n" +
                                        "User-Agent: {3}" + "\r\n" +
                                        "Blocksize: 65535" + "\r\n" +
                                        "Transport: RTP/AVP/TCP;unicast" + "\r\n" +
                                        (String.IsNullOrEmpty(VideoControlUrl) && String.IsNullOrEmpty(AudioControlUrl) ? "" : "Authorization: Basic {4}" + "\r\n") +
                                        "\r\n"
                                        ,
                                        StreamConfigValue.Encoding, StreamConfigValue.Path, MaxRetries++, ClientInfo.UserAgent,
                                        Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));
        return Base64Encoder.Encode(requestSetupAudio);
    }

    /// <inheritdoc/>
    protected override bool ParseSetupVideoResponse(string answersetupAudio)
    {
        string res = HeaderParser.GetFieldValue(answersetupAudio, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (res == String.Empty || Convert.ToInt32(res) != 200)
        {
            return false;
        }

        return true;
    }

    /// <inheritdoc/>
    protected override string BuildSetupAudioRequest()
    {
        //отрезаем имя потока и присоединяем к основному URL
        int ind = UserName.IndexOf("?");
        string cont;
        if (ind == -1)
        {
            cont = UserName;
        }
        else
        {
            cont = UserName.Substring(0, ind);
        }

        // The Session header takes StreamConfigValue.Boundary, which the parser must already hold
        // from the earlier replies.
        string requestSetupVideo = String.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0" + "\r\n" +
                                        "CSeq: {3}" + "\r\n" +
                                        "User-Agent: {4}" + "\r\n" +
                                        "Blocksize: 65535" + "\r\n" +
                                        "Transport: RTP/AVP/TCP;unicast" + "\r\n" +
                                        "Session: {5}" + "\r\n" +
                                        (String.IsNullOrEmpty(VideoControlUrl) && String.IsNullOrEmpty(AudioControlUrl) ? "" : "Authorization: Basic {6}" + "\r\n") +
                                        "\r\n"
                                        ,
                                        Host, cont, StreamConfigValue.Query, MaxRetries++,
                                        ClientInfo.UserAgent, StreamConfigValue.Boundary, Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));
        return Base64Encoder.Encode(requestSetupVideo);
    }

    /// <inheritdoc/>
    protected override bool ParseSetupAudioResponse(string answersetupVideo)
    {
        string res = HeaderParser.GetFieldValue(answersetupVideo, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (res == String.Empty || Convert.ToInt32(res) != 200)
        {

            return false;
        }

        return true;
    }

    /// <inheritdoc/>
    protected override string BuildPlayRequest()
    {
        // PLAY uses the full UserName, query included, unlike the cut-down path in
        // BuildSetupAudioRequest.
        string requestPlay = String.Format("PLAY rtsp://{0}{1} RTSP/1.0" + "\r\n" +
                                 "CSeq: {2}" + "\r\n" +
                                 "User-Agent: {3}" + "\r\n" +
                                 "Session: {4}" + "\r\n" +
                                  (String.IsNullOrEmpty(VideoControlUrl) && String.IsNullOrEmpty(AudioControlUrl) ? "" : "Authorization: Basic {5}" + "\r\n") +
                                  "\r\n"
                                 ,
                                 Host, UserName, MaxRetries++, ClientInfo.UserAgent,
                                 StreamConfigValue.Boundary, Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));
        return Base64Encoder.Encode(requestPlay);
    }

    /// <inheritdoc/>
    protected override bool ParsePlayResponse(string answerplay)
    {
        string res = HeaderParser.GetFieldValue(answerplay, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (res == String.Empty || Convert.ToInt32(res) != 200)
        {
            return false;
        }

        return true;
    }

    /// <inheritdoc/>
    protected override string BuildTeardownRequest()
    {
        // Here the Authorization line is always present. When both values are empty, it carries
        // the encoding of ":".
        string requestTeardown = String.Format("TEARDOWN rtsp://{0}{1} RTSP/1.0" + "\r\n" +
                                 "CSeq: {2}" + "\r\n" +
                                 "User-Agent: {3}" + "\r\n" +
                                 "Session: {4}" + "\r\n" +
                                 "Authorization: Basic {5}" + "\r\n" +
                                 "\r\n"
                                 ,
                                 Host, UserName, MaxRetries++, ClientInfo.UserAgent,
                                 StreamConfigValue.Boundary, Base64Encoder.Encode(String.Format("{0}:{1}", VideoControlUrl, AudioControlUrl)));
        return Base64Encoder.Encode(requestTeardown);
    }

    /// <inheritdoc/>
    protected override bool ParseTeardownResponse(string answerteardown)
    {
        // The same status-200 check as the other parse methods; a non-numeric status throws to the
        // caller.
        string res = HeaderParser.GetFieldValue(answerteardown, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (res == String.Empty || Convert.ToInt32(res) != 200)
        {
            return false;
        }
        return true;
    }
}
