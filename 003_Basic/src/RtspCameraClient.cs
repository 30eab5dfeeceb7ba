using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using System.IO;

/// <summary>
/// Класс для работы с объектом профиля камеры.
/// </summary>
public class RtspCameraClient : RtspClientBase
{
    /// <summary>
    /// TCP-клиент.
    /// </summary>
    protected ITcpClient CameraConnection = null;

    /// <summary>
    /// Фабрика TCP-клиентов.
    /// </summary>
    protected readonly ITcpClientFactory ConnectionFactory = null;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="profile">Профиль камеры.</param>
    /// <param name="factory">Фабрика создания объектов TcpClient</param>
    public RtspCameraClient(RtspStreamSettings profile, ITcpClientFactory factory)
        : base(profile)
    {
        ConnectionFactory = factory;
    }

    /// <summary>
    /// Поток данных аудио (поток TCP-соединения).
    /// </summary>
    public override Stream AudioStream
    {
        // All streams share the single TCP connection and are told apart by interleaved channel;
        // this throws if called before ConnectSocket or after StopStreaming, when the connection
        // is null.
        get
        {
            return CameraConnection.GetStream();
        }
    }

    /// <summary>
    /// Поток данных видео (поток TCP-соединения).
    /// </summary>
    public override Stream VideoStream
    {
        get
        {
            return CameraConnection.GetStream();
        }
    }

    /// <summary>
    /// Поток метаданных (тот же поток, что и для аудио).
    /// </summary>
    public override Stream MetadataStream
    {
        // Metadata is read from the same connection stream as audio and video.
        get
        {
            return AudioStream;
        }
    }

    /// <summary>
    /// Закрытие интерфейса связи.
    /// </summary>
    /// <returns>Результат закрытия.</returns>
    public override bool StopStreaming()
    {
        // The base cleanup runs first; its result is returned only if closing the connection did
        // not throw.
        bool isClosed = base.StopStreaming();

        try
        {
            if (CameraConnection != null)
            {
                // Minimal timeouts keep Close from waiting long on a camera that no longer
                // answers.
                CameraConnection.SendTimeout = 1;
                CameraConnection.ReceiveTimeout = 1;
                CameraConnection.Close();
                CameraConnection = null;
            }
        }
        catch (Exception e)
        {
            ErrorLogger.ExceptionLast(e, "");
            // A failure while closing reports false even if the base stop succeeded.
            return false;
        }

        return isClosed;
    }

