using System;
using System.Net.Sockets;
using MideDor.DevCon.EasyN.Basic;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Класс для для работы потока по протоколу RTSP и RTP поверх TCP.
/// </summary>
public abstract class RtspClientBase15 : RtspSessionBase4
{
    /// <summary>
    /// Соединение по TCP.
    /// </summary>
    protected TcpClient Connection3;

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="ip">IP адрес.</param>
    /// <param name="port">Номер порта.</param>
    /// <param name="streamType">Метод передачи данных.</param>
    /// <param name="path">Путь до видеопотока.</param>
    /// <param name="login">Логин.</param>
    /// <param name="password">Пароль</param>
    /// <param name="useUDP">Использовать UDP? Иначе получаем данные через RTSP по протоколу RTSP через TCP.</param>
    /// <param name="useRTCP">Использовать ли RTCP?</param>
    public RtspClientBase15(string ip, string port, RtspStreamType streamType, string path, int login, string password, bool useUDP, bool useRTCP)
        : base(ip, port, streamType, path, login, password, useUDP, useRTCP)
    {
    }

    /// <summary>
    /// Разорвать соединение.
    /// </summary>
    /// <returns>Результат выполнения.</returns>
    public override bool Stop()
    {
        // The base session is stopped first, so its own shutdown can still use the open
        // connection; its result is returned only if closing the socket succeeds.
        bool retVal = base.Stop();

        try
        {
            if (Connection3 != null)
            {
                // Timeouts of one millisecond keep a pending send or receive from holding up
                // Close.
                Connection3.SendTimeout = 1;
                Connection3.ReceiveTimeout = 1;

                // Connection3 is nulled after Close, so a second Stop or a later SendRequest or
                // ReceiveResponse sees no connection and returns false or null instead of using a
                // closed client.
                Connection3.Close();
                Connection3 = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        return retVal;
    }

    /// <summary>
    /// Установить соединение с сервером.
    /// </summary>
    /// <returns>Результат выполнения.</returns>
    protected override bool IsConnected()
    {
        try
        {
            // Any previous client is closed before a new one is made, so reconnecting never leaves
            // two sockets open to the camera.
            if (Connection3 != null)
            {
                Connection3.Close();
                Connection3 = null;
            }

            Connection3 = SocketFactory.CreateClient(useTcp, useUdp);
            Connection3.Connect(userName, port);

            connection.RequestUrl = String.Format("rtsp://{0}:{1}{2}", userName, port, password);

            return true;
        }
        catch (Exception ex)
        {
            // On failure the half-made client is closed and cleared, so later calls see null
            // rather than a client that never connected.
            if (Connection3 != null)
            {
                Connection3.Close();
                Connection3 = null;
            }

            Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Послать TCP команду на сервер.
    /// </summary>
    /// <param name="command">Команда.</param>
    /// <param name="commandType">Тип команды.</param>
    /// <returns>Результат выполнения.</returns>
    protected override bool SendRequest(string command, RtspCommandType commandType)
    {
        try
        {
            if (Connection3 != null && Connection3.GetStream() != null)
            {
                return SendCommand(Connection3.GetStream(), command, commandType);
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Получить TCP ответ от сервера.
    /// </summary>
    /// <param name="cSeq">Порядковый номер запроса.</param>
    /// <param name="commandType">Тип команды.</param>
    /// <returns>Ответ сервера. Если была ошибка - null.</returns>
    protected override string ReceiveResponse(int cSeq, RtspCommandType commandType)
    {
        try
        {
            if (Connection3 != null && Connection3.GetStream() != null)
            {
                return ReadResponse(Connection3.GetStream(), headerTerminator, cSeq, commandType);
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    #region Describe()

    /// <summary>
    /// Сформировать команду "DESCRIBE".
    /// </summary>
    /// <returns>Строка - команда.</returns>
    protected override string GetDescribeUrl()
    {
        // Each builder uses cSeq++ and so advances the sequence number, so calling a builder twice
        // for one request skips a number. The Authorization value is the Base64 of host + ":" +
        // path.
        string result = String.Format("DESCRIBE {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nAccept: application/sdp\r\n\r\n",
            connection.RequestUrl, cSeq++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path));

        return result;
    }

    /// <summary>
    /// Обработать ответ сервера на команду DESCRIBE.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <returns>Результат выполнения.</returns>
    protected override bool IsDescribeResponseValid(string respond)
    {
        string status = TextParser.GetFieldValue(respond, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only status 200 counts as success. A non-numeric status makes Convert.ToInt32 throw
        // FormatException, which is not caught here and reaches the caller.
        if (status == String.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Setup(Video)

    /// <summary>
    /// Сформировать команду "SETUP" для видеоконтента.
    /// </summary>
    /// <returns>Строка - команда.</returns>
    protected override string GetSetupVideoUrl()
    {
        // The track name from connection.SessionId is appended after a slash to RequestUrl. This
        // request carries no Session header, unlike the audio SETUP, PLAY and TEARDOWN.
        string result = String.Format("SETUP {0}/{4} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
            connection.RequestUrl, cSeq++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path), connection.SessionId);

        return result;
    }

    /// <summary>
    /// Обработать ответ сервера на команду SETUP.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <returns>Результат выполнения.</returns>
    protected override bool IsSetupVideoResponseValid(string respond)
    {
        string status = TextParser.GetFieldValue(respond, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == String.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Setup(Audio)

    /// <summary>
    /// Сформировать команду "SETUP" для вукового контента.
    /// </summary>
    /// <returns>Строка - команда.</returns>
    protected override string GetSetupAudioUrl()
    {
        // Everything from the first '?' onward is dropped, so "/cam1?res=hi" becomes "/cam1"
        // before the audio track name is added.
        int pathPointPosition = password.IndexOf('?');
        string cameraName = string.Empty;
        if (pathPointPosition == -1)
        {
            cameraName = password;
        }
        else
        {
            cameraName = password.Substring(0, pathPointPosition);
        }
        
        // This URL is built from userName and the cut path with no port, unlike RequestUrl. The
        // Session header uses connection.Server, which the video SETUP response must have filled
        // first.
        string result = String.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nSession: {4}\r\nUser-Agent: {5}\r\nAuthorization: Basic {6}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
            userName, cameraName, connection.UserName, cSeq++, connection.Server, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path));

        return result;
    }

    /// <summary>
    /// Обработать ответ сервера на команду SETUP.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <returns>Результат выполнения.</returns>
    protected override bool IsSetupAudioResponseValid(string respond)
    {
        string status = TextParser.GetFieldValue(respond, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == String.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Play

    /// <summary>
    /// Сформировать команду "PLAY".
    /// </summary>
    /// <returns>Строка - команда.</returns>
    protected override string GetPlayUrl()
    {
        // connection.Server must already hold the session value taken from a SETUP response; if it
        // is empty the Session header is sent with no value.
        string result = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nSession: {4}\r\n\r\n",
            connection.RequestUrl, cSeq++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path), connection.Server);

        return result;
    }

    /// <summary>
    /// Обработать ответ сервера на команду PLAY.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <returns>Результат выполнения.</returns>
    protected override bool IsPlayResponseValid(string respond)
    {
        string status = TextParser.GetFieldValue(respond, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == String.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region TEARDOWN

    /// <summary>
    /// Сформировать команду "TEARDOWN".
    /// </summary>
    /// <returns>Строка - команда.</returns>
    protected override string GetTeardownUrl()
    {
        // Like PLAY, TEARDOWN sends the session value kept in connection.Server.
        string result = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nSession: {4}\r\n\r\n",
            connection.RequestUrl, cSeq++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path), connection.Server);

        return result;
    }

    /// <summary>
    /// Обработать ответ сервера на команду TEARDOWN.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <returns>Результат выполнения.</returns>
    protected override bool IsTeardownResponseValid(string respond)
    {
        string status = TextParser.GetFieldValue(respond, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == String.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion
}
