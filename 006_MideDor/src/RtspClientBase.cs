#region Using Directives

using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

#endregion Using Directives

/// <summary>
/// Базовый класс для установки RTSP-соединения.
/// </summary>
/// <remarks>
/// <para>
/// Реализует команды:
/// <list type="bullet">
/// <item><description>Основные</description><term>DESCRIBE, SETUP, PLAY, TEARDOWN</term></item>
/// <item><description>Опциональные</description><term>OPTIONS</term></item>
/// </list>
/// </para>
/// </remarks>
public abstract class RtspClientBase
{
    #region Fields - protected

    protected string Host;
    protected int Port;
    protected string Path;
    protected bool EnableKeepAlive;
    protected bool UseTcpTransport;
    protected string Username;
    protected string Password;

    /// <summary>Тип аутентификации.</summary>
    protected AuthenticationType Authentication;

    /// <summary>Дополнительная информация.</summary>
    protected RtspSessionBase3 SessionInfo;

    /// <summary>
    /// Passed to ReceiveResponse as the number of receive attempts, not as milliseconds.
    /// </summary>
    protected int ResponseTimeout = 200;
    /// <summary>
    /// CR LF CR LF, the blank line that ends an RTSP header block.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] { 0x0d, 0x0a, 0x0d, 0x0a };

    #endregion Fields

    #region Methods - Abstract

    #region RTP

    /// <summary>
    /// Подключиться к RTP-потоку камеры для получения кадров.
    /// </summary>
    /// <param name="imageReceived">Обработчик - получен кадр от камеры.</param>
    /// <param name="ptzDataReceived">Обработчик - получены PTZ-данные от камеры.</param>
    /// <param name="audioReceived">Обработчик - получены аудио-данные от камеры.</param>
    /// <param name="metadataReceived">Обработчик - получены метаданные от камеры.</param>
    public abstract void StartReceiving(Action<byte[], bool> imageReceived, Action<byte[], bool> ptzDataReceived,
        Action<byte[], bool> audioReceived, Action<byte[]> metadataReceived);

    #endregion RTP

    #region RTSP

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщения.
    /// </summary>
    /// <param name="strReq">Строка запроса.</param>
    /// <param name="cmdType">Тип команды.</param>
    /// <returns>Результат отправки команды.</returns>
    protected abstract bool SendCommand(string strReq, RtspCommandType cmdType);

    /// <summary>
    /// Устанавливает RTSP-соединение - принимает сообщения.
    /// </summary>
    /// <param name="nReceiveAttempted">Количество попыток проверок на получение данных.</param>
    /// <param name="cmdType">Тип команды.</param>
    /// <returns>Результат приема команды.</returns>
    protected abstract string ReceiveResponse(int nReceiveAttempted, RtspCommandType cmdType);

    /// <summary>
    /// Опрашивает камеру по протоколу RTSP о доступных командах.
    /// </summary>
    /// <returns>Результат опроса.</returns>
    protected abstract bool Connect();

    /// <summary>
    /// Формирует запрос "OPTIONS".
    /// </summary>
    /// <returns>Запрос "OPTIONS".</returns>
    protected abstract string BuildOptionsRequest();

    /// <summary>
    /// Разобрать ответ по опросу опций.
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidateOptionsResponse(string strReply);

    /// <summary>
    /// Формирует запрос "DESCRIBE".
    /// </summary>
    /// <returns>Запрос "DESCRIBE".</returns>
    protected abstract string BuildDescribeRequest();

    /// <summary>
    /// Разобрать ответ с описанием сессии.
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidateDescribeResponse(string strReply);

    /// <summary>
    /// Формирует запрос "SETUP" для видеопотока.
    /// </summary>
    /// <returns>Запрос "SETUP" для видеопотока.</returns>
    protected abstract string BuildSetupVideoRequest();

    /// <summary>
    /// Разобрать ответ с параметрами для видеопотока.
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidateSetupVideoResponse(string strReply);

    /// <summary>
    /// Формирует запрос "SETUP" для аудиопотока.
    /// </summary>
    /// <returns>Запрос "SETUP" для аудиопотока.</returns>
    protected abstract string BuildSetupAudioRequest();

    /// <summary>
    /// Разобрать ответ с параметрами для аудиопотока.
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidateSetupAudioResponse(string strReply);

    /// <summary>
    /// Формирует запрос "SETUP" для потока метаданных.
    /// </summary>
    /// <returns>Запрос "SETUP" для потока метаданных.</returns>
    protected abstract string BuildSetupMetadataRequest();

    /// <summary>
    /// Разобрать ответ с параметрами для потока метаданных.
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidateSetupMetadataResponse(string strReply);

