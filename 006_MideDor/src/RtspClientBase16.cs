using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using MideDor.DevCon.Sanyo.Basic.RTP.Core;

/// <summary>
/// Вспомогательный класс для работы с командами RTSP
/// </summary>
public abstract class RtspClientBase16
{
    static RtspClientBase16() { }

    #region Variables

    /// <summary>
    /// IP-адрес камеры для отправления запросов
    /// </summary>
    protected string Host;  // IP адрес камеры для отправления запросов
    /// <summary>
    /// Порт, по которому опрашивается камера
    /// </summary>
    protected int Port;      // Порт, по которому опрашивается камера
    /// <summary>
    /// Текст запроса к камере
    /// </summary>
    protected string ResourcePath;  // требуемый mjpeg или h264 видеопоток
    /// <summary>
    /// Посылать ли RTSP OPTIONS запрос камере (его необходимо посылать, если потоки PLAYнужно посылать последовательно, и камера (напр. DSR-100N) не присылает ответ на поторный PLAY запрос)
    /// </summary>
    protected bool UseTcp;
    /// <summary>
    /// Посылать ли TEARDOWN запрос для полной очистки внутренних механизмов камеры
    /// </summary>
    protected bool AutoReconnect;
    /// <summary>
    /// Логин, предоставляющий доступ к камере
    /// </summary>
    protected string UserName;
    /// <summary>
    /// Пароль, предоставляющий доступ к камере
    /// </summary>
    protected string Password;
    /// <summary>
    /// Используемый тип аутентификации
    /// </summary>
    protected MideDor.DevCon.Sanyo.Basic.RTP.Core.AuthenticationType Authentication;
    /// <summary>
    /// RTSP - переменные экземпляра
    /// </summary>
    protected RtspResponseParserBase Session2;
    /// <summary>
    /// Таймаут (мс) RTSP - соединения
    /// </summary>
    protected int ResponseTimeout = 200;
    /// <summary>
    /// Последовательность перевода строки, к-я завершает RTSP - команды
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] { (byte)0x0D, (byte)0x0A, (byte)0x0D, (byte)0x0A };

    #endregion

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="login">логин, обеспечивающий доступ к камере</param>
    /// <param name="password">пароль, обеспечивающий доступ к камере</param>
    /// <param name="rtspStreamCommand">тип потока от камеры</param>
    /// <param name="ipAddress">IP-адрес камеры для отправления запросов</param>
    /// <param name="port">порт, по которому опрашивается камера</param>
    /// <param name="streamCommand">требуемый mjpeg или h264 видеопоток</param>
    /// <param name="needOptionsCommand">посылать ли OPTIONS запрос камере (его необходимо посылать, если PLAY потоки нужно посылать последовательно, и камера (напр. DSR-100N) не присылает ответ на поторный PLAY запрос)</param>
    /// <param name="needTeardownCommand">Посылать ли TEARDOWN запрос для полной очистки внутренних механизмов камеры</param>
    public RtspClientBase16(string login, string password, RtspStreamType rtspStreamCommand, string ipAddress, int port, string streamCommand, bool needOptionsCommand, bool needTeardownCommand)
    {
        UserName = login;
        Password = password;
        Host = ipAddress;
        Port = port;
        ResourcePath = streamCommand;
        // needOptionsCommand goes into UseTcp and needTeardownCommand into AutoReconnect; the
        // field names do not match the parameters, so read the fields by what the parameters mean.
        UseTcp = needOptionsCommand;
        AutoReconnect = needTeardownCommand;
    }

    /// <summary>
    /// Необходимость аутентификации (в зависимости от входного потока может принимать ложное значение)
    /// </summary>
    public bool HasUrl
    {
        get
        {
            // This is false only when both login and password are null or empty; a single filled
            // value is enough to return true.
            if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Отправляет серию RTSP - запросов по установке соединения с камерой минимально необходимую для получения видео - потока в зависимости от состояния входных потоков, к-е набрались к этому моменту
    /// </summary>
    /// <returns>Результат установления связи и запуска потоков от камеры результат успеха (true) или неудачи (false)</returns>
    public virtual bool Connect()
    {
        // Order matters: DESCRIBE sets StreamType, which then decides which SETUP requests go out.
        // Each step stops the chain at the first failure.
        if (!OpenConnection())
            return false;
        if (!SendDescribe())
            return false;
        // When DESCRIBE finds no usable stream, the connection attempt fails before any SETUP is
        // sent.
        if (StreamType == RtspStreamType.None)
            return false;

        // Video SETUP runs before audio SETUP, and only for the stream types listed here. Metadata
        // SETUP is not sent by Connect even for the metadata types.
        if ((StreamType == RtspStreamType.VideoAndAudio) || (StreamType == RtspStreamType.VideoOnly) || (StreamType == RtspStreamType.VideoaAndAudioAndMetadata) || (StreamType == RtspStreamType.VideoAndMetadata))
            if (!SendSetupVideo())
                return false;
        if ((StreamType == RtspStreamType.VideoAndAudio) || (StreamType == RtspStreamType.AudioOnly) || (StreamType == RtspStreamType.VideoaAndAudioAndMetadata))
            if (!SendSetupAudio())
                return false;

        if (!SendPlay())
            return false;

        return true;
    }

    /// <summary>
    /// Отсоединиться от потока камеры
    /// </summary>
    /// <returns>Результат освобождения потока (true) или неудачи (false)</returns>
    public virtual bool Disconnect()
    {
        try
        {
            // Exceptions are turned into false, so a caller sees only a failed teardown, never a
            // throw.
            return SendTeardown();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Отправка запроса OPTIONS для установки RTSP - соединения с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendOptions()
    {
        string request = BuildOptionsRequest();
        string rtspAnswer = string.Empty;

        // The out answer stays empty when sending or receiving fails.
        if (!SendRequestAndReceive(request, out rtspAnswer, ResponseTimeout, RtspCommandType.Options))
            return false;

        return IsOptionsResponse(rtspAnswer);
    }

    /// <summary>
    /// Отправка запроса DESCRIBE для установки RTSP - соединения с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendDescribe()
    {
        bool bRet = false;
        string answer = string.Empty;
        string request;

        //формируем базовый uri, относительно которого будет производиться обработка
        //последующих команд
        int iEnd;
        // Only an index above 0 counts as a query part, so a '?' at position 0 is kept in the path
        // and QueryString becomes empty.
        iEnd = ResourcePath.IndexOf("?");
        // QueryString includes the leading '?'. It must be set before BuildDescribeRequest, which
        // may use it.
        Session2.QueryString = iEnd > 0 ? ResourcePath.Substring(iEnd) : "";

        request = BuildDescribeRequest();
        // Requests are logged through HideCredentials so Authorization values are masked;
        // responses are logged unmasked.
        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        if (!SendRequestAndReceive(request, out answer, ResponseTimeout, RtspCommandType.Describe))
            return false;

        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + answer);

        bRet = ProcessDescribeResponse(answer);

        return bRet;
    }

    /// <summary>
    /// Отправка запроса SETUP видео потока для установки RTSP - соединения с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendSetupVideo()
    {
        if (!Session2.HasContentBase)
        {
            int iEnd;
            iEnd = ResourcePath.IndexOf("?");
            Session2.ContentBase = string.Format("rtsp://{0}{1}", Host, iEnd > 0 ? ResourcePath.Substring(0, iEnd) : ResourcePath);
        }

        string request = BuildSetupRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string answer = string.Empty;
        if (!SendRequestAndReceive(request, out answer, ResponseTimeout, RtspCommandType.SetupVideo))
            return false;

        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + answer);

        return IsSetupResponse(answer);
    }

    /// <summary>
    /// Отправка запроса SETUP аудио потока для установки RTSP - соединения с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendSetupAudio()
    {
        string request = BuildSecondSetupRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string answer = string.Empty;
        if (!SendRequestAndReceive(request, out answer, ResponseTimeout, RtspCommandType.SetupAudio))
            return false;

        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + answer);

        return IsSecondSetupResponse(answer);
    }

    /// <summary>
    /// Отправка запроса SETUP метаданных для установки RTSP - соединения с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendSetupMetadata()
    {
        string request = BuildThirdSetupRequest();
        Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string answer = string.Empty;
        if (!SendRequestAndReceive(request, out answer, ResponseTimeout, RtspCommandType.SetupMetadata))
            return false;

        Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + answer);

        return IsThirdSetupResponse(answer);
    }

    /// <summary>
    /// Отправка запроса PLAY для установки RTSP - соединения с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendPlay()
    {
        string request = BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string answer = string.Empty;
        if (!SendRequestAndReceive(request, out answer, ResponseTimeout, RtspCommandType.Play))
            return false;

        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + answer);

        return IsPlayResponse(answer);
    }

    /// <summary>
    /// Отправка запроса TEARDOWN для завершения RTSP - сеанса с камерой
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected bool SendTeardown()
    {
        string request = BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string answer = string.Empty;
        if (!SendRequestAndReceive(request, out answer, ResponseTimeout, RtspCommandType.Teardown))
            return false;

        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + answer);

        return IsTeardownResponse(answer);
    }

    /// <summary>
    /// Отправление RTSP команды и получение ответа на него
    /// </summary>
    /// <param name="request">Текст запроса</param>
    /// <param name="answer">Результирующий ответ на запрос</param>
    /// <param name="timeout">Время (в мс) до получения ответа, после которого считать неудачей</param>
    /// <param name="commandType">Тип команды, с к-й работаем</param>
    /// <returns>true, если успех; false, если отправление или получение ответа не прошло</returns>
    protected bool SendRequestAndReceive(string request, out string answer, int timeout, RtspCommandType commandType)
    {
        answer = string.Empty;

        try
        {
            if (!SendCommand(request, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }
            
            // Both null and empty responses count as failure, so a peer that says nothing fails
            // the step.
            if (string.IsNullOrEmpty(answer = ReceiveResponse(timeout, commandType)))
            {
                Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Отправка RTSP - запроса в сетевой поток камеры
    /// </summary>
    /// <param name="stream">Сетевой поток камеры</param>
    /// <param name="request">Текст запроса</param>
    /// <param name="commandType">Тип команды</param>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    public static bool SendCommand(NetworkStream stream, string request, RtspCommandType commandType)
    {
        try
        {
            if ((stream == null) || string.IsNullOrEmpty(request))
                return false;

            // The request is sent as UTF-8 in one write; partial writes are not expected from
            // NetworkStream.Write, which throws on failure instead.
            byte[] data = Encoding.UTF8.GetBytes(request);
            stream.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + HideCredentials(request));
            return false;
        }
    }

    /// <summary>
    /// Чтение ответа от камеры из сетевого потока
    /// </summary>
    /// <param name="stream">Сетевой поток камеры</param>
    /// <param name="terminator">Последовательность, завершающая ответ на PLAY</param>
    /// <param name="timeout">Таймаут ожидания данных</param>
    /// <param name="commandType">Тип команды, для к-й запрашиваем ответ</param>
    /// <returns>Результирующий ответ на запрос (null в случае ошибки)</returns>
    public static string ReceiveResponse(NetworkStream stream, byte[] terminator, int timeout, RtspCommandType commandType)
    {
        try
        {
            // No response is read for TEARDOWN: null is returned, so SendRequestAndReceive reports
            // TEARDOWN as failed whenever it relies on this helper.
            if ((stream == null) || (commandType == RtspCommandType.Teardown))
                return null;

            byte[] buffer = new byte[102400];
            // PLAY is read one byte at a time so reading can stop exactly at the header terminator
            // and not consume media data that follows the reply.
            int chunkSize = 1;
            if (commandType != RtspCommandType.Play)
                chunkSize = 5120;

            int index = -1;
            int total = 0;
            int read = 0;
            while ((read = stream.Read(buffer, total, chunkSize)) > 0)
            {
                total += read;
                // Grow the buffer so the next read of chunkSize bytes always fits; the 100 KiB
                // start doubles as needed.
                while (total + chunkSize > buffer.Length)
                    Array.Resize<byte>(ref buffer, buffer.Length * 2);

                if (commandType == RtspCommandType.Play)
                {
                    index = ByteSearch.IndexOf2(buffer, terminator, 0, total);
                    // Only an index above 0 ends the read, so a terminator at the very start of
                    // the buffer is not accepted.
                    if (index > 0)
                        break;
                }

                if (!stream.DataAvailable)
                {
                    // The wait is timeout*10 ms, so the default ResponseTimeout of 200 means up to
                    // 2 s of silence before the reply is treated as complete.
                    ThreadHelper.Wait(timeout * 10);
                    if (!stream.DataAvailable)
                        break;
                }
            }

            // Partial data is still returned when the loop ends through the silence check; an
            // empty string comes back if nothing arrived.
            return Encoding.UTF8.GetString(buffer, 0, total);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Скрыть данные аутентификации в тексте запроса перед записью в журнал
    /// </summary>
    /// <param name="request">Текст запроса</param>
    /// <returns>Текст запроса без данных аутентификации</returns>
    private static string HideCredentials(string request)
    {
        if (string.IsNullOrEmpty(request))
            return request;

        // This keeps the header name and the scheme word (for example "Basic" or "Digest") and
        // replaces the rest of the line with ***. (?m) lets ^ match at each line start.
        return Regex.Replace(request, @"(?im)^(Authorization:\s*\S+)[^\r\n]*", "$1 ***");
    }

    /// <summary>
    /// Отправка RTSP - запроса камере
    /// </summary>
    /// <returns>Результат передачи (true) или неудачи (false)</returns>
    protected abstract bool SendCommand(string request, RtspCommandType commandType);

    /// <summary>
    /// Чтение ответа от камеры
    /// </summary>
    /// <param name="timeout">Таймаут на чтение ответа</param>
    /// <param name="commandType">Тип команды, для к-й запрашиваем ответ</param>
    /// <returns>Результирующий ответ на запрос</returns>
    protected abstract string ReceiveResponse(int timeout, RtspCommandType commandType);

    /// <summary>
    /// Открытие соединения с камерой
    /// </summary>
    /// <returns>Результат открытия (true) или неудачи (false)</returns>
    protected abstract bool OpenConnection();

    /// <summary>
    /// Формирование на основе введенных IP RTSP OPTIONS - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса OPTIONS</returns>
    protected abstract string BuildOptionsRequest();

    /// <summary>
    /// Разбор ответа на RTSP OPTIONS - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный)</returns>
    protected abstract bool IsOptionsResponse(string answer);

    /// <summary>
    /// Формирование на основе введенных IP RTSP DESCRIBE - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса DESCRIBE</returns>
    protected abstract string BuildDescribeRequest();

    /// <summary>
    /// Разбор ответа на RTSP DESCRIBE - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный, false - иначе)</returns>
    protected abstract bool ProcessDescribeResponse(string answer);


    /// <summary>
    /// Формирование на основе введенных IP RTSP SETUP - Video - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса SETUP</returns>
    protected abstract string BuildSetupRequest();

    /// <summary>
    /// Разбор ответа на RTSP SETUP - Video - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный)</returns>
    protected abstract bool IsSetupResponse(string answer);

    /// <summary>
    /// Формирование на основе введенных IP RTSP SETUP - Audio - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса SETUP</returns>
    protected abstract string BuildSecondSetupRequest();

    /// <summary>
    /// Разбор ответа на RTSP SETUP - Audio - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный)</returns>
    protected abstract bool IsSecondSetupResponse(string answer);

    /// <summary>
    /// Формирование на основе введенных IP RTSP SETUP - Metadata - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса SETUP</returns>
    protected abstract string BuildThirdSetupRequest();

    /// <summary>
    /// Разбор ответа на RTSP SETUP - Metadata - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный)</returns>
    protected abstract bool IsThirdSetupResponse(string answer);

    /// <summary>
    /// Формирование на основе введенных IP RTSP PLAY - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса PLAY</returns>
    protected abstract string BuildPlayRequest();

    /// <summary>
    /// Разбор ответа на RTSP PLAY - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный)</returns>
    protected abstract bool IsPlayResponse(string answer);

    /// <summary>
    /// Формирование на основе введенных IP RTSP TEARDOWN - запроса т.о., чтобы это соответствовало стандарту
    /// </summary>
    /// <returns>Сформированная строка запроса TEARDOWN</returns>
    protected abstract string BuildTeardownRequest();

    /// <summary>
    /// Разбор ответа на RTSP TEARDOWN - запрос
    /// </summary>
    /// <param name="answer">Строка ответа, который надо разобрать</param>
    /// <returns>Результирующий статус анализа ответа (true, если ответ положительный)</returns>
    protected abstract bool IsTeardownResponse(string answer);

    /// <summary>
    /// Вернуть RTSP - переменные экземпляра
    /// </summary>
    public RtspResponseParserBase Session { get { return Session2; } }

    /// <summary>
    /// Вернуть/установить тип потока от камеры (одиночное или объединение входных потоков)
    /// </summary>
    public RtspStreamType StreamType
    {
        // Session2 is never set in this class, so StreamType and the SETUP steps need a subclass
        // to assign it first.
        get { return (RtspStreamType)Session2.StreamType; }
        set { Session2.StreamType = (MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType)value; }
    }

    /// <summary>
    /// Запуск приема потоков от камеры
    /// </summary>
    /// <param name="receivedData">Метод, инвокируемый при приеме данных с камеры</param>
    /// <param name="tearDown">Метод, инвокируемый при закрытии рассылающего соединения камерой</param>
    /// <param name="clearAll">Метод, обрабатывающий завершение (закрытие) потоков</param>
    /// <param name="exceptionCase">Метод, обрабатывающий исключительную ситуацию</param>
    /// <param name="cancel">Токен к-й сигнализирует остановка работы (задача отменена) внешним механизмом</param>
    public abstract void StartStreaming(Action<byte[], bool> receivedData, Action<byte[], bool> tearDown, Action<byte[], bool> clearAll, Action<byte[]> exceptionCase, CancellationToken cancel);
}