    /// <summary>
    /// Установление интерфейса связи с камерой.
    /// </summary>
    /// <returns>Результат установления связи.</returns>
    protected override bool ConnectSocket()
    {
        try
        {
            // Any previous connection is closed before a new one is created, so only one
            // connection is ever held.
            if (CameraConnection != null)
            {
                CameraConnection.Close();
                CameraConnection = null;
            }
            CameraConnection = ConnectionFactory.CreateTcpClient(NarrowBandwidth, Ipv6Enabled);

            // For a push channel the channel id is passed to Connect as the address instead of the
            // camera host.
            string remoteAddr = ConnectionParams.IsPushChannel ? ConnectionParams.ChannelId.ToString() : Host;

            CameraConnection.Connect(remoteAddr, Port);
            return true;
        }
        catch (Exception e)
        {
            // On failure the partly created client is released, so CameraConnection is null after
            // a false result.
            if (CameraConnection != null)
            {
                CameraConnection.Close();
                CameraConnection = null;
            }
            ErrorLogger.Trace(String.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Отправка данных камере по протоколу RTSP при установлении соединения и согласовании параметров настройки.
    /// </summary>
    /// <param name="data">Данные для передачи.</param>
    /// <param name="commandType">Тип команды</param>
    /// <returns>Результат отправки.</returns>
    protected override bool SendCommand(string data, RtspCommandType commandType)
    {
        try
        {
            // Returns false without sending when there is no connection, so the caller can tell
            // this apart from a send error only through the log.
            if (CameraConnection != null && CameraConnection.GetStream() != null)
            {
                return RtspClientBase.SendRequest(CameraConnection.GetStream(), data, commandType);
            }
            return false;
        }
        catch (Exception e)
        {
            ErrorLogger.ExceptionLast(e, "Ошибка при посылки данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Чтение ответа от камеры по протоколу RTSP при установлении соединения.
    /// </summary>
    /// <param name="timeout">Таймаут.</param>
    /// <param name="commandType">Тип команды</param>
    /// <returns>Данные об ответе, нулл в случае ошибки или отсутствия данных.</returns>
    protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
    {
        try
        {
            // A null result covers both a missing connection and a read error.
            if (CameraConnection != null && CameraConnection.GetStream() != null)
            {
                return RtspClientBase.ReadResponse(CameraConnection.GetStream(), HeaderTerminator, timeout, commandType);
            }
            return null;
        }
        catch(Exception e)
        {
            ErrorLogger.ExceptionLast(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "OPTIONS".
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetOptionsRequest()
    {
        // CSeq is incremented on every request build, so building a request that is never sent
        // still moves the sequence forward.
        string headersOption = String.Format("OPTIONS rtsp://{0}:{1}{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\n",
                                            Host, Port, Path,
                                            StreamInfo.CSeq++, StreamInfo.UserAgent);

        // The Authorization header is added only after a 401 challenge has set AuthType in the
        // DESCRIBE check.
        if(AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("OPTIONS");
            headersOption += String.Format("Authorization: {0}\r\n", authorizationString);
        }

        // The empty line ends the header block; without it the camera keeps waiting for more
        // headers.
        headersOption += "\r\n";
        return headersOption;
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "DESCRIBE".
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetDescribeRequest()
    {
        string headersDescribe = String.Format("DESCRIBE rtsp://{0}:{1}{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nAccept: application/sdp\r\n",
                                                Host, Port, Path,
                                                StreamInfo.CSeq++, StreamInfo.UserAgent);

        if(AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("DESCRIBE");
            headersDescribe += String.Format("Authorization: {0}\r\n", authorizationString);
        }

        headersDescribe += "\r\n";
        return headersDescribe;
    }

    /// <summary>
    /// Определение положительного ответа на запрос информации о камере.
    /// </summary>
    /// <param name="data">Строка ответа.</param>
    /// <returns>Результат проверки.</returns>
    protected override bool ValidateDescribeResponse(string data)
    {
        // The text after "RTSP/1.0" up to the next space is taken as the status code; an empty
        // result means the status line was not found, and a non-numeric result makes
        // Convert.ToInt32 throw.
        string result = ResponseParser.splitFindString(data, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        //проверка на запрос аутентификации
        if (result != "" && Convert.ToInt32(result) == 401)
        {
            // A 401 while credentials are already being sent means they were rejected, so the
            // client stops retrying instead of looping on authentication.
            if (AuthType != AuthenticationType.None)
            {
                throw new Gardalor.IpDevices.Exceptions.UnauthorizedException();
            }

            // Basic is chosen only when Digest is not offered, so a challenge that mentions both
            // schemes is answered with Digest.
            if(data.Contains("Basic") && !data.Contains("Digest"))
            {
                AuthType = AuthenticationType.Basic;
            }
            else if(data.Contains("Digest"))
            {
                // The presence of "qop" anywhere in the response selects the qop=auth variant; the
                // digest state is built from this challenge and the request URI so later requests
                // can sign against it.
                AuthType = data.Contains("qop") ? AuthenticationType.Digest_Qop_Auth : AuthenticationType.Digest;
                StreamInfo.DigestAuth = new DigestAuthState(data, String.Format("rtsp://{0}:{1}{2}", Host, Port, Path), String.Format("rtsp://{0}:{1}{2}", Host, Port, Path));
            }

            // Returning false after setting AuthType makes the caller repeat DESCRIBE, this time
            // with an Authorization header.
            return false; //повторный запрос информации на новом соединении
        }
        else if (result == String.Empty || Convert.ToInt32(result) != 200)
        {
            return false; //неверный ответ
        }

        return true;
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "SETUP" видеопотока.
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetSetupVideoRequest()
    {
        string video = StreamInfo.Url;
        video = StreamInfo.VideoUrl == "" ? video + (video.Substring(video.Length - 1) == "/" ? StreamInfo.VideoTrack : "/" + StreamInfo.VideoTrack) : StreamInfo.VideoUrl;

        // Each SETUP consumes two consecutive interleaved channel numbers, evaluated left to
        // right: starting from 0 video gets 0-1, audio 2-3, metadata 4-5. The order in which the
        // SETUP requests are built therefore fixes which channels each stream is assigned.
        string headersVideoSetup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={3}-{4}\r\n",
                                                    video, StreamInfo.CSeq++, StreamInfo.UserAgent,
                                                    StreamInfo.InterleavedChannel++, StreamInfo.InterleavedChannel++);

        if (AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("SETUP");
            headersVideoSetup += String.Format("Authorization: {0}\r\n", authorizationString);
        }

        headersVideoSetup += "\r\n";
        return headersVideoSetup;
    }

    /// <summary>
    /// Анализ ответа на команду "SETUP" видеопотока.
    /// </summary>
    /// <param name="data">Ответ на запрос информации видеопотока.</param>
    /// <returns>Результат анализа.</returns>
    protected override bool ValidateSetupVideoResponse(string data)
    {
        string result = ResponseParser.splitFindString(data, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "SETUP" аудиопотока.
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetSetupAudioRequest()
    {
        string audio = StreamInfo.Url;
        audio = StreamInfo.AudioUrl == "" ? audio + (audio.Substring(audio.Length - 1) == "/" ? StreamInfo.AudioTrack : "/" + StreamInfo.AudioTrack) : StreamInfo.AudioUrl;

        // Unlike the video SETUP, this request carries the Session header, so the video SETUP must
        // have succeeded and set SessionId first.
        string headersAudioSetup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n",
                                                    audio, StreamInfo.CSeq++, StreamInfo.SessionId,  StreamInfo.UserAgent,
                                                    StreamInfo.InterleavedChannel++, StreamInfo.InterleavedChannel++);

        if (AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("SETUP");
            headersAudioSetup += String.Format("Authorization: {0}\r\n", authorizationString);
        }

        headersAudioSetup += "\r\n";
        return headersAudioSetup;
    }

    /// <summary>
    /// Анализ ответа на команду "SETUP" аудиопотока.
    /// </summary>
    /// <param name="data">Ответ на запрос информации аудиопотока.</param>
    /// <returns>Результат анализа.</returns>
    protected override bool ValidateSetupAudioResponse(string data)
    {
        string result = ResponseParser.splitFindString(data, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "SETUP" метаданных.
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetSetupMetadataRequest()
    {
        string meta = StreamInfo.Url;
        meta = StreamInfo.MetadataUrl == "" ? meta + (meta.Substring(meta.Length - 1) == "/" ? StreamInfo.MetadataTrack : "/" + StreamInfo.MetadataTrack) : StreamInfo.MetadataUrl;

        string headersMetaSetup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n",
                                                meta, StreamInfo.CSeq++, StreamInfo.SessionId,  StreamInfo.UserAgent,
                                                StreamInfo.InterleavedChannel++, StreamInfo.InterleavedChannel++);

        if (AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("SETUP");
            headersMetaSetup += String.Format("Authorization: {0}\r\n", authorizationString);
        }

        headersMetaSetup += "\r\n";
        return headersMetaSetup;
    }

    /// <summary>
    /// Анализ ответа на команду "SETUP" метаданных.
    /// </summary>
    /// <param name="data">Ответ на запрос информации метаданных.</param>
    /// <returns>Результат анализа.</returns>
    protected override bool ValidateSetupMetadataResponse(string data)
    {
        string result = ResponseParser.splitFindString(data, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "PLAY".
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetPlayRequest()
    {
        // Range npt=0.000- asks the camera to play from the start with no end point.
        string headerPlay = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n",
                                           StreamInfo.Url, StreamInfo.CSeq++, StreamInfo.UserAgent,
                                           StreamInfo.SessionId);

        if(AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("PLAY");
            headerPlay += String.Format("Authorization: {0}\r\n",  authorizationString);
        }

        headerPlay += "\r\n";
        return headerPlay;
    }

    /// <summary>
    /// Анализ ответа на команду "PLAY".
    /// </summary>
    /// <param name="data">Ответ на запрос.</param>
    /// <returns>Результат анализа.</returns>
    protected override bool ValidatePlayResponse(string data)
    {
        // Only status 200 is accepted; any other success code counts as failure.
        string result = ResponseParser.splitFindString(data, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Формирование RTSP заголовка команды "TEARDOWN".
    /// </summary>
    /// <returns>Заголовок команды.</returns>
    protected override string GetTeardownRequest()
    {
        // TEARDOWN uses the aggregate Url with the session id, so it ends every stream set up on
        // the session at once.
        string headerPlay = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n", StreamInfo.Url,
                                           StreamInfo.CSeq++, StreamInfo.UserAgent, StreamInfo.SessionId);

        if (AuthType != AuthenticationType.None)
        {
            string authorizationString = BuildAuthorizationHeader("TEARDOWN");
            headerPlay += String.Format("Authorization: {0}\r\n", authorizationString);
        }

        headerPlay += "\r\n";
        return headerPlay;
    }

    /// <summary>
    /// Анализ ответа на команду "TEARDOWN".
    /// </summary>
    /// <param name="data">Ответ на запрос.</param>
    /// <returns>Результат анализа.</returns>
    protected override bool ValidateTeardownResponse(string data)
    {
        string result = ResponseParser.splitFindString(data, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }
}