    /// <summary>
    /// Формирует запрос "PLAY".
    /// </summary>
    /// <returns>Запрос "PLAY".</returns>
    protected abstract string BuildPlayRequest();

    /// <summary>
    /// Разобрать ответ на команду "PLAY".
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidatePlayResponse(string strReply);

    /// <summary>
    /// Формирует запрос "TEARDOWN".
    /// </summary>
    /// <returns>Запрос "TEARDOWN".</returns>
    protected abstract string BuildTeardownRequest();

    /// <summary>
    /// Разобрать ответ на команду "TEARDOWN".
    /// </summary>
    /// <param name="strReply">Строка с ответом.</param>
    /// <returns>true - разбор дал положительный результат, false - произошла ошибка.</returns>
    protected abstract bool ValidateTeardownResponse(string strReply);

    #endregion RTSP

    #endregion Methods - Abstract

    #region Methods - static

    /// <summary>Посылает данные камере по протоколу RTSP.</summary>
    /// <param name="stream">Сетевой поток.</param>
    /// <param name="strReq">Строка посылаемых данных на камеру.</param>
    /// <param name="cmdType">Тип команды.</param>
    /// <returns>Результат отправки.</returns>
    public static bool WriteCommand(NetworkStream stream, string strReq, RtspCommandType cmdType)
    {
        try
        {
            // A null stream or an empty request is reported as a failed send without logging.
            if ((stream == null) || string.IsNullOrEmpty(strReq))
                return false;

            // The request is sent as UTF-8 in a single write. Any exception is logged along with
            // the request text and returned as false.
            byte[] answ = Encoding.UTF8.GetBytes(strReq);
            stream.Write(answ, 0, answ.Length);
            return true;
        }
        catch (Exception ex)
        {
            // The full request text goes into the log, including any header a derived class puts
            // in it.
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + strReq);
            return false;
        }
    }

    /// <summary>Проверяет наличие данных и принимает их.</summary>
    /// <param name="stream">Сетевой поток.</param>
    /// <param name="bufSrc">Искомая последовательность байт.</param>
    /// <param name="nWaitTimeout">Время ожидания новых данных.</param>
    /// <param name="cmdType">Тип команды.</param>
    /// <returns>Принятые данные.</returns>
    public static string ReadResponse(NetworkStream stream, byte[] bufSrc, int nWaitTimeout, RtspCommandType cmdType)
    {
        try
        {
            // No reply is read for TEARDOWN, so this returns null and a caller that treats an
            // empty reply as failure will report TEARDOWN as failed.
            if ((stream == null) || (cmdType == RtspCommandType.Teardown))
                return null;
            // Starts at 100 KB and grows below, so a reply longer than this is still read whole.
            byte[] buf = new byte[102400];

            // One byte for PLAY, 5 * 1024 bytes for every other command.
            int nMinChunkSize = 1;
            if (cmdType != RtspCommandType.Play)
                nMinChunkSize = 5 * 1024;
            int nContentFindIndex = -1;
            int nReceivedLength = 0;
            int nChunkSize = 0;
            // Replies to PLAY are read one byte at a time so the loop can stop right after the
            // header terminator and leave any media bytes that follow in the stream. Other
            // commands read up to 5 KB per call.
            while ((nChunkSize = stream.Read(buf, nReceivedLength, nMinChunkSize)) > 0)
            {
                nReceivedLength += nChunkSize;

                // Keeps room for the next read of nMinChunkSize bytes at offset nReceivedLength.
                // The size doubles: 102400, then 204800, and so on.
                while ((nReceivedLength + nMinChunkSize) > buf.Length)
                {
                    Array.Resize(ref buf, buf.Length * 2);
                }
                if (cmdType == RtspCommandType.Play)
                {
                    // For PLAY only, the received bytes are searched for bufSrc from offset 0. A
                    // match at index 0 does not stop the loop, because only an index above zero
                    // breaks it.
                    nContentFindIndex = ByteSearch.IndexOf2(buf, bufSrc, 0, nReceivedLength);
                    if (nContentFindIndex > 0)
                        break;
                }
                // When nothing is buffered, the method waits once for nWaitTimeout and stops if
                // still nothing has arrived. A reply that comes later than that is cut short.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(nWaitTimeout);
                    if (!stream.DataAvailable)
                        break;
                }
            }

            // Returns an empty string when the peer closed before sending anything. Callers treat
            // this the same as a failed receive.
            string tmp = Encoding.UTF8.GetString(buf, 0, nReceivedLength);
            return tmp;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    #endregion methods - static

    #region Properties

    /// <summary>
    /// Информация о видеопотоке.
    /// </summary>
    public RtspSessionBase3 Session
    {
        get { return SessionInfo; }
    }

    /// <summary>
    /// Информация о запрашиваемом потоке.
    /// </summary>
    public RtspStreamType StreamType
    {
        // Reads and writes go straight to SessionInfo, so the session must exist before this
        // property is used.
        get { return SessionInfo.NegotiatedStreamType; }
        set { SessionInfo.NegotiatedStreamType = value; }
    }

    #endregion properties

    #region Members - public

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="strUserName">Имя пользователя на камере.</param>
    /// <param name="strUserPassword">Пароль пользователя на камере.</param>
    /// <param name="strType">Тип запрашиваемого потока.</param>
    /// <param name="strDomainName">Имя сервера.</param>
    /// <param name="nPort">Порт tcp-подключения.</param>
    /// <param name="strPath">Путь к потоку на сервере.</param>
    /// <param name="enableKeepAlive">true - поддерживать соединение.</param>
    /// <param name="useTcpTransport">true - использовать транспорт TCP.</param>
    public RtspClientBase(string strUserName, string strUserPassword, RtspStreamType strType, string strDomainName,
        int nPort, string strPath, bool enableKeepAlive, bool useTcpTransport)
    {
        Username = strUserName;
        Password = strUserPassword;
        Host = strDomainName;
        Port = nPort;
        Path = strPath;
        EnableKeepAlive = enableKeepAlive;
        UseTcpTransport = useTcpTransport;
    }

    /// <summary>
    /// Заданы учетные данные для подключения.
    /// </summary>
    public bool HasCredentials
    {
        get
        {
            // Credentials count as given when either the user name or the password is non-empty.
            if (string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Устанавливает RTSP-соединение.
    /// </summary>
    /// <returns>Результат установки соединения.</returns>
    public virtual bool StartStream()
    {
        // The steps run in RTSP order: OPTIONS via Connect, then DESCRIBE, then SETUP for each
        // stream, then PLAY. The first failure stops the chain and returns false.
        if (!Connect())
            return false;
        if (!DescribeStream())
            return false;
        // StreamType is read from the session that DESCRIBE filled in. NotSet means the
        // description gave no usable stream.
        if (this.StreamType == RtspStreamType.NotSet)
            return false;
        // Video is set up first for every type that contains video, and before audio and metadata,
        // because SetupVideo is the step that may fill in ContentBase.
        if ((this.StreamType == RtspStreamType.VideoAndAudio)
            || (this.StreamType == RtspStreamType.VideoOnly)
            || (this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            || (this.StreamType == RtspStreamType.VideoAndMetadata))
        {
            if (!SetupVideo())
                return false;
        }
        if ((this.StreamType == RtspStreamType.VideoAndAudio)
            || (this.StreamType == RtspStreamType.AudioOnly)
            || (this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata))
        {
            if (!SetupAudio())
                return false;
        }
        // Metadata is set up only together with video. There is no metadata-only type in this
        // chain.
        if ((this.StreamType == RtspStreamType.VideoAndMetadata)
            || (this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata))
        {
            if (!SetupMetadata())
                return false;
        }
        if (!Play())
            return false;
        return true;
    }

    /// <summary>Разрывает RTSP-соединение.</summary>
    /// <returns>Результат разрыва соединения.</returns>
    public virtual bool Stop()
    {
        try
        {
            // Any exception from building or sending TEARDOWN is logged here and reported as false
            // instead of reaching the caller.
            bool disconnectResult = SendTeardown();
            return disconnectResult;
        }
        catch (Exception ex) 
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    #endregion Members - public

    #region Methods - protected

    /// <summary>
    /// Опрашивает камеру по протоколу RTSP о доступных командах (опциональный).
    /// </summary>
    /// <returns>Результат опроса.</returns>
    protected bool CheckOptions()
    {
        string strOptionsRequest = BuildOptionsRequest();
        string strOptionsReply = string.Empty;

        // OPTIONS is sent without logging the request or the reply, unlike the other commands.
        if (SendAndReceive(strOptionsRequest, out strOptionsReply, ResponseTimeout, RtspCommandType.Options))
        {
            return ValidateOptionsResponse(strOptionsReply);
        }

        return false;
    }

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщение DESCRIBE.
    /// </summary>
    /// <returns>Результат отправки команды.</returns>
    protected bool DescribeStream()
    {
        bool parseResult = false;
        string describeRequest = string.Empty;
        string describeReply = string.Empty;

        // MediaPath keeps the query part including the '?'. For example, Path "/live?ch=1" gives
        // "?ch=1". Without a query, or with '?' at index 0, it is empty.
        int nStartIndex = Path.IndexOf("?");
        this.SessionInfo.MediaPath = (nStartIndex > 0) ? Path.Substring(nStartIndex) : "";

        describeRequest = BuildDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + describeRequest);

        if (SendAndReceive(describeRequest, out describeReply, ResponseTimeout, RtspCommandType.Describe))
        {
            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + describeReply);
            parseResult = ValidateDescribeResponse(describeReply);
            // When the first reply does not validate and an authentication type is set, DESCRIBE
            // is rebuilt and sent exactly once more. The request is rebuilt after validation, so
            // it can use whatever the first validation stored in the session. Only the second
            // result is returned.
            if (!parseResult && (this.Authentication != AuthenticationType.NotAuthenticated))
            {
                describeRequest = BuildDescribeRequest();
                Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + describeRequest);

                if (SendAndReceive(describeRequest, out describeReply, ResponseTimeout, RtspCommandType.Describe))
                {
                    Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + describeReply);
                    parseResult = ValidateDescribeResponse(describeReply);
                }
                else
                    return false;
            }
            return parseResult;
        }

        return false;
    }

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщение SETUP для видеопотока.
    /// </summary>
    /// <returns>Результат отправки команды.</returns>
    protected bool SetupVideo()
    {
        if (!this.SessionInfo.HasControlPath)
        {
            int nStartIndex = Path.IndexOf("?");
            this.SessionInfo.ContentBase = string.Format("rtsp://{0}{1}", Host,
                        (nStartIndex > 0) ? Path.Substring(0, nStartIndex) : Path);
        }

        string setupRequest = BuildSetupVideoRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + setupRequest);

        string setupReply = string.Empty;

        if (SendAndReceive(setupRequest, out setupReply, ResponseTimeout, RtspCommandType.SetupVideo))
        {
            Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + setupReply);
            return ValidateSetupVideoResponse(setupReply);
        }

        return false;
    }

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщение SETUP для аудиопотока.
    /// </summary>
    /// <returns>Результат отправки команды.</returns>
    protected bool SetupAudio()
    {
        string setupRequest = BuildSetupAudioRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + setupRequest);

        string setupReply = string.Empty;

        if (SendAndReceive(setupRequest, out setupReply, ResponseTimeout, RtspCommandType.SetupAudio))
        {
            Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + setupReply);
            return ValidateSetupAudioResponse(setupReply);
        }

        return false;
    }

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщение SETUP для потока метаданных.
    /// </summary>
    /// <returns>Результат отправки команды.</returns>
    protected bool SetupMetadata()
    {
        string setupRequest = BuildSetupMetadataRequest();
        Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + setupRequest);

        string setupReply = string.Empty;

        if (SendAndReceive(setupRequest, out setupReply, ResponseTimeout, RtspCommandType.SetupMetadata))
        {
            Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + setupReply);
            return ValidateSetupMetadataResponse(setupReply);
        }

        return false;
    }

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщение PLAY.
    /// </summary>
    /// <returns>Результат отправки команды.</returns>
    protected bool Play()
    {
        string playRequest = BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + playRequest);

        string playReply = string.Empty;

        if (SendAndReceive(playRequest, out playReply, ResponseTimeout, RtspCommandType.Play))
        {
            Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + playReply);
            return ValidatePlayResponse(playReply);
        }

        return false;
    }

    /// <summary>
    /// Устанавливает RTSP-соединение - посылает сообщение TEARDOWN.
    /// </summary>
    /// <returns>Результат отправки команды.</returns>
    protected bool SendTeardown()
    {
        string teardownRequest = BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + teardownRequest);

        string teardownReply = string.Empty;

        if (SendAndReceive(teardownRequest, out teardownReply, ResponseTimeout, RtspCommandType.Teardown))
        {
            Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + teardownReply);
            return ValidateTeardownResponse(teardownReply);
        }

        return false;
    }

    /// <summary>
    /// Посылает запрос и принимает ответ на него.
    /// </summary>
    /// <param name="request">Запрос.</param>
    /// <param name="strReply">Ответ.</param>
    /// <param name="numAttempts">Количество попыток получения ответа.</param>
    /// <param name="cmdType">Тип команды.</param>
    /// <returns>Результат выполнения.</returns>
    protected bool SendAndReceive(string request, out string strReply, int numAttempts,
                                  RtspCommandType cmdType)
    {
        // Set first so the out parameter is assigned on every path, including a failed send.
        strReply = string.Empty;
        try
        {
            if (!SendCommand(request, cmdType))
            {
                Logger.Log("Неудача при посылке сообщения " + cmdType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            // A null or empty reply counts as a failed receive, so the Validate methods are never
            // called with one.
            if (string.IsNullOrEmpty(strReply = ReceiveResponse(numAttempts, cmdType)))
            {
                Logger.Log("Неудача при приеме сообщения " + cmdType.ToString() + " с камеры по протоколу RTSP.");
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

    #endregion Methods - protected
}
