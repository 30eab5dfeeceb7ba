using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MideDor.DevCon.Melradex.Basic.RTP.Core;
using ParseUtility = ResponseParser;

/// <summary>
/// Описывает объект, обеспечивающий установление RTSP-соединения в тунелируемом режиме.
/// </summary>
public abstract class HttpTunnelRtspClient4 : RtspClientBase9
{
    /// <summary>
    /// Объект, представляющий собой TCP-клиент GET-канала, через который принимаются ответы камеры.
    /// </summary>
    protected TcpClient tcpClient1 = null;

    /// <summary>
    /// Объект, представляющий собой TCP-клиент POST-канала, через который камере передаются RTSP-команды.
    /// </summary>
    protected TcpClient PostConnection = null;

    /// <summary>
    /// Префикс версии протокола HTTP.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    /// <summary>
    /// Класс инкапсулирует свойства и методы для работы с RTSP-соединением в тунелируемом режиме.
    /// </summary>
    /// <param name="url"> Адрес источника видеоданных. </param>
    /// <param name="userName"> Имя пользователя. </param>
    /// <param name="streamType"> Тип потока RTSP. </param>
    /// <param name="host"> Адрес хоста \ DNS. </param>
    /// <param name="port"> Порт, задействованный для установления TCP-соединения. </param>
    /// <param name="password"> Пароль учетной записи. </param>
    /// <param name="useKeepAlive"> Использовать ли технологию KeepAlive. </param>
    /// <param name="useCSeq"> Проводить ли проверку номеров полученных сообщений. </param>
    public HttpTunnelRtspClient4(string url, string userName, RtspStreamType streamType,
    string host, int port, string password, bool useKeepAlive, bool useCSeq)
        : base(url, userName, streamType, host, port, password, useKeepAlive, useCSeq)
    {
    }

    ///<summary>
    /// Закрывает соединение с RTSP-сервером.
    ///</summary>
    public override bool Close()
    {
        // Отключаемся от RTSP-сервера.
        bool isDisposed = base.Close();

        // Each client is closed in its own try block, so a failure on the GET channel still lets
        // the POST channel be closed.
        try
        {
            if (tcpClient1 != null)
            {
                // Timeouts of one millisecond keep any pending send or receive on this client from
                // holding up the close.
                tcpClient1.SendTimeout = 1;
                tcpClient1.ReceiveTimeout = 1;
                tcpClient1.Close();
                // The field is cleared so that a repeated Close skips this client and SendRequest
                // and ReceiveResponse see no connection.
                tcpClient1 = null;
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, string.Empty);
            // Any failure while closing makes the whole method return false, even when base.Close
            // succeeded.
            isDisposed = false;
        }

        try
        {
            if (PostConnection != null)
            {
                PostConnection.SendTimeout = 1;
                PostConnection.ReceiveTimeout = 1;
                PostConnection.Close();
                // The field is cleared so that a repeated Close skips this client and later sends
                // find no POST channel.
                PostConnection = null;
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, string.Empty);
            // A failure on the POST channel also makes the method return false.
            isDisposed = false;
        }

        return isDisposed;
    }

