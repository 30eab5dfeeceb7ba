using System;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using System.Net.Sockets;
using System.IO;

/// <summary>
/// Adds the HTTP tunnel on top of the RTSP client: a GET connection carries the camera's replies
/// and the media stream, and a POST connection carries the commands. Subclasses supply the SDP
/// parser and the packet reading.
/// </summary>
public abstract class RtspTunnelClientBase : RtspClientBase13
{
    #region Поля

    /// <summary>
    /// Объект сокета для GET-запроса.
    /// </summary>
    protected TcpClient GetConnection = null;
    /// <summary>
    /// Объект сокета для POST-запроса.
    /// </summary>
    protected TcpClient DataConnection = null;
    /// <summary>
    /// Строка, описывающая протокол при получении и отсылке команд управления.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    #endregion // Поля

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="serverAddress">Адрес TV-сервера.</param>
    /// <param name="cameraId">Идентификатор камеры.</param>
    /// <param name="streamType">Тип видео-потока.</param>
    /// <param name="cameraAddress">Адрес камеры.</param>
    /// <param name="cameraPort">Порт камеры.</param>
    /// <param name="streamPath">ID потока на камере.</param>
    /// <param name="useDesktopCredentials">Использовать для подключения к камере данные учетной записи с настольного ПК.</param>
    /// <param name="verbose">Флаг. Если установлен, то в лог выводится служебная информация.</param>
    public RtspTunnelClientBase(string serverAddress, string cameraId, RtspStreamType streamType, string cameraAddress, int cameraPort, string streamPath, bool useDesktopCredentials, bool verbose) : base(serverAddress, cameraId, streamType, cameraAddress, cameraPort, streamPath, useDesktopCredentials, verbose)
    { }

