using System;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MacroscopSDK;
using MideDor.DevCon.CNB.Basic.RTP.Core;

/// <summary>
/// Subclasses provide the transport, the request text and the response parsing. This class fixes
/// the order of the exchange: connect, DESCRIBE, SETUP, PLAY, and TEARDOWN on disconnect.
/// </summary>
public abstract class RtspCameraBase
{
    protected string CameraHost;
    protected int CameraPort;
    protected string RequestPath;
    protected Boolean UseTcpTransport;
    protected Boolean UseUdpFallback;
    protected String RawUrl;
    protected String AlternateUrl;
    protected AuthenticationType AuthType;
    protected RtspSessionState SessionInfo;

    /// <summary>
    /// Начало потока получения данных с камер.
    /// Должна быть вызвана после успешного выполнения метода ExecuteConnection.
    /// </summary>
    /// <param name="processVideoData">Делегат обработки получения видео данных с камеры.</param>
    /// <param name="processAudioData">Делегат обработки получения аудио данных с камеры.</param>
    /// <param name="sendKeepAlive">Делегат отправки KeepAlive запросов к камере.</param>
    /// <param name="ct">Токен отмены для обработки видеопотоков.</param>
    public abstract void StartReceiving(Action<byte[], Boolean> processVideoData,
        Action<byte[], Boolean> processAudioData, Action<byte[]> sendKeepAlive, CancellationToken ct);

