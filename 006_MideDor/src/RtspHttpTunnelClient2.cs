/*
 * Runs RTSP through an HTTP tunnel made of two TCP connections to the same host and port: a GET
 * connection that carries every reply read by ReceiveResponse, and a POST connection that carries
 * every request after the first. OpenConnection opens the GET connection first and requires HTTP
 * 200 before it opens the POST one; both share one random session cookie. Each Build*Request
 * method formats an RTSP request, takes its CSeq from RetryCount and returns the text
 * Base64-encoded for the POST channel. Each Parse*Response method accepts only an RTSP/1.0 200
 * status and leaves SDP and session parsing to subclasses. Stop closes both connections after the
 * base shutdown.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.Config;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;

/// <summary>
/// Расширение реализации RTSP 1.0 для поддержки туннелирования TCP через HTTP (использование штатного прокси http://tools.ietf.org/html/draft-ietf-mmusic-rtsp-tcp-00).
/// </summary>
public abstract class RtspHttpTunnelClient2 : RTSPScheme
{
    /// <summary> GET-клиент </summary>
    protected System.Net.Sockets.TcpClient _gettcpClient = null;
    /// <summary> POST-клиент </summary>
    protected System.Net.Sockets.TcpClient PostSocket = null;
    /// <summary> Версия сервера </summary>
    protected string HttpVersionPrefix = "HTTP/1.";

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="host">Хост камеры</param>
    /// <param name="port">Порт камеры</param>
    public RtspHttpTunnelClient2(string host, string port, RtspStreamType streamType, string cameraHost, int cameraPort, string cameraRequest, bool useNat, bool LoadDataWithReceivePCM) :
        base(host, port, streamType, cameraHost, cameraPort, cameraRequest, useNat, LoadDataWithReceivePCM)
    {
    }

    /// <summary>
    /// Отключиться от камеры
    /// </summary>
    /// <returns>Возвращает статус операции</returns>
    public override bool Stop()
    {
        // base.Stop runs first, while both connections are still open. Its result seeds the return
        // value, and a failure closing either socket below turns that value to false.
        var result = base.Stop();
        try
        {
            if (_gettcpClient != null)
            {
                // Timeouts are cut to 1 ms just before Close. Clearing the reference afterwards
                // makes later SendRequest and ReceiveResponse calls see null and return false or
                // null.
                _gettcpClient.SendTimeout = 1;
                _gettcpClient.ReceiveTimeout = 1;
                _gettcpClient.Close();
                _gettcpClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            result = false;
        }

        // This is a separate try block, so an exception while closing the GET connection still
        // lets the POST connection be closed.
        try
        {
            if (PostSocket != null)
            {
                PostSocket.SendTimeout = 1;
                PostSocket.ReceiveTimeout = 1;
                PostSocket.Close();
                PostSocket = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            result = false;
        }

        return result;
    }

    #region Низкоуровневый обмен сообщениями

    /// <summary>
    /// Инициализация соединения с камерой (HTTP)
    /// </summary>
    /// <returns>Статус операции</returns>
    protected override bool OpenConnection()
    {
        // The cookie pass is a new GUID in N format (32 hex digits, no dashes). It goes into both
        // the GET and POST headers, which is how the server pairs the two connections.
        try
        {
            //инициализация соединения Get
            string pass = Guid.NewGuid().ToString("N");
            _gettcpClient = SocketFactory.CreateClient(useTcp, keepAlive);
            // The "{1}1" part yields "HTTP/1.1" from HttpVersionPrefix. The request target comes
            // from password, and the Host header comes from userName and Port. Authorization is
            // left out only when both cameraAddress and cameraPath are empty; otherwise it is
            // Base64 of "cameraAddress:cameraPath", so "a" and "" still send the encoding of "a:".
            string Getsend = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" +
                                (string.IsNullOrEmpty(cameraAddress) && string.IsNullOrEmpty(cameraPath) ? "" : "Authorization: Basic {6}\r\n") +
                                "\r\n",
                                           password, HttpVersionPrefix, pass, ClientInfo.UserAgent, userName, Port,
                                           BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                      cameraAddress,
                                                                      cameraPath)));
            //инициализация соединения Post
            PostSocket = SocketFactory.CreateClient(useTcp, keepAlive);
            // The POST header carries the same cookie, the tunnelled content type and a fixed
            // Content-Length of 32767. Its Host header has no port, unlike the GET one. It is only
            // built here and is sent after the GET exchange succeeds.
            string Postsend = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" +
                                            (string.IsNullOrEmpty(cameraAddress) && string.IsNullOrEmpty(cameraPath) ? "" : "Authorization: Basic {6}\r\n") +
                                            "\r\n",
                                           password, HttpVersionPrefix, pass, "32767 ", ClientInfo.UserAgent, userName,
                                           BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                      cameraAddress,
                                                                      cameraPath)));


            // The GET connection is connected and answered before the POST connection is even
            // opened. A failed GET therefore leaves PostSocket created but not connected.
            _gettcpClient.Connect(userName, Port);
            // The request is logged with its Authorization value masked by HideAuthorization.
            Logger.Log("Начинается отправление GET-запроса." + Environment.NewLine + "Запрос: " + HideAuthorization(Getsend));
            if (!SendRequest(Getsend, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            //получаем результат
            string result;
            // The reply is read from the GET connection; null means the read failed or threw.
            if ((result = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            Logger.Log("Принят ответ на GET-запрос." + Environment.NewLine + "Ответ: " + result);

            // The status code is taken from the status line after the HTTP/1. prefix. An empty
            // result fails, and non-numeric text makes Convert.ToInt32 throw FormatException,
            // which the catch below turns into false.
            string code = TextParser.GetFieldValue(result, HttpVersionPrefix, new[] { ' ' }, new[] { ' ' });
            //если функция выполнена неверно или результат-код неверный
            if (code == string.Empty || Convert.ToInt32(code) != 200)
            {
                return false;
            }

            // No reply to the POST request is read. The connection stays open for the RTSP
            // requests that follow, and their replies arrive on the GET connection.
            PostSocket.Connect(userName, Port);
            Logger.Log("Начинается отправление POST-запроса." + Environment.NewLine + "Запрос: " + HideAuthorization(Postsend));
            if (!SendRequest(Postsend, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }

        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }

        // True means both connections are open and the GET request was answered with 200.
        return true;
    }

    /// <summary>
    /// Скрывает данные авторизации в запросе перед записью в журнал
    /// </summary>
    private static string HideAuthorization(string request)
    {
        // Every line's text after "Authorization: Basic " up to the line end becomes ***. The log
        // keeps the header but not the encoded credentials.
        return Regex.Replace(request, @"Authorization: Basic [^\r\n]*", "Authorization: Basic ***");
    }

    /// <summary>
    /// Посылка запроса серверу (RTSP)
    /// </summary>
    /// <param name="command">Запрос камере в формате RTSP</param>
    /// <param name="command_type">Тип запроса</param>
    /// <returns>Возвращает статус операции</returns>
    protected override bool SendRequest(string command, RtspCommandType command_type)
    {
        try
        {
            //при обмене INIT нужно обмениваться сообщениями из 2-х потоков
            if (command_type == RtspCommandType.Init1)
            {
                if (_gettcpClient != null &&
                    _gettcpClient.GetStream() != null)
                {
                    return WriteRequest(_gettcpClient.GetStream(), command, command_type);
                }
            }
            else
            {
                if (PostSocket != null &&
                    PostSocket.GetStream() != null)
                {
                    return WriteRequest(PostSocket.GetStream(), command, command_type);
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex,
                               "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Прием ответа RTSP-камеры (RTSP)
    /// </summary>
    /// <param name="recvLenghBuff">Количество байт, которое нужно прочитать из сокета</param>
    /// <param name="command_type">Вид команды RTSP</param>
    protected override string ReceiveResponse(int recvLenghBuff, RtspCommandType command_type)
    {
        try
        {
            if (_gettcpClient != null &&
                _gettcpClient.GetStream() != null)
            {
                // Replies are always read from the GET connection, whatever command_type is.
                // HeaderTerminator marks the end of the reply headers, and recvLenghBuff is passed
                // on as the read size.
                return ReadResponse(_gettcpClient.GetStream(), HeaderTerminator, recvLenghBuff, command_type);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex,
                               "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }
    #endregion

    #region Реализация обменов с сервером RTSP Describe/SetUp/Play/Pause/TearDown

    /// <summary>
    /// Послать запрос Describe (RTSP)
    /// </summary>
    /// <returns>Запрос Describe в формате RTSP</returns>
    protected override string BuildDescribeRequest()
    {
        string requestStr = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n" +
                                          (string.IsNullOrEmpty(cameraAddress) && string.IsNullOrEmpty(cameraPath) ? "" : "Authorization: Basic {4}\r\n") +
                                          "\r\n",
                                          userName, password, RetryCount++, ClientInfo.UserAgent,
                                          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                     cameraAddress,
                                                                     cameraPath)));
        // The whole request is Base64-encoded before it is returned, for sending on the POST
        // channel, while replies are read back as plain text.
        return BitConverterHelper.ToBase64Ascii(requestStr);
    }

    /// <summary>
    /// Проверка результата выполнения Describe (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseDescribeResponse(string stringResult)
    {
        // An empty status field or any code other than 200 fails. Non-numeric text throws
        // FormatException, which is not caught here and reaches the caller. Subclasses call this
        // first and parse the SDP only when it returns true.
        string code = TextParser.GetFieldValue(stringResult, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        //если функция выполнена неверно или результат-код неверный
        if (code == string.Empty || Convert.ToInt32(code) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Послать запрос Setup (RTSP)
    /// </summary>
    /// <returns>Запрос Setup в формате RTSP</returns>
    protected override string BuildSetupVideoRequest()
    {
        string requestStr = string.Format("SETUP {0}/{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\n" +
                                          (string.IsNullOrEmpty(cameraAddress) && string.IsNullOrEmpty(cameraPath) ? "" : "Authorization: Basic {4}\r\n") +
                                          "\r\n", sessionState.ControlUrl, sessionState.VideoTrackId,
                                          RetryCount++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                                        cameraAddress,
                                                                                        cameraPath)));
        return BitConverterHelper.ToBase64Ascii(requestStr);
    }

    /// <summary>
    /// Проверка результата выполнения Setup (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseSetupVideoResponse(string stringResult)
    {
        // The same 200-only check as for DESCRIBE. Subclasses read session data from this reply
        // only after it passes.
        string code = TextParser.GetFieldValue(stringResult, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        //если функция выполнена неверно или результат-код неверный
        if (code == string.Empty || Convert.ToInt32(code) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Послать запрос Setup (только для аудио) (RTSP)
    /// </summary>
    /// <returns>Запрос Setup в формате RTSP</returns>
    protected override string BuildSetupAudioRequest()
    {
        // Any query part is cut from password, so "/live?res=hd" becomes "/live". A path without
        // "?" is used unchanged.
        int index = password.IndexOf("?");
        string new_path = string.Empty;
        if (index == -1)
        {
            new_path = password;
        }
        else
        {
            new_path = password.Substring(0, index);
        }

        // Unlike the video SETUP, this one includes a Session header with sessionState.SessionId,
        // so it joins the session already recorded in sessionState. The track comes from
        // AudioTrackId.
        string requestStr = string.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\nSession: {5}\r\n" +
                                          (string.IsNullOrEmpty(cameraAddress) && string.IsNullOrEmpty(cameraPath) ? "" : "Authorization: Basic {6}\r\n") +
                                          "\r\n",
                                          userName, new_path, sessionState.AudioTrackId, RetryCount++,
                                          ClientInfo.UserAgent, sessionState.SessionId,
                                          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                     cameraAddress,
                                                                     cameraPath)));
        return BitConverterHelper.ToBase64Ascii(requestStr);
    }

    /// <summary>
    /// Проверка результата выполнения Setup (только аудио) (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseSetupAudioResponse(string stringResult)
    {
        // The same 200-only check applies. Subclasses then parse the transport header of the audio
        // reply.
        string code = TextParser.GetFieldValue(stringResult, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        //если функция выполнена неверно или результат-код неверный
        if (code == string.Empty || Convert.ToInt32(code) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Послать запрос Play (RTSP)
    /// </summary>
    /// <returns>Запрос Play в формате RTSP</returns>
    protected override string BuildPlayRequest()
    {
        // PLAY uses the same target as DESCRIBE and names the session through
        // sessionState.SessionId.
        string requestStr = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\n" +
                                          (string.IsNullOrEmpty(cameraAddress) && string.IsNullOrEmpty(cameraPath) ? "" : "Authorization: Basic {5}\r\n") +
                                          "\r\n",
                                          userName, password, RetryCount++,
                                          ClientInfo.UserAgent, sessionState.SessionId,
                                          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                     cameraAddress,
                                                                     cameraPath)));
        return BitConverterHelper.ToBase64Ascii(requestStr);
    }

    /// <summary>
    /// Проверка результата выполнения Play (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParsePlayResponse(string stringResult)
    {
        // An empty status field or any code other than 200 fails; non-numeric text throws to the
        // caller.
        string code = TextParser.GetFieldValue(stringResult, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        //если функция выполнена неверно или результат-код неверный
        if (code == string.Empty || Convert.ToInt32(code) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Послать запрос TearDown (RTSP)
    /// </summary>
    /// <returns>Запрос TearDown в формате RTSP</returns>
    protected override string BuildTeardownRequest()
    {
        // Unlike the other requests, TEARDOWN always carries Authorization. With both
        // cameraAddress and cameraPath empty, it sends the encoding of ":".
        string requestStr = string.Format("TEARDOWN rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\nAuthorization: Basic {5}\r\n\r\n",
                                          userName, password, RetryCount++,
                                          ClientInfo.UserAgent, sessionState.SessionId,
                                          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                                                                     cameraAddress,
                                                                     cameraPath)));
        return BitConverterHelper.ToBase64Ascii(requestStr);
    }

    /// <summary>
    /// Проверка результата выполнения TearDown (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseTeardownResponse(string stringResult)
    {
        // The same 200-only status check is used for the TEARDOWN reply.
        string code = TextParser.GetFieldValue(stringResult, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        //если функция выполнена неверно или результат-код неверный
        if (code == string.Empty || Convert.ToInt32(code) != 200)
        {
            return false;
        }
        return true;
    }
    #endregion
}