    /// <summary>
    /// Закрытие соединения с камерой.
    /// </summary>
    /// <returns>false - неудача, true - успех.</returns>
    public override bool Stop()
    {
        // The base class is stopped first. The socket results are then combined with its result,
        // so one failure makes the whole call return false.
        bool result = base.Stop();

        // Each socket is closed in its own try block, so an error on the GET socket does not stop
        // the POST socket from being closed.
        try
        {
            if (GetConnection != null)
            {
                // A 1 ms timeout keeps Close from waiting on pending send or receive data.
                GetConnection.SendTimeout = 1;
                GetConnection.ReceiveTimeout = 1;
                GetConnection.Close();
                // Setting the field to null makes a repeated Stop skip this block. It also makes
                // SendRequest and ReceiveResponse return false or null.
                GetConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            result = false;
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
            Logger.LogError2(ex, "");
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Открывает соединение с камерой. При успешном открытии 2 TCP-сокета будут созданы
    /// и установлены соединения для отправления команд и получения данных.
    /// </summary>
    protected override bool IsConnected()
    {
        // Any exception during the handshake is logged and reported as false, so callers see only
        // a boolean.
        try
        {
            // The same cookie must go in both the GET and the POST headers, because the camera
            // pairs the two connections by it. A new Guid gives each tunnel its own cookie.
            string SessionCookie = Guid.NewGuid().ToString("N");

            /////////////////////////////////////////////
            // Этап установки GET-соединения.

            GetConnection = SocketFactory.CreateClient(UseTcp, IsMulticast);

            // HttpVersion ends in "HTTP/1.", and the format string appends "1" to make "HTTP/1.1".
            // The Authorization header is left out only when both Host and Path are empty. Then
            // the Base64 argument {6} is still computed but not used.
            string getRequest = string.Format("GET {0} {1}1\r\n" + "x-sessioncookie: {2}\r\n" + "User-Agent: {3}\r\n" + "Host: {4}:{5}\r\n" + "Connection: Keep-Alive\r\n" + "Cache-Control: no-cache\r\n" +
                (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                Password,                                                               // 0: URL
                HttpVersion,                                                            // 1: HTTP/1.
                SessionCookie,                                                          // 2: x-sessioncookie
                ClientInfo.UserAgent,                                                   // 3: User-Agent
                Username,                                                               // 4: Хост камеры
                Port,                                                                   // 5: Порт камеры
                BitConverterHelper.ToBase64Ascii(                                                   // 6: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));

            /////////////////////////////////////////////
            // Этап установки POST-соединения.

            DataConnection = SocketFactory.CreateClient(UseTcp, IsMulticast);

            // Content-Length is set to a fixed large value rather than the length of the request.
            // This keeps the POST body open, so later commands can be written into it.
            string postRequest = string.Format("POST {0} {1}1\r\n" + "Content-Type: application/x-rtsp-tunnelled\r\n" + "x-sessioncookie: {2}\r\n" + "Content-Length: {3}\r\n" + "User-Agent: {4}\r\n" + "Host: {5}\r\n" + "Connection: Keep-Alive\r\n" + "Cache-Control: no-cache\r\n" +
                (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                Password,                                                               // 0: URL
                HttpVersion,                                                            // 1: HTTP/1.
                SessionCookie,                                                          // 2: x-sessioncookie
                "32767 ",// CommandLength                                               // 3: Длина всего POST-запроса.
                ClientInfo.UserAgent,                                                   // 4: User-Agent
                Username,                                                               // 5: Хост камеры
                BitConverterHelper.ToBase64Ascii(                                                   // 6: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));

            /////////////////////////////////////////////

            GetConnection.Connect(Username, Port);

            /////////////////////////////////////////////
            // Отправление GET-запроса.

            Logger.Log("Начинается отправление GET-запроса." + Environment.NewLine + "Запрос: " + getRequest);

            // The GET must be sent and answered before the POST connection is opened.
            if (!SendRequest(getRequest, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            /////////////////////////////////////////////
            // Чтение ответа на GET-запрос.

            string response;

            // The reply is read from the GET socket, because ReceiveResponse reads only from
            // GetConnection.
            if ((response = ReceiveResponse(ReadTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // Обработка ответа на GET-запрос.

            Logger.Log("Принят ответ на GET-запрос." + Environment.NewLine + "Ответ: " + response);

            // The status code is the token after the "HTTP/1." prefix, for example "200" in
            // "HTTP/1.1 200 OK". If the token is not numeric, Convert.ToInt32 throws, and the
            // outer catch returns false.
            string stat = TextParser.GetFieldValue(response, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
            if (stat == string.Empty || Convert.ToInt32(stat) != 200) return false;

            ///////////////////////////////////////////////// Start of the POST connection.

            DataConnection.Connect(Username, Port);

            /////////////////////////////////////////////
            // Отправление POST-запроса.

            Logger.Log("Начинается отправление POST-запроса." + Environment.NewLine + "Запрос: " + postRequest);

            // No reply is read for the POST. Success here means only that the bytes were written.
            if (!SendRequest(postRequest, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }

            /////////////////////////////////////////////

            return true;

        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Отсылает на камеру последовательность байтов по сокету.
    /// </summary>
    /// <param name="request">Последовательность байтов для отправки.</param>
    /// <param name="commandType">Флаг, указывающий, на какое соединение нужно послать байты: GET или POST.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool SendRequest(string request, RtspCommandType commandType)
    {
        // Init1 sends on the GET socket. Every other command type sends on the POST socket.
        try
        {
            if (commandType == RtspCommandType.Init1)
            {
                if (GetConnection != null && GetConnection.GetStream() != null)
                {
                    return RtspClientBase13.SendCommand(GetConnection.GetStream(), request, commandType);
                }
            }
            else
            {
                if (DataConnection != null && DataConnection.GetStream() != null)
                {
                    return RtspClientBase13.SendCommand(DataConnection.GetStream(), request, commandType);
                }
            }

            // Reached when the chosen connection is null, for example after Stop.
            return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Читает с камеры ответ по заданному протоколу.
    /// </summary>
    /// <param name="timeout">Время ожидания ответа.</param>
    /// <param name="commandType">Протокол, по которому проводится чтение: GET или POST. Этот
    /// параметр применим для соединения, установленного с камерой, т.к. в этом
    /// соединении два сокета.</param>
    /// <returns>Строка с ответом от камеры.</returns>
    protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
    {
        // commandType does not choose the socket here. Replies always arrive on the GET
        // connection, and the value is only passed through to ReadResponse.
        try
        {
            if (GetConnection != null && GetConnection.GetStream() != null)
            {
                return RtspClientBase13.ReadResponse(GetConnection.GetStream(), HeaderTerminator, timeout, commandType);
            }

            return null;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Сформировать запрос DESCRIBE.
    /// </summary>
    /// <returns>Текст запроса.</returns>
    protected override string BuildDescribeRequest()
    {
        // Tunnelled RTSP commands are sent on the POST connection as Base64 text. Each build
        // method encodes the whole request, and CSeq++ gives every request a new sequence number.
        string request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" + "CSeq: {2}\r\n" + "User-Agent: {3}\r\n" + "Accept: application/sdp\r\n" + (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path) ? "" : "Authorization: Basic {4}\r\n") + "\r\n",
                Username,                                                               // 0: Хост камеры
                Password,                                                               // 1: URL
                CSeq++,                                                                 // 2: CSeq
                ClientInfo.UserAgent,                                                   // 3: User-Agent
                BitConverterHelper.ToBase64Ascii(                                                   // 4: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));

        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Обработка ответа на команду DESCRIBE.
    /// </summary>
    /// <param name="response">Ответ на команду DESCRIBE.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseDescribeResponse(string response)
    {
        // The token after "RTSP/1.0" is the status code. Anything other than 200 fails. A
        // non-numeric status makes Convert.ToInt32 throw, and that exception is not caught here.
        string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || Convert.ToInt32(status) != 200) return false;

        return true;
    }

    /// <summary>
    /// Сформировать запрос SETUP.
    /// </summary>
    /// <returns>Текст запроса.</returns>
    protected override string BuildSetupVideoRequest()
    {
        // Unlike the other requests, the URL here comes from StreamState.ControlUrl plus the video
        // track id, and no Session header is sent. SETUP for video must come before the session id
        // is known.
        string request = string.Format("SETUP {0}/{1} RTSP/1.0\r\n" + "CSeq: {2}\r\n" + "User-Agent: {3}\r\n" + "Blocksize: 65535\r\n" + "Transport: RTP/AVP/TCP;unicast\r\n" +
            (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path) ? "" : "Authorization: Basic {4}\r\n") + "\r\n",
                StreamState.ControlUrl,                                                 // 0: RTP-URL // url
                StreamState.VideoTrackId,                                               // 1: Track 
                CSeq++,                                                                 // 2: CSeq
                ClientInfo.UserAgent,                                                   // 3: User-Agent
                BitConverterHelper.ToBase64Ascii(                                                   // 4: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));

        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Обработка ответа на команду SETUP.
    /// </summary>
    /// <param name="response">Ответ на команду SETUP.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseSetupVideoResponse(string response)
    {
        // Only the status is checked here. Subclasses parse the transport and session data after
        // this check passes.
        string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || Convert.ToInt32(status) != 200) return false;

        return true;
    }

    /// <summary>
    /// Сформировать запрос SETUP для аудио-потока.
    /// </summary>
    /// <returns>Текст запроса.</returns>
    protected override string BuildSetupAudioRequest()
    {
        // Any query string is cut from the URL before the track id is appended. For example,
        // "/live?x=1" becomes "/live/<AudioTrackId>".
        int indexOfChar = Password.IndexOf("?");
        string url = string.Empty;
        if (indexOfChar == -1) url = Password;
        else url = Password.Substring(0, indexOfChar);

        // This request carries the Session header, so it depends on StreamState.SessionId set by
        // the video SETUP reply.
        string request = string.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\n" + "CSeq: {3}\r\n" + "User-Agent: {4}\r\n" + "Blocksize: 65535\r\n" + "Transport: RTP/AVP/TCP;unicast\r\n" + "Session: {5}\r\n" +
            (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                Username,                                                               // 0: Хост камеры
                url,                                                                    // 1: URL. На всякий случай.
                StreamState.AudioTrackId,                                               // 2: Track.
                CSeq++,                                                                 // 3: CSeq
                ClientInfo.UserAgent,                                                   // 4: User-Agent
                StreamState.SessionId,                                                  // 5: Session ID. (SessionIDValue)
                BitConverterHelper.ToBase64Ascii(                                                   // 6: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));

        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Обработка ответа на команду SETUP для аудио-потока.
    /// </summary>
    /// <param name="response">Ответ на команду SETUP.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseSetupAudioResponse(string response)
    {
        // Only the status is checked here. Subclasses read the audio interleaved channels after
        // this check passes.
        string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || Convert.ToInt32(status) != 200) return false;

        return true;
    }

    /// <summary>
    /// Сформировать запрос PLAY.
    /// </summary>
    /// <returns>Текст запроса.</returns>
    protected override string BuildPlayRequest()
    {
        // PLAY repeats the session id from SETUP. Without it the camera cannot tie the request to
        // the set-up streams.
        string request = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\n" + "CSeq: {2}\r\n" + "User-Agent: {3}\r\n" + "Session: {4}\r\n" + (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path) ? "" : "Authorization: Basic {5}\r\n") + "\r\n",
                Username,                                                               // 0: Хост камеры
                Password,                                                               // 1: URL
                CSeq++,                                                                 // 2: CSeq
                ClientInfo.UserAgent,                                                   // 3: User-Agent
                StreamState.SessionId,                                                  // 4: Session ID
                BitConverterHelper.ToBase64Ascii(                                                   // 5: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));
        
        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Обработка ответа на команду PLAY.
    /// </summary>
    /// <param name="response">Ответ на команду PLAY.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParsePlayResponse(string response)
    {
        // This is the same 200-only rule as for the other replies.
        string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || Convert.ToInt32(status) != 200) return false;

        return true;
    }

    /// <summary>
    /// Сформировать запрос TEARDOWN.
    /// </summary>
    /// <returns>Текст запроса.</returns>
    protected override string BuildTeardownRequest()
    {
        // Unlike the other builders, TEARDOWN always adds the Authorization header, even when Host
        // and Path are both empty.
        string request = string.Format("TEARDOWN rtsp://{0}{1} RTSP/1.0\r\n" + "CSeq: {2}\r\n" + "User-Agent: {3}\r\n" + "Session: {4}\r\n" + "Authorization: Basic {5}\r\n\r\n",
                Username,                                                               // 0: Хост камеры
                Password,                                                               // 1: URL
                CSeq++,                                                                 // 2: CSeq
                ClientInfo.UserAgent,                                                   // 3: User-Agent
                StreamState.SessionId,                                                  // 4: Session ID
                BitConverterHelper.ToBase64Ascii(                                                   // 5: Закодированные логин и пароль или пусто
                string.Format("{0}:{1}", Host, Path)));

        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Обработка ответа на команду TEARDOWN.
    /// </summary>
    /// <param name="response">Ответ на команду TEARDOWN.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseTeardownResponse(string response)
    {
        // This is the same 200-only rule. A non-200 reply makes the call return false.
        string status = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || Convert.ToInt32(status) != 200) return false;

        return true;
    }
}