    /// <summary>
    /// Отправка данных на камеру по протоколу RTSP.
    /// </summary>
    /// <param name="stream">Поток для записи данных.</param>
    /// <param name="fullStringCommand">Строка в формате кодировки UTF8 для записи в поток.</param>
    /// <param name="rtspCommand">Тип RTSP команды для отправки.</param>
    /// <returns>Возвращает флаг выполнения операции.</returns>
    public static Boolean SendRtspComandToCam(NetworkStream stream,
        String fullStringCommand, RtspCommandType rtspCommand)
    {
        try
        {
            // A null stream or an empty command returns false without writing anything to the
            // network.
            if (stream == null || String.IsNullOrEmpty(fullStringCommand))
                return (false);

            Byte[] commandBytes = Encoding.UTF8.GetBytes(fullStringCommand);
            stream.Write(commandBytes, 0, commandBytes.Length);

            return (true);
        }
        catch (Exception ex)
        {
            // Logged commands pass through HideAuthorization, so credentials do not reach the log.
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + HideAuthorization(fullStringCommand));
            return (false);
        }
    }

    /// <summary>
    /// Получение данных с камеры по протоколу RTSP.
    /// </summary>
    /// <param name="stream">Поток для чтения данных.</param>
    /// <param name="terminator">Маркер окончания ответа, который ищется в данных ответа на PLAY.</param>
    /// <param name="waitTime">Пауза ожидания новых данных в потоке.</param>
    /// <param name="rtspCommand">Тип RTSP команды для отправки.</param>
    /// <returns>Возвращает строку в формате кодировки UTF8 с данными.</returns>
    public static String ReadRtspComandFromCam(NetworkStream stream, Byte[] terminator, Int32 waitTime,
        RtspCommandType rtspCommand)
    {
        try
        {
            // TEARDOWN never reads a response here, and a null stream gives null rather than an
            // empty string.
            if (stream == null || rtspCommand == RtspCommandType.Teardown)
                return (null);

            // The buffer starts at 100 KiB and doubles whenever the next read might not fit, so a
            // long response is never cut off.
            Byte[] buffer = new Byte[102400];
            Int32 readSize = 1;

            // A PLAY response is read one byte at a time, so the read stops right after the header
            // terminator. Bytes the camera sends after the PLAY reply then stay in the stream and
            // are not swallowed into the response text. Other commands read up to 5120 bytes per
            // call.
            if (rtspCommand != RtspCommandType.Play)
                readSize = 5120;

            Int32 markerPosition = -1;
            Int32 totalRead = 0;
            Int32 bytesRead = 0;

            // A read of zero bytes means the peer closed the connection, and the loop stops with
            // whatever has been collected.
            while ((bytesRead = stream.Read(buffer, totalRead, readSize)) > 0)
            {
                totalRead += bytesRead;

                // This keeps room for a full readSize after totalRead, so the next Read never gets
                // a count past the end of the array. For example, with a 102400-byte buffer,
                // 5120-byte reads and totalRead 98000, 98000 + 5120 exceeds the length, so the
                // buffer grows to 204800.
                while (totalRead + readSize > buffer.Length)
                    Array.Resize(ref buffer, buffer.Length * 2);

                if (rtspCommand == RtspCommandType.Play)
                {
                    // The terminator is searched for only in PLAY responses. A match at position 0
                    // does not end the loop, because the check requires a position greater than 0.
                    markerPosition = ByteSearch.IndexOf2(buffer, terminator, 0, totalRead);
                    if (markerPosition > 0)
                        break;
                }

                // When the stream has no data, the method waits once for waitTime. If nothing has
                // arrived by then, the response is treated as complete, so a slow camera can
                // produce a truncated answer.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(waitTime);

                    if (!stream.DataAvailable)
                        break;
                }
            }

            // Only the bytes actually read are decoded, so a zero-length first read returns an
            // empty string, not null.
            return ((Encoding.UTF8.GetString(buffer, 0, totalRead)));
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return (null);
        }
    }

    public RtspSessionState Session
    {
        get
        {
            return SessionInfo;
        }
    }

    public RtspStreamType StreamType
    {
        get
        {
            // Reading or writing this property reaches into SessionInfo, so SessionInfo must be
            // set before it is used.
            return SessionInfo.NegotiatedStreamType;
        }
        set
        {
            SessionInfo.NegotiatedStreamType = value;
        }
    }

    /// <summary>
    /// Количество попыток чтения.
    /// </summary>
    protected Int32 ResponseTimeout = 200;

    /// <summary>
    /// Массив байт с маркером окончания данных для протокола RTSP.
    /// </summary>
    protected Byte[] HeaderTerminator = { 13, 10, 13, 10 };

    /// <summary>
    /// Конструктор базового класса камеры.
    /// </summary>
    /// <param name="username">Имя пользователя для взаимодействия с камерой.</param>
    /// <param name="password">Пароль пользователя для взаимодействия с камерой.</param>
    /// <param name="rtspStreamType">Вариант потока RTSP для взаимодействия с камерой.</param>
    /// <param name="Ip">IP-адрес камеры.</param>
    /// <param name="port">Порт RTSP потока камеры.</param>
    /// <param name="nameCamera">Имя камеры.</param>
    /// <param name="debugmode">Режим отладки камеры. При истине ведется подробная запись обмена данными с камерой.</param>
    /// <param name="sednKeepAlive">Отправлять команду OPTIONS по протоколу RTSP для поддержики активности соединения камерой.</param>
    public RtspCameraBase(String username, String password,
        RtspStreamType rtspStreamType, String Ip, Int32 port, String nameCamera,
        Boolean debugmode, Boolean sednKeepAlive)
    {
        RawUrl = username;
        AlternateUrl = password;
        CameraHost = Ip;
        CameraPort = port;
        RequestPath = nameCamera;
        UseTcpTransport = debugmode;
        UseUdpFallback = sednKeepAlive;
    }

    /// <summary>
    /// Проверяет наличие данных учетной записи пользователя для взаимодействия с камерой.
    /// </summary>
    public Boolean IsEndpointConfigured
    {
        get
        {
            // The endpoint counts as configured when at least one of the two values is non-empty.
            if (String.IsNullOrEmpty(RawUrl) && String.IsNullOrEmpty(AlternateUrl))
                return (false);

            return (true);
        }
    }

    /// <summary>
    /// Соединение с камерой по протоколу RTSP.
    /// Следующим этапом производится запуск метода StartReceiving.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    public virtual Boolean ExecuteConnection()
    {
        //
        // Ход операции:
        //
        // 1. Установление соединения с камерой.
        // 2. Запрос DESCRIBE.
        // 3. Установка видео параметров на стороне ПО – если это требуется режимом потока.
        // 4. Установка аудио параметров на стороне ПО – если это требуется режимом потока.
        // 5. Запрос PLAY.
        //

        if (!Connect()) // 1
            return (false);

        // DESCRIBE has to come first, because StreamType, which is checked next, is read from the
        // session state the DESCRIBE parse fills in.
        if (!SendDescribe()) // 2
            return (false);

        // With no usable stream type, the connection stops before any SETUP is sent.
        if (StreamType == RtspStreamType.None)
            return (false);

        // Video SETUP always comes before audio SETUP when both are negotiated. Any failure ends
        // the sequence without sending TEARDOWN.
        if (StreamType == RtspStreamType.VideoAndAudio ||
            StreamType == RtspStreamType.VideoOnly)
        {
            if (!SetupVideo()) // 3
                return (false);
        }

        if (StreamType == RtspStreamType.VideoAndAudio ||
            StreamType == RtspStreamType.AudioOnly)
        {
            if (!SetupAudio()) // 4
                return (false);
        }

        // PLAY is sent only after every SETUP the stream type requires has succeeded.
        if (!SendPlay()) // 5
            return (false);

        return (true);
    }

    /// <summary>
    /// Отсоединение от камеры по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    public virtual Boolean Disconnect()
    {
        try
        {
            // Exceptions from building or exchanging TEARDOWN become false instead of propagating.
            if (!SendTeardown())
                return (false);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return (false);
        }

        return (true);
    }

    /// <summary>
    /// Посылает пакет OPTIONS по протоколу RTSP для проверки поддержки соединения камерой.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean SendOptions()
    {
        String request = BuildOptionsRequest();

        String response = string.Empty;
        // ResponseTimeout is passed as the number of read attempts, not as a time.
        if (!ExchangeCommand(request, out response, ResponseTimeout,
            RtspCommandType.Options))
            return (false);

        return (IsOptionsResponseOk(response));
    }

    /// <summary>
    /// Посылает пакет DESCRIBE необходимый для начала получения видеопотока с камеры
    /// по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean SendDescribe()
    {
        Boolean result = false;
        String response = String.Empty;
        String request = String.Empty;

        // The query string is everything from the first '?' onward, and only when the '?' is not
        // at position 0. For example, "/live?ch=1" gives "?ch=1", and a path with no '?' gives "".
        Int32 queryStart = RequestPath.IndexOf("?");
        SessionInfo.QueryString =
            queryStart > 0 ? RequestPath.Substring(queryStart) : "";

        request = BuildDescribeRequest();

        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideAuthorization(request));
        if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Describe))
            return (false);
        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

        // A second DESCRIBE is sent only when the first parse fails and AuthType is no longer None
        // after that parse. The request is rebuilt so that it reflects any state the parse
        // changed. There is no third attempt.
        result = ParseDescribeResponse(response);
        if (!result && AuthType != AuthenticationType.None)
        {
            request = BuildDescribeRequest();
            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideAuthorization(request));
            if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Describe))
                return (false);
            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

            result = ParseDescribeResponse(response);
            return (result);
        }

        return (result);
    }

    /// <summary>
    /// Установка RTP-транспорта при активном варианте потока видеосигнала.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean SetupVideo()
    {
        // This must run before BuildSetupRequest, which is called next and may use ContentBase.
        if (SessionInfo.HasContentBase == false)
        {
            Int32 queryStart = RequestPath.IndexOf("?");
            SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", CameraHost, CameraPort, queryStart > 0 ? RequestPath.Substring(0, queryStart) : RequestPath);
        }

        String request = BuildSetupRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + HideAuthorization(request));
        String response = string.Empty;
        if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.SetupVideo))
            return (false);
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);
        return (IsSetupResponseOk(response));
    }

    /// <summary>
    /// Установка RTP-транспорта при активном варианте потока аудиосигнала.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean SetupAudio()
    {
        String request = BuildSessionSetupRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + HideAuthorization(request));
        String response = string.Empty;
        if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.SetupAudio))
            return (false);
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);
        return (IsSessionSetupResponseOk(response));
    }

    /// <summary>
    /// Посылка пакета PLAY для запуска видеопотока с камеры по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean SendPlay()
    {
        String request = BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + HideAuthorization(request));
        String response = string.Empty;
        if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Play))
            return (false);
        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);
        return (IsPlayResponseOk(response));
    }

    /// <summary>
    /// Посылка запроса TEARDOWN для уведомления камеры о прерывании соединения.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean SendTeardown()
    {
        String request = BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + HideAuthorization(request));
        String response = string.Empty;
        if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Teardown))
            return (false);
        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);
        return (IsTeardownResponseOk(response));
    }

    /// <summary>
    /// Общий метод послыки запроса.
    /// </summary>
    /// <param name="fullStringCommand">Строка команды для посылки в сети.</param>
    /// <param name="strAnsSrt">Строка ответа.</param>
    /// <param name="countTry">Количество попыток чтения ответа.</param>
    /// <param name="rtspCommand">Тип RTSP запроса.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected Boolean ExchangeCommand(String fullStringCommand, out String strAnsSrt,
        Int32 countTry, RtspCommandType rtspCommand)
    {
        // On any failure the out value is either the empty string, when sending failed, or null,
        // when receiving failed. Callers check only the returned flag.
        strAnsSrt = string.Empty;

        try
        {
            if (!SendCommand(fullStringCommand, rtspCommand))
            {
                Logger.Log("Неудача при посылке сообщения " + rtspCommand.ToString() + " камере по протоколу RTSP.");
                return (false);
            }

            // A null reply from ReceiveResponse counts as failure, but an empty string counts as
            // success.
            if ((strAnsSrt = ReceiveResponse(countTry, rtspCommand)) == null)
            {
                Logger.Log("Неудача при приеме сообщения " + rtspCommand.ToString() + " с камеры по протоколу RTSP.");
                return (false);
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the abstract send and receive methods are caught here and turned
            // into false.
            Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return (false);
        }

        return (true);
    }

    /// <summary>
    /// Скрывает учетные данные в заголовке Authorization перед записью запроса в журнал.
    /// </summary>
    /// <param name="request">Строка запроса.</param>
    /// <returns>Возвращает строку запроса без учетных данных.</returns>
    protected static String HideAuthorization(String request)
    {
        // Null and empty input come back unchanged, so callers can log a missing request without
        // extra checks.
        if (String.IsNullOrEmpty(request))
            return (request);

        // Each Authorization line keeps its header name and first token, and the rest of the line
        // becomes "***". For example, "Authorization: Basic abc123" is logged as "Authorization:
        // Basic ***". The match ignores case and works per line in a multi-line request.
        return (Regex.Replace(request, @"(?im)^(Authorization:[ \t]*\S+)[^\r\n]*", "$1 ***"));
    }

    /// <summary>
    /// Метод посылки запроса камере.
    /// Вызывается внутри метода ExchangeCommand - внутренний метод работы класса.
    /// </summary>
    /// <param name="fullStringCommand">Строка команды для посылки в сети.</param>
    /// <param name="rtspCommand">Тип RTSP запроса.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean SendCommand(String fullStringCommand, RtspCommandType rtspCommand);

    /// <summary>
    /// Метод приема ответа камеры.
    /// Вызывается внутри метода ExchangeCommand - внутренний метод работы класса.
    /// </summary>
    /// <param name="countTry">Количество попыток чтения.</param>
    /// <param name="rtspCommand">Тип RTSP запроса.</param>
    /// <returns>Возвращает строку с ответом камеры.</returns>
    protected abstract String ReceiveResponse(Int32 countTry, RtspCommandType rtspCommand);

    /// <summary>
    /// Метод установления соединения с камерой.
    /// </summary>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean Connect();

    /// <summary>
    /// Метод формирования строки для выполнения запроса OPTIONS по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает строку с запросом OPTIONS.</returns>
    protected abstract String BuildOptionsRequest();

    /// <summary>
    /// Метод формирования строки для выполнения запроса DESCRIBE по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает строку с запросом DESCRIBE.</returns>
    protected abstract String BuildDescribeRequest();

    /// <summary>
    /// Метод разбора строки для ответа на запрос DESCRIBE по протоколу RTSP.
    /// </summary>
    /// <param name="response">Строка ответа.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean ParseDescribeResponse(String response);

    /// <summary>
    /// Метод разбора строки для ответа на запрос OPTIONS по протоколу RTSP.
    /// </summary>
    /// <param name="rStr">Строка ответа.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean IsOptionsResponseOk(String rStr);

    /// <summary>
    /// Метод формирования строки для выполнения запроса SETUP для видео по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает строку с запросом SETUP для видео.</returns>
    protected abstract String BuildSetupRequest();

    /// <summary>
    /// Метод разбора строки для ответа на запрос SETUP для видео по протоколу RTSP.
    /// </summary>
    /// <param name="response">Строка ответа.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean IsSetupResponseOk(String response);

    /// <summary>
    /// Метод формирования строки для выполнения запроса SETUP для аудио по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает строку с запросом SETUP для аудио.</returns>
    protected abstract String BuildSessionSetupRequest();

    /// <summary>
    /// Метод разбора строки для ответа на запрос SETUP для аудио по протоколу RTSP.
    /// </summary>
    /// <param name="response">Строка ответа.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean IsSessionSetupResponseOk(String response);

    /// <summary>
    /// Метод формирования строки для выполнения запроса PLAY по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает строку с запросом PLAY.</returns>
    protected abstract String BuildPlayRequest();

    /// <summary>
    /// Метод разбора строки для ответа на запрос PLAY по протоколу RTSP.
    /// </summary>
    /// <param name="response">Строка ответа.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean IsPlayResponseOk(String response);

    /// <summary>
    /// Метод формирования строки для выполнения запроса TEARDOWN по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает строку с запросом TEARDOWN.</returns>
    protected abstract String BuildTeardownRequest();

    /// <summary>
    /// Метод разбора строки для ответа на запрос TEARDOWN по протоколу RTSP.
    /// </summary>
    /// <param name="response">Строка ответа.</param>
    /// <returns>Возвращает флаг успешного выполнения операции.</returns>
    protected abstract Boolean IsTeardownResponseOk(String response);
}
