/*
 * Drives an RTSP session with a camera. The constructor copies RtspStreamSettings into fields and
 * into a format-specific MediaDescriptionFilter (StreamInfo). StartStreaming then runs OPTIONS,
 * DESCRIBE, the SETUP requests chosen by the stream type, and PLAY, in that order. For each step,
 * a subclass builds the request text and SendAndReceive moves it through the abstract SendCommand
 * and ReceiveResponse; a subclass Validate method checks the reply before StreamInfo parses it. A
 * 401 reply records the scheme and digest challenge in AuthType and StreamInfo, and OPTIONS and
 * DESCRIBE are each retried once after it. StartReceiving hands the negotiated channels to a
 * receiver task, and StopStreaming sends TEARDOWN.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

public abstract class RtspClientBase
{
    /// <summary>
    /// Настройки камеры
    /// </summary>
    protected RtspStreamSettings ConnectionParams;

    /// <summary>
    /// Ip-адрес камеры
    /// </summary>
    protected string Host;

    /// <summary>
    /// Rtsp-порт камеры
    /// </summary>
    protected int Port;

    /// <summary>
    /// Uri видеопотока
    /// </summary>
    protected string Path;

    /// <summary>
    /// Кодирование для узкой полосы пропускания
    /// </summary>
    protected bool NarrowBandwidth;

    /// <summary>
    /// Указывает использовать ли протокол IPv6
    /// </summary>
    protected bool Ipv6Enabled;

    /// <summary>Логин</summary>
    protected string Login;

    /// <summary>Пароль</summary>
    protected string Password;

    /// <summary>
    /// Starts at the enum default and is changed only by ParseResponseStatus when a 401 reply names
    /// Basic or Digest; BuildAuthorizationHeader and the OPTIONS/DESCRIBE retry checks read it.
    /// </summary>
    protected Basic.Protocols.RtspRtp.Rtsp.AuthenticationType AuthType;
    /// <summary>Тип авторизации</summary>
    public Basic.Protocols.RtspRtp.Rtsp.AuthenticationType CurrentAuthType { get { return AuthType; } }

    /// <summary>
    /// Данные по потоку
    /// </summary>
    protected MediaDescriptionFilter StreamInfo;

    /// <summary>
    /// Passed with ControlStream and MetadataStream to RtpParserParameters when StartReceiving
    /// starts the receiver task.
    /// </summary>
    public abstract System.IO.Stream VideoStream { get; }

    public abstract System.IO.Stream ControlStream { get; }

    public abstract System.IO.Stream MetadataStream { get; }

    /// <summary>
    /// Used in this class only by SendAndReceive; returning false there is logged and ends the
    /// current step.
    /// </summary>
    protected abstract bool SendCommand(string request, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType);

    /// <summary>
    /// Used only by SendAndReceive, where a null or empty result counts as a failed exchange.
    /// </summary>
    protected abstract string ReceiveResponse(int timeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType);

    /// <summary>
    /// Called once at the start of StartStreaming and again if OPTIONS fails, so an implementation
    /// must tolerate being called on an already opened client.
    /// </summary>
    protected abstract bool ConnectSocket();

    /// <summary>
    /// Called again for the OPTIONS retry after a 401, so it can build its text from the AuthType
    /// and digest state set from that reply.
    /// </summary>
    protected abstract string GetOptionsRequest();

    protected abstract string GetDescribeRequest();

    protected abstract bool ValidateDescribeResponse(string response);

    protected abstract string GetSetupVideoRequest();

    protected abstract bool ValidateSetupVideoResponse(string response);

    protected abstract string GetSetupAudioRequest();

    protected abstract bool ValidateSetupAudioResponse(string response);

    protected abstract string GetSetupMetadataRequest();

    protected abstract bool ValidateSetupMetadataResponse(string response);

    protected abstract string GetPlayRequest();

    protected abstract bool ValidatePlayResponse(string response);

    protected abstract string GetTeardownRequest();

    protected abstract bool ValidateTeardownResponse(string response);

    /// <summary>
    /// Отправляет запрос в сетевой поток
    /// </summary>
    public static bool SendRequest(NetworkStream stream, string request, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType)
    {
        // Every failure, including a write exception, is turned into false so callers only need
        // the return value.
        try
        {
            // A null stream or a null/empty request returns false without writing anything.
            if (stream == null || string.IsNullOrEmpty(request))
                return false;

            // The whole request is encoded as UTF-8 and written in one Write call.
            byte[] data = Encoding.UTF8.GetBytes(request);
            stream.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception e)
        {
            // The request is logged through HideCredentials so the Authorization value does not
            // reach the log.
            ErrorLogger.LogError(e, "Ошибка при посылки данных камере по протоколу RTSP: \n" + HideCredentials(request));
            return false;
        }
    }

    /// <summary>
    /// Читает ответ из сетевого потока
    /// </summary>
    public static string ReadResponse(NetworkStream stream, byte[] terminator, int timeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType)
    {
        try
        {
            // TEARDOWN replies are not read at all and yield null, as does a missing stream.
            if (stream == null || commandType == Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Teardown)
                return null;

            // Starts at 102400 bytes and doubles on demand, so a reply is never truncated by the
            // buffer size.
            byte[] buffer = new byte[102400];
            // PLAY is read one byte at a time so the loop can stop exactly at the end of the
            // reply, leaving any bytes after it unread in the stream; other commands read up to
            // 5120 bytes per call.
            int chunkSize = commandType == Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Play ? 1 : 5120;
            int expectedLength = -1;
            int received = 0;
            int read;

            while ((read = stream.Read(buffer, received, chunkSize)) > 0)
            {
                received += read;
                // Keeps room for the next read. Example: with received 98000 and chunkSize 5120,
                // 98000 + 5120 = 103120 exceeds 102400, so the buffer becomes 204800 bytes.
                while (received + chunkSize > buffer.Length)
                    Array.Resize(ref buffer, buffer.Length * 2);

                // The header is parsed only once; after expectedLength is known, later passes only
                // compare the byte count.
                if (expectedLength == -1)
                {
                    int headerEnd = BufferSearcher.IndexOf(buffer, terminator, 0, received);
                    // Keeps reading until the terminator is found; a match at index 0 is also
                    // treated as not found yet.
                    if (headerEnd <= 0)
                        continue;

                    string header = Encoding.UTF8.GetString(buffer, 0, headerEnd);
                    int contentLength;
                    // A missing, unparsable or zero Content-Length ends the read right after the
                    // header, returning whatever has been received so far.
                    if (!int.TryParse(Regex.Match(header, @"Content-Length\s*:\s*(?<value>\d+)", RegexOptions.IgnoreCase).Groups["value"].Value, out contentLength) || contentLength == 0)
                        break;

                    // headerEnd is where the terminator starts, so its length is added back.
                    // Example: terminator at 100, 4 bytes long, Content-Length 50 gives
                    // expectedLength 154.
                    expectedLength = headerEnd + contentLength + terminator.Length;
                }

                // With expectedLength still -1 this never runs, because the continue or break
                // above leaves first.
                if (received >= expectedLength)
                    break;
            }

            // Returns every byte received, which for chunked reads can include bytes past
            // expectedLength.
            return Encoding.UTF8.GetString(buffer, 0, received);
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
        }

        return null;
    }

    public MediaDescriptionFilter ActiveStreamInfo { get { return StreamInfo; } }

    /// <summary>
    /// Reads and writes StreamInfo directly; StartStreaming uses its value after DESCRIBE to choose
    /// which SETUP requests to send.
    /// </summary>
    public Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType StreamType
    {
        get { return StreamInfo.StreamType; }
        set { StreamInfo.StreamType = value; }
    }

    /// <summary>
    /// Passed as the timeout of every SendAndReceive call made by the command methods below.
    /// </summary>
    protected int RequestTimeout = 1000;

    protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };

    /// <summary>
    /// Создает rtsp-акцепт с заданными параметрами
    /// </summary>
    protected RtspClientBase(RtspStreamSettings settings)
    {
        // Throws instead of building a client without settings, so every later method can assume
        // ConnectionParams and StreamInfo are set.
        if (settings == null)
        {
            throw new Basic.Exceptions.ConnectionException("Параметры подключения RTSP отсутствуют");
        }

        Initialize(settings);
    }
    private void Initialize(RtspStreamSettings settings)
    {
        // ConnectionParams must be assigned before CreateRtspStreamInfo runs, because that method
        // switches on ConnectionParams.VideoFormat rather than on its argument.
        ConnectionParams = settings;

        Login = settings.Login;
        Password = settings.Password;

        Host = settings.DeviceAddress;
        // The port is taken from StreamIndex and the path from ProfileName; both go into every URI
        // this class builds.
        Port = settings.StreamIndex;
        Path = settings.ProfileName;
        NarrowBandwidth = settings.IsNarrowBandwidth;
        Ipv6Enabled = settings.IsIpv6Enabled;

        // This is a virtual call made during construction, so an override runs before the derived
        // class's constructor body has executed.
        StreamInfo = CreateRtspStreamInfo(ConnectionParams.VideoFormat);
        StreamInfo.IsActive = false;
        StreamInfo.Host = Host;
        StreamInfo.Port = Port;
        StreamInfo.Ipv6Enabled = Ipv6Enabled;
        StreamInfo.Path = Path;
        StreamInfo.Login = Login;
        StreamInfo.Password = Password;
        StreamInfo.IsFrameDropEnabled = settings.IsFrameDropEnabled;
        StreamInfo.IsUdpAllowed = settings.IsUdpAllowed;
        StreamInfo.IsHeartbeatEnabled = settings.IsHeartbeatEnabled;
        StreamInfo.ExtraOptions = settings.ExtraOptions;
        StreamInfo.Flags = new FlagSet { };
        StreamInfo.IsRecordingEnabled = settings.IsRecordingEnabled;
        // The first BaseUri keeps the full Path, including any query; UpdateBaseUri may replace it
        // before each SETUP.
        StreamInfo.BaseUri = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

        // Runs last, after every StreamInfo field above is assigned.
        StreamInfo.ApplySettings(ConnectionParams);
    }

    /// <summary>
    /// Maps the configured format to a parser: H264 to SdpH264VideoParser, MpegPS to
    /// Mpeg4SdpFilter, RFC5109 to JpegSdpFilter, MP4 to HevcMediaFilter. Any other value throws
    /// ConnectionException, so the constructor fails.
    /// </summary>
    protected virtual MediaDescriptionFilter CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat)
    {
        MediaDescriptionFilter result = null;
        switch (ConnectionParams.VideoFormat)
        {
            case Gardalor.Config.VideoStreamFormats.H264:
                result = new SdpH264VideoParser();
                break;

            case Gardalor.Config.VideoStreamFormats.MpegPS:
                result = new Mpeg4SdpFilter();
                break;

            case Gardalor.Config.VideoStreamFormats.RFC5109:
                result = new JpegSdpFilter();
                break;

            case Gardalor.Config.VideoStreamFormats.MP4:
                result = new HevcMediaFilter();
                break;

            default:
                throw new Basic.Exceptions.ConnectionException("Не выбран видеоформат при попытке подключения RTSP {4A43C137-9023-441F-A54B-65ED93BA91A6}");
        }

        return result;
    }

    ///<summary>Включена ли аутентификация</summary>
    public bool HasCredentials { get { return !(string.IsNullOrEmpty(Login) && string.IsNullOrEmpty(Password)) ? true : false; } }

    /// <summary>
    /// Обязательные запросы для всех камера для начала получения потока.
    /// </summary>
    public virtual bool StartStreaming()
    {
        try
        {
            // Without an opened connection no request is attempted.
            if (!ConnectSocket())
            {
                return false;
            }

            // If OPTIONS fails, the connection is opened again; when that succeeds the sequence
            // continues with DESCRIBE, so a failed OPTIONS alone does not stop streaming.
            if (!SendOptions() && !ConnectSocket())
            {
                return false;
            }

            // Описывает метод который предоставляется серверу
            if (!SendDescribe()) return false;

            // None after DESCRIBE means no usable media, so no SETUP or PLAY is sent.
            if (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.None)
            {
                return false;
            }

            // Video SETUP is sent for the four types that include video, and always before any
            // audio or metadata SETUP.
            if ((StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudio) ||
                (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoOnly) ||
                (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudioAndMetadata) ||
                StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndMetadata)
            {
                if (!SendSetupVideo()) return false;
            }

            // Audio SETUP is sent for VideoAndAudio, AudioOnly and VideoAndAudioAndMetadata; it is
            // not sent for VideoAndMetadata.
            if ((StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudio) ||
                (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.AudioOnly) ||
                (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudioAndMetadata))
            {
                if (!SendSetupAudio()) return false;
            }

            // AudioOutput uses its own SETUP and matches none of the other branches, so only this
            // SETUP precedes PLAY.
            if (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.AudioOutput)
            {
                if (!SendSetupAudioOutput()) return false;
            }

            // Metadata SETUP comes last, for MetadataOnly and the two video-plus-metadata types.
            if ((StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.MetadataOnly) ||
                (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndMetadata) ||
                (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudioAndMetadata))
            {
                if (!SendSetupMetadata()) return false;
            }

            // PLAY is sent only after every SETUP required by the stream type has succeeded.
            if (!SendPlay()) return false;

            return true;
        }
        catch (Gardalor.IpDevices.Exceptions.UnauthorizedException)
        {
            throw;
        }
        catch (Basic.Exceptions.StreamFormatException)
        {
            throw;
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "Не удалось подключиться по RTSP");
            return false;
        }
    }


    /// <summary>
    /// Обязательные запросы для всех камера для остановки получения потока.
    /// </summary>
    public virtual bool StopStreaming()
    {
        try
        {
            // Any exception from building or sending TEARDOWN is logged and turned into false.
            return SendTeardown();
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "");
            return false;
        }
    }

    protected bool SendOptions()
    {
        string request = GetOptionsRequest();

        ErrorLogger.LogMessage("Начинается отправление OPTIONS." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        // A failed send or an empty reply ends OPTIONS without parsing anything.
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Options))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + response);

        // ParseResponseStatus may set AuthType and the digest state from a 401 reply, which
        // enables the single retry below.
        bool result = ProcessOptionsResponse(response);

        // Retries only once, and only if some scheme is known; a 401 that names no scheme, while
        // AuthType is still None, ends here with false.
        if (!result && AuthType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            request = GetOptionsRequest();

            ErrorLogger.LogMessage("Начинается отправление OPTIONS." + Environment.NewLine
                 + "Запрос: " + HideCredentials(request));

            if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Options))
                return false;

            ErrorLogger.LogMessage("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + response);
            result = ProcessOptionsResponse(response);
        }

        return result;
    }
    /// <summary>
    /// Returns false for 401 and any other non-200 code, and true for 200 or when no code is found.
    /// For a 401 it also records the authentication scheme.
    /// </summary>
    protected virtual bool ParseResponseStatus(string response)
    {
        //Case 401 Unauthorized: error
        string code = ResponseParser.GetValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (!string.IsNullOrEmpty(code))
        {
            // Convert.ToInt32 throws on a non-numeric code; in StartStreaming that exception
            // reaches the general catch and yields false.
            int codeCode = Convert.ToInt32(code);

            if (codeCode == 401)
            {
                // Basic is checked first, so a reply that mentions both Basic and Digest selects
                // Basic.
                if (response.Contains("Basic"))
                    AuthType = Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic;

                else if (response.Contains("Digest"))
                {
                    // The qop variant is chosen when "qop" appears anywhere in the reply text.
                    AuthType = response.Contains("qop")
                       ? Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestAuthQop
                       : Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop;
                    // The digest state is rebuilt from each 401 reply that contains a challenge,
                    // so a new nonce replaces the old one. The URI is built with the port, like
                    // the base URI set in UpdateBaseUri.
                    StreamInfo.DigestState = new DigestAuthState(response
                                                                                        , string.Format("rtsp://{0}:{1}{2}", Host, Port, Path)
                                                                                        , string.Format("rtsp://{0}:{1}{2}", Host, Port, Path));
                }
                // Any 401 returns false, even after recording the scheme, so the caller resends
                // with credentials.
                return false;
            }

            if (codeCode != 200)
                return false;

            // A 200 reply that mentions GET_PARAMETER anywhere (case-insensitive) marks StreamInfo
            // as supporting it.
            if (response.IndexOf("GET_PARAMETER", StringComparison.InvariantCultureIgnoreCase) != -1)
                StreamInfo.SupportsGetParameter = true;
        }

        return true;
    }

    protected bool SendDescribe()
    {
        bool result = false;
        string response = string.Empty;
        string request = string.Empty;

        // Called again for the retry below, after a 401 may have changed AuthType and the digest
        // state.
        request = GetDescribeRequest();

        ErrorLogger.LogMessage("Начинается отправление DESCRIBE." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Describe))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

        // Validation is left to the subclass; StreamInfo parses the SDP only when validation
        // passes.
        result = ProcessDescribeResponse(response);

        // ProcessDescribeResponse does not call ParseResponseStatus, so this retry depends on
        // AuthType already set, for example during OPTIONS or by the subclass validation.
        if (!result && AuthType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            request = GetDescribeRequest();

            ErrorLogger.LogMessage("Начинается отправление DESCRIBE." + Environment.NewLine
                 + "Запрос: " + HideCredentials(request));

            if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Describe))
                return false;

            ErrorLogger.LogMessage("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
            result = ProcessDescribeResponse(response);
        }

        return result;
    }

    private void UpdateBaseUri()
    {
        // With recording enabled the BaseUri from Initialize is kept, including any query.
        if (!StreamInfo.IsRecordingEnabled)
        {
            int index = Path.IndexOf('?');
            string uri = Path;
            if (index != -1) uri = Path.Substring(0, index);
            StreamInfo.BaseUri = string.Format("rtsp://{0}:{1}{2}", Host, Port, uri);
        }
    }


    /// <summary>
    /// Обязательные запросы, необходимые для установления видеоканала
    /// </summary>
    protected bool SendSetupVideo()
    {
        // Refreshes BaseUri before the request text is built; the other SETUP methods do the same.
        UpdateBaseUri();

        string request = GetSetupVideoRequest();

        ErrorLogger.LogMessage("Начинается отправление SETUP VIDEO." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.SetupVideo))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

        return ProcessSetupVideoResponse(response);
    }

    /// <summary>
    /// Обязательные запросы, необходимые для установления аудиоканала
    /// </summary>
    protected bool SendSetupAudio()
    {
        UpdateBaseUri();

        string request = GetSetupAudioRequest();

        ErrorLogger.LogMessage("Начинается отправление SETUP AUDIO." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.SetupAudio))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

        return ProcessSetupAudioResponse(response);
    }

    /// <summary>
    /// Обязательные запросы, необходимые для установления аудиоканала
    /// </summary>
    protected bool SendSetupAudioOutput()
    {
        UpdateBaseUri();

        // Goes through SendAndReceive with the SetupAudio command type, so it is sent and read the
        // same way as an audio SETUP.
        string request = GetSetupAudioOutputRequest();

        ErrorLogger.LogMessage("Начинается отправление SETUP AUDIO OUTPUT." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.SetupAudio))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос SETUP AUDIO OUTPUT." + Environment.NewLine + "Ответ: " + response);

        if (StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.AudioOutput)
        {
            return ProcessAudioOutputResponse(response);
        }
        return ProcessAudioOutputResponse(response);
    }

    /// <summary>
    /// Returns an empty string by default; subclasses that send an audio-output SETUP override it.
    /// </summary>
    protected virtual string GetSetupAudioOutputRequest()
    {
        return "";
    }

    /// <summary>
    /// By default an audio-output reply is checked the same way as an audio SETUP reply.
    /// </summary>
    protected virtual bool ValidateAudioOutputResponse(string response)
    {
        return ValidateSetupAudioResponse(response);
    }

    /// <summary>
    /// Обязательные запросы, необходимые для установления метаданных
    /// </summary>
    protected bool SendSetupMetadata()
    {
        UpdateBaseUri();

        string request = GetSetupMetadataRequest();

        ErrorLogger.LogMessage("Начинается отправление SETUP METADATA." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.SetupMetadata))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + response);

        return ProcessSetupMetadataResponse(response);
    }


    /// <summary>
    /// Обязательные запросы, необходимые для установления начала передачи данных
    /// </summary>
    protected bool SendPlay()
    {
        string request = GetPlayRequest();

        ErrorLogger.LogMessage("Начинается отправление PLAY." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Play))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

        // The PLAY reply is only validated by the subclass; StreamInfo does not parse it.
        return ValidatePlayResponse(response);
    }

    /// <summary>
    /// Обязательные запросы, необходимые для окончания передачи данных
    /// </summary>
    protected bool SendTeardown()
    {
        string request = GetTeardownRequest();

        ErrorLogger.LogMessage("Начинается отправление TEARDOWN." + Environment.NewLine
            + "Запрос: " + HideCredentials(request));

        string response = string.Empty;
        // The TEARDOWN reply depends on the subclass ReceiveResponse; a null or empty reply counts
        // as failure here.
        if (!SendAndReceive(request, out response, RequestTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Teardown))
            return false;

        ErrorLogger.LogMessage("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);

        return ValidateTeardownResponse(response);
    }

    /// <summary>
    /// Wraps one request/reply exchange: send, then read. A send failure, an empty reply or any
    /// exception is logged and returns false.
    /// </summary>
    protected bool SendAndReceive(string request, out string response, int timeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType)
    {
        // Set first so the out value is defined on every return path, including the catch.
        response = string.Empty;

        try
        {
            if (!SendCommand(request, commandType))
            {
                ErrorLogger.LogMessage("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            response = ReceiveResponse(timeout, commandType);
            if (string.IsNullOrEmpty(response))
            {
                ErrorLogger.LogMessage("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Keeps the header name and the first token after it, and replaces the rest of the line.
    /// Example: "Authorization: Digest username=..." becomes "Authorization: Digest ***". The
    /// header name is matched case-insensitively on any line.
    /// </summary>
    private static string HideCredentials(string request)
    {
        if (string.IsNullOrEmpty(request)) return request;
        return Regex.Replace(request, @"(?im)^(Authorization[ \t]*:[ \t]*\S+)[^\r\n]*", "$1 ***");
    }

    /// <summary>
    /// OPTIONS replies are judged only by the status line, through the virtual ParseResponseStatus.
    /// </summary>
    private bool ProcessOptionsResponse(string response)
    {
        if (!ParseResponseStatus(response)) return false;
        return true;
    }

    /// <summary>
    /// The Process helpers share one order: the subclass Validate method first, then StreamInfo
    /// parses the reply only if validation passed.
    /// </summary>
    private bool ProcessDescribeResponse(string response)
    {
        if (!ValidateDescribeResponse(response)) return false;
        return StreamInfo.ProcessDescribeResponse(response, false);
    }

    private bool ProcessSetupVideoResponse(string response)
    {
        if (!ValidateSetupVideoResponse(response)) return false;
        return StreamInfo.ProcessSetupVideoResponse(response, false);
    }

    private bool ProcessSetupAudioResponse(string response)
    {
        if (!ValidateSetupAudioResponse(response)) return false;
        return StreamInfo.ProcessSetupAudioResponse(response, false);
    }

    private bool ProcessAudioOutputResponse(string response)
    {
        if (!ValidateAudioOutputResponse(response)) return false;
        return StreamInfo.ProcessAudioOutputResponse(response, false);
    }

    private bool ProcessSetupMetadataResponse(string response)
    {
        if (!ValidateSetupMetadataResponse(response)) return false;
        return StreamInfo.ProcessSetupMetadataResponse(response, false);
    }

    
    /// <param name="frame">Делегат для обработки фреймов RTP</param>
    /// <param name="audioFrame">Делегат для обработки фреймов с аудиоданными</param>
    /// <param name="metadataFrame">Делегат для обработки фреймов с метаданными</param>
    /// <param name="onNonRtpInterleavedStreamData">Делегат для обработки фреймов с данными которые не являются RTP и RTCP</param>
    [System.Obsolete("Устарело от 23.12.2013. Оставлено для совместимости со старыми реализациями", false)]
    public virtual void StartReceiving(
        Action<Basic.Data.ByteDataChunk, bool, double> frame,
        Action<Basic.Data.ByteDataChunk, bool, double> audioFrame,
        Action<Basic.Data.ByteDataChunk, bool, double> metadataFrame,
        Action<Basic.Data.ByteDataChunk> onNonRtpInterleavedStreamData)
    {
        // One RtspInterleavedInfo per media type present, each with its channel pair, media info
        // and callback; the same non-RTP callback is shared by all.
        List<RtspInterleavedInfo> infos = new List<RtspInterleavedInfo>();

        // Video is added for the four stream types that include video, using the channel numbers
        // stored in StreamInfo.
        if (StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudio ||
            StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoOnly ||
            StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudioAndMetadata ||
            StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndMetadata)
        {
            RtspInterleavedInfo rtspVideoInfo = new RtspInterleavedInfo(Convert.ToByte(StreamInfo.VideoRtpChannel),
                                                                                                    Convert.ToByte(StreamInfo.VideoRtcpChannel),
                                                                                                    StreamInfo.VideoMediaInfo,
                                                                                                    null,
                                                                                                    false,
                                                                                                    frame,
                                                                                                    onNonRtpInterleavedStreamData);
            infos.Add(rtspVideoInfo);
        }

        // Audio is added for VideoAndAudio, AudioOnly and VideoAndAudioAndMetadata, with the
        // audioFrame callback.
        if (StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudio ||
            StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.AudioOnly ||
            StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudioAndMetadata)
        {
            RtspInterleavedInfo rtspAudioInfo = new RtspInterleavedInfo(Convert.ToByte(StreamInfo.AudioRtpChannel),
                                                                                                    Convert.ToByte(StreamInfo.AudioRtcpChannel),
                                                                                                    StreamInfo.AudioMediaInfo,
                                                                                                    null,
                                                                                                    false,
                                                                                                    audioFrame,
                                                                                                    onNonRtpInterleavedStreamData);
            infos.Add(rtspAudioInfo);
        }

        // A metadata entry is added only for VideoAndMetadata and VideoAndAudioAndMetadata.
        if (StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndMetadata ||
            StreamInfo.StreamType == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndAudioAndMetadata)
        {
            RtspInterleavedInfo rtspMetadataInfo = new RtspInterleavedInfo(Convert.ToByte(StreamInfo.MetadataRtpChannel),
                                                                                                    Convert.ToByte(StreamInfo.MetadataRtcpChannel),
                                                                                                    StreamInfo.MetadataMediaInfo,
                                                                                                    null,
                                                                                                    false,
                                                                                                    metadataFrame,
                                                                                                    onNonRtpInterleavedStreamData);
            infos.Add(rtspMetadataInfo);
        }

        // When no entry was added, for example for AudioOutput or None, an exception is thrown
        // instead of starting a receiver.
        if (infos.Count > 0)
        {
            // The receiver gets all three streams, the channel list, StreamInfo and the current
            // AuthType.
            RtpParserParameters parameters = new RtpParserParameters(ControlStream, VideoStream, MetadataStream, infos, StreamInfo, AuthType);
            Rtsp_Rtp_Receiver_Task rs = new Rtsp_Rtp_Receiver_Task();
            rs.InitializeParameters(parameters);
            rs.StartReceiving();
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");

    }

    /// <summary>
    /// Builds the Authorization header value for the current AuthType; any other value, including
    /// None, yields an empty string. Digest values come from StreamInfo.DigestState, set from the
    /// latest 401 reply.
    /// </summary>
    protected string BuildAuthorizationHeader(string uri)
    {
        string result = "";

        if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
            result = "Basic " + AuthHeaderBuilder.BuildBasic(Login, Password);

        else if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop)
            result = "Digest " + AuthHeaderBuilder.BuildDigest(Login, Password,
                StreamInfo.DigestState.Realm,
                StreamInfo.DigestState.Nonce, uri,
                StreamInfo.DigestState.Method,
                StreamInfo.DigestState.Uri);

        else if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestAuthQop)
        {
            string digest = "Digest ";
            string login = Login;
            string pwd = Password;
            string realm = StreamInfo.DigestState.Realm;
            string nonce = StreamInfo.DigestState.Nonce;
            DigestAuthState helper = StreamInfo.DigestState;
            // The nonce count on the shared digest state is increased before each header, so
            // consecutive headers get consecutive counts (from 0 the first is 1, then 2). A new
            // 401 challenge replaces the state object and its count.
            int nc = ++helper.NonceCount;
            result = digest + AuthHeaderBuilder.BuildDigestQop(login, pwd,
                                                                                        realm, nonce, nc,
                                                                                        StreamInfo.DigestState.ClientNonce,
                                                                                        StreamInfo.DigestState.Qop,
                                                                                        uri,
                                                                                        StreamInfo.DigestState.Method,
                                                                                        StreamInfo.DigestState.Uri);
        }

        return result;
    }
}