    /// <summary>
    /// Метод позволяет создать RTSP-соединение.
    /// </summary>
    /// <returns></returns>
    protected override bool CheckConnection()
    {
        try
        {
            // A new Guid becomes the x-sessioncookie value. The GET and POST requests must carry
            // the same value, so it is computed once and used in both.
            string dateTime = Guid.NewGuid().ToString("N");

            // Создание сокетов для приема \ передачи данных камере.
            tcpClient1 = SocketFactory.CreateClient(UseTcpTransport, EnableAudio);

            // Создание первой команды GET.
            string strCommand1 = string.Format(
                "GET {0} {1}1" + "\r\n" +
                "x-sessioncookie: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Host: {4}:{5}" + "\r\n" +
                "Connection: Keep-Alive" + "\r\n" +
                "Cache-Control: no-cache" + "\r\n" +
                (!string.IsNullOrEmpty(Host) || !string.IsNullOrEmpty(Uri) ? "Authorization: Basic {6}" + "\r\n" : "") +
                "\r\n",
                UserName,
                HttpVersion,
                dateTime,
                ClientInfo.UserAgent,
                Password,
                m_LocalVideoPort,
                BitConverterHelper.ToBase64Ascii(Host + ":" + Uri)
                );

            // Создание второго сокета камеры.
            PostConnection = SocketFactory.CreateClient(UseTcpTransport, EnableAudio);

            // Создание второй команды POST.
            string strCommand2 =
                string.Format(
                "POST {0} {1}1" + "\r\n" +
                "Content-Type: application/x-rtsp-tunnelled" + "\r\n" +
                "x-sessioncookie: {2}" + "\r\n" +
                "Content-Length: {3} " + "\r\n" +
                "User-Agent: {4}" + "\r\n" +
                "Host: {5}" + "\r\n" +
                "Connection: Keep-Alive" + "\r\n" +
                "Cache-Control: no-cache" + "\r\n" +
                (!string.IsNullOrEmpty(Host) || !string.IsNullOrEmpty(Uri) ? "Authorization: Basic {6}" + "\r\n" : "") +
                "\r\n",
                UserName,
                HttpVersion,
                dateTime,
                32767,
                ClientInfo.UserAgent,
                Password,
                BitConverterHelper.ToBase64Ascii(Host + ":" + Uri));

            // Установка первого TCP-сокета для приема ответов.
            tcpClient1.Connect(Password, m_LocalVideoPort);

            // Отправление GET-команды камере.
            Logger.Log("Начинается отправление GET-запроса." + Environment.NewLine + "Запрос: " + HideCredentials(strCommand1));
            // The GET channel must be sent and answered with 200 before the POST channel is
            // opened. That way a refused login stops the attempt before a second connection is
            // made.
            if (!SendRequest(strCommand1, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            string strResponse = null;

            // Чтение ответа на GET-запрос.
            strResponse = ReceiveResponse(ReadTimeout, RtspCommandType.Init1);
            if (strResponse == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            Logger.Log("Принят ответ на GET-запрос." + Environment.NewLine + "Ответ: " + strResponse);

            // The reply code is the field that follows the "HTTP/1." prefix, the same prefix used
            // when the request line was written.
            string returnCode = ParseUtility.GetFieldValue(strResponse, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
            // An empty code or any code other than 200 aborts the connection. A code that is not a
            // number makes Convert.ToInt32 throw, which the outer catch turns into false. Both
            // clients are left assigned on any of these returns, so Close must still be called to
            // release them.
            if (returnCode == string.Empty || Convert.ToInt32(returnCode) != 200)
            {
                return false;
            }

            // Установка второго TCP-сокета для отправления команд.
            PostConnection.Connect(Password, m_LocalVideoPort);

            // Отправление POST-запроса камере.
            Logger.Log("Начинается отправление POST-запроса." + Environment.NewLine + "Запрос: " + HideCredentials(strCommand2));
            // The POST request announces a Content-Length of 32767 and is never answered here.
            // Later commands are written to the same stream as part of that body.
            if (!SendRequest(strCommand2, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, string.Empty);
            return false;
        }

        // Success means only that the GET was answered with 200 and the POST headers were written.
        // No reply to the POST is read.
        return true;
    }

    /// <summary>
    /// Скрывает учетные данные в тексте запроса перед записью в журнал.
    /// </summary>
    /// <param name="request"> Текст запроса. </param>
    /// <returns></returns>
    private static string HideCredentials(string request)
    {
        // Everything after "Authorization: Basic " up to the next whitespace is replaced, so the
        // encoded login never reaches the log.
        return Regex.Replace(request, @"Authorization: Basic \S*", "Authorization: Basic ***");
    }

    /// <summary>
    /// Метод позволяет передать данные в сетевой поток камеры.
    /// </summary>
    /// <param name="strBytes"> Строка, которую нужно передать. </param>
    /// <param name="strType"> Тип RTSP-команды, описываемый RtspCommandType. </param>
    /// <returns></returns>
    protected override bool SendRequest(string strBytes, RtspCommandType strType)
    {
        try
        {
            // Only Init1 goes through the GET channel. Every other command type, Init2 included,
            // is written to the POST channel.
            if (strType == RtspCommandType.Init1)
            {
                if (tcpClient1 != null && tcpClient1.GetStream() != null)
                {
                    return SendText(tcpClient1.GetStream(), strBytes, strType);
                }
            }
            else
            {
                if (PostConnection != null && PostConnection.GetStream() != null)
                {
                    return SendText(PostConnection.GetStream(), strBytes, strType);
                }
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }

        // This is reached when the selected client is null. In that case nothing is sent and the
        // send counts as failed.
        return false;
    }

    /// <summary>
    /// Метод позволяет прочитать данные из сетевого потока камеры.
    /// </summary>
    /// <param name="bufferLength"> Параметр чтения ответа из сетевого потока камеры. </param>
    /// <param name="strType"> Тип RTSP-команды, описываемый RtspCommandType. </param>
    /// <returns></returns>
    protected override string ReceiveResponse(int bufferLength, RtspCommandType strType)
    {
        try
        {
            // Replies always come from the GET channel, whatever the command type, because the
            // POST channel only carries outgoing data.
            if (tcpClient1 != null && tcpClient1.GetStream() != null)
            {
                return ReadResponse(tcpClient1.GetStream(), HeaderTerminator, bufferLength, strType);
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }

        // A null return means no GET client exists, or reading failed. Callers treat null as a
        // failed read.
        return null;
    }

    /// <summary>
    /// Метод позволяет сформировать запрос для получения дескриптора ресурса для стандарта RTSP.
    /// </summary>
    /// <returns></returns>
    protected override string BuildDescribeRequest()
    {
        // The Authorization header is added when either Host or Uri is non-empty. Its value is
        // Base64 of "Host:Uri". The request address is built from Password followed by UserName,
        // and the connection is opened to the same Password value.
        string strCmd = string.Format(
            "DESCRIBE rtsp://{0}{1} RTSP/1.0" + "\r\n" +
            "CSeq: {2}" + "\r\n" +
            "User-Agent: {3}" + "\r\n" +
            "Accept: application/sdp" + "\r\n" +
            (!string.IsNullOrEmpty(Host) || !string.IsNullOrEmpty(Uri) ? "Authorization: Basic {4}" + "\r\n" : "") +
            "\r\n",
            Password, UserName, RetryCount++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(Host + ":" + Uri));
        // Commands sent through the tunnel are Base64-encoded as a whole, headers and blank line
        // included, before being written to the POST channel.
        return BitConverterHelper.ToBase64Ascii(strCmd);
    }

    /// <summary>
    /// Метод проверяет, правильно ли был сформирован запрос для получения дескриптора ресурса для стандарта RTSP.
    /// </summary>
    /// <param name="strDescribe"> Строковый ответ от RTSP-сервера. </param>
    /// <returns></returns>
    protected override bool ParseDescribeResponse(string strDescribe)
    {
        // Ищем подстроку, где содержится код ответа (ответ состтоит из трех цифр).
        string strRespCode = ParseUtility.GetFieldValue(strDescribe, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only code 200 counts as success. A code that is not a number makes Convert.ToInt32 throw
        // out of this method instead of returning false.
        return strRespCode != string.Empty && Convert.ToInt32(strRespCode) == 200;
    }

    /// <summary>
    /// Метод позволяет сформировать запрос для получения первого из описанных в дескрипторе ресурсов для стандарта RTSP.
    /// </summary>
    /// <returns></returns>
    protected override string BuildSetupVideoRequest()
    {
        // RetryCount++ supplies the CSeq number. Each call to a builder uses the current value and
        // then advances it, so building a request twice consumes two numbers.
        string strCmd = string.Format(
            "SETUP {0}/{1} RTSP/1.0" + "\r\n" +
            "CSeq: {2}" + "\r\n" +
            "User-Agent: {3}" + "\r\n" +
            "Blocksize: 65535" + "\r\n" +
            "Transport: RTP/AVP/TCP;unicast" + "\r\n" +
            (!string.IsNullOrEmpty(Host) || !string.IsNullOrEmpty(Uri) ? "Authorization: Basic {4}" + "\r\n" : "") +
            "\r\n",
            SessionData.ContentBase, SessionData.TrackIdVideo, RetryCount++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(Host + ":" + Uri));
        return BitConverterHelper.ToBase64Ascii(strCmd);
    }

    /// <summary>
    /// Метод проверяет, правильно ли был сформирован запрос для получения первого из описанных в дескрипторе ресурсов для стандарта RTSP.
    /// </summary>
    /// <param name="strSetup1"> Строковый ответ от RTSP-сервера </param>
    /// <returns></returns>
    protected override bool ParseSetupVideoResponse(string strSetup1)
    {
        // Ищем подстроку, где содержится код ответа (ответ состтоит из трех цифр).
        string strRespCode = ParseUtility.GetFieldValue(strSetup1, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only code 200 counts as success. A non-numeric code throws out of this method.
        return strRespCode != string.Empty && Convert.ToInt32(strRespCode) == 200;
    }

    /// <summary>
    /// Метод позволяет сформировать запрос для получения второго из описанных в дескрипторе ресурсов для стандарта RTSP.
    /// </summary>
    /// <returns></returns>
    protected override string BuildSetupAudioRequest()
    {
        // Everything from the first "?" in UserName onward is dropped before the audio track is
        // appended. For example, "/live?res=1" with track "trackID=2" becomes "/live/trackID=2".
        int numPos = UserName.IndexOf("?");
        string parsedSessURL = string.Empty;
        if (numPos == -1)
        {
            parsedSessURL = UserName;
        }
        else
        {
            parsedSessURL = UserName.Substring(0, numPos);
        }

        string strCmd = string.Format(
            "SETUP rtsp://{0}{1}/{2} RTSP/1.0" + "\r\n" +
            "CSeq: {3}" + "\r\n" +
            "User-Agent: {4}" + "\r\n" +
            "Blocksize: 65535" + "\r\n" +
            "Transport: RTP/AVP/TCP;unicast" + "\r\n" +
            "Session: {5}" + "\r\n" +
            (!string.IsNullOrEmpty(Host) || !string.IsNullOrEmpty(Uri) ? "Authorization: Basic {6}" + "\r\n" : "") +
            "\r\n",
            Password,
            parsedSessURL,
            SessionData.TrackIdAudio,
            RetryCount++,
            ClientInfo.UserAgent,
            SessionData.SessionId,
            BitConverterHelper.ToBase64Ascii(Host + ":" + Uri));
        return BitConverterHelper.ToBase64Ascii(strCmd);
    }

    /// <summary>
    /// Метод проверяет, правильно ли был сформирован запрос для получения второго
    /// из описанных в дескрипторе ресурсов для стандарта RTSP.
    /// </summary>
    /// <param name="strSetup2">Строковый ответ от RTSP-сервера</param>
    /// <returns></returns>
    protected override bool ParseSetupAudioResponse(string strSetup2)
    {
        // Ищем подстроку, где содержится код ответа (ответ состтоит из трех цифр).
        string strRespCode = ParseUtility.GetFieldValue(strSetup2, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only code 200 counts as success. A non-numeric code throws out of this method.
        return strRespCode != string.Empty && Convert.ToInt32(strRespCode) == 200;
    }

    /// <summary>
    /// Метод позволяет сформировать запрос для проигрывания видео для стандарта RTSP.
    /// </summary>
    /// <returns></returns>
    protected override string BuildPlayRequest()
    {
        string strCmd = string.Format(
            "PLAY rtsp://{0}{1} RTSP/1.0" + "\r\n" +
            "CSeq: {2}" + "\r\n" +
            "User-Agent: {3}" + "\r\n" +
            "Session: {4}" + "\r\n" +
            (!string.IsNullOrEmpty(Host) || !string.IsNullOrEmpty(Uri) ? "Authorization: Basic {5}" + "\r\n" : "") +
            "\r\n",
            Password, UserName, RetryCount++, ClientInfo.UserAgent, SessionData.SessionId, BitConverterHelper.ToBase64Ascii(Host + ":" + Uri));
        return BitConverterHelper.ToBase64Ascii(strCmd);
    }

    /// <summary>
    /// Метод проверяет, правильно ли был сформирован запрос для проигрывания видео для стандарта RTSP.
    /// </summary>
    /// <param name="strCmd"> Строковый ответ от RTSP-сервера. </param>
    /// <returns></returns>
    protected override bool ParsePlayResponse(string strCmd)
    {
        // Ищем подстроку, где содержится код ответа (ответ состтоит из трех цифр).
        string strRespCode = ParseUtility.GetFieldValue(strCmd, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only code 200 counts as success. A non-numeric code throws out of this method.
        return strRespCode != string.Empty && Convert.ToInt32(strRespCode) == 200;
    }

    /// <summary>
    /// Метод позволяет сформировать запрос для разрыва соединения с RTSP-сервером для стандарта RTSP.
    /// </summary>
    /// <returns></returns>
    protected override string BuildTeardownRequest()
    {
        // Unlike the other builders, TEARDOWN always carries the Authorization header, even when
        // Host and Uri are both empty.
        string strCmd = string.Format(
            "TEARDOWN rtsp://{0}{1} RTSP/1.0" + "\r\n" +
            "CSeq: {2}" + "\r\n" +
            "User-Agent: {3}" + "\r\n" +
            "Session: {4}" + "\r\n" +
            "Authorization: Basic {5}" + "\r\n" +
            "\r\n",
            Password,
            UserName,
            RetryCount++,
            ClientInfo.UserAgent,
            SessionData.SessionId,
            BitConverterHelper.ToBase64Ascii(Host + ":" + Uri));
        return BitConverterHelper.ToBase64Ascii(strCmd);
    }

    /// <summary>
    /// Метод проверяет, правильно ли был сформирован запрос для разрыва соединения с RTSP-сервером для стандарта RTSP.
    /// </summary>
    /// <param name="strCmd"> Строковый ответ от RTSP-сервера. </param>
    /// <returns></returns>
    protected override bool ParseTeardownResponse(string strCmd)
    {
        // Ищем подстроку, где содержится код ответа (ответ состтоит из трех цифр).
        string strRespCode = ParseUtility.GetFieldValue(strCmd, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only code 200 counts as success. A non-numeric code throws out of this method.
        return strRespCode != string.Empty && Convert.ToInt32(strRespCode) == 200;
    }
}
