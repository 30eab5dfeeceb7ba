/*
 * Provides a base RTSP client that drives a camera handshake over a NetworkStream and leaves the
 * transport and message formats to subclasses. Connect runs OpenTunnel, then DESCRIBE, then SETUP
 * for video and/or audio depending on StreamType, then PLAY, and stops at the first step that
 * returns false. Each step builds its request through an abstract Build method and sends it
 * through Exchange, which calls the abstract SendCommand and ReadResponse. The reply then goes to
 * the matching abstract Validate method. StreamType reads and writes through SessionState, so
 * SessionState must be assigned before Connect or StreamType is used. The static WriteToStream and
 * ReadFromStream helpers encode and decode messages as UTF-8.
 */
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Text;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspClientBase12
{
    /// <summary>
    /// Статический метод для посылки данных камере по протоколу RTSP.
    /// </summary>
    public static bool WriteToStream(NetworkStream stream, string data, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        // A null stream or an empty string returns false without writing. A failed write is logged
        // together with the full outgoing text and also returns false, so callers see only a
        // boolean.
        try
        {
            if (stream == null || string.IsNullOrEmpty(data))
            {
                return false;
            }
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + data);
            return false;
        }
    }

    /// <summary>
    /// Статический метод для приёма данных с камеры по протоколу RTSP.
    /// </summary>
    /// <param name="stream">Поток для чтения данных.</param>
    /// <param name="responseTail">Последовательность, которой заканчивается ответ.</param>
    /// <param name="timeout">Продолжительность таймаута в миллисекундах.</param>
    /// <param name="commandType">Тип команды RTSP.</param>
    /// <returns>Данные в формате строки.</returns>
    public static string ReadFromStream(NetworkStream stream, byte[] responseTail, int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        try
        {
            // TEARDOWN gets null at once, without reading the stream. A caller such as Exchange
            // treats null as a failed read.
            if (stream == null || commandType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Teardown)
            {
                return null;
            }
            // The buffer starts at 100 KiB and grows as needed. All bytes read are kept from
            // offset 0 so the reply can be decoded in one piece at the end.
            byte[] data_buffer = new byte[102400];
            // PLAY reads one byte per call so that the loop can stop right after the terminator.
            // The bytes that follow are then left on the stream. Every other command reads up to
            // 5120 bytes per call.
            int read_messageAvailable = ((commandType != MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play)? 5120 : 1);
            int response_tailPos = -1;
            int cnt = 0;
            int i=0;
            // The loop ends when Read returns 0, which happens when the peer closes the stream.
            while ((i = stream.Read(data_buffer, cnt, read_messageAvailable)) > 0)
            {
                cnt = cnt + i;
                // The buffer doubles until the next read fits. For example, cnt = 98000 with a
                // 5120-byte chunk gives 103120, which is more than 102400, so the buffer becomes
                // 204800.
                while (cnt + read_messageAvailable > data_buffer.Length)
                {
                    Array.Resize(ref data_buffer, data_buffer.Length * 2);
                }
                if (commandType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play)
                {
                    // Only PLAY looks for responseTail, searching the bytes received so far. A
                    // match at position 0 does not end the loop, because only a position greater
                    // than 0 breaks it.
                    response_tailPos = ByteSearch.IndexOf2(data_buffer, responseTail, 0, cnt);
                    if (response_tailPos > 0)
                    {
                        break;
                    }
                }
                // When nothing is waiting, the method sleeps for timeout milliseconds once and
                // stops unless more data has arrived by then. A reply split by a longer pause is
                // returned in part.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(timeout);
                    if (!stream.DataAvailable)
                    {
                        break;
                    }
                }
            }
            
            // Only the cnt bytes actually received are decoded. If the stream closes before any
            // data arrives, the result is an empty string rather than null.
            return System.Text.Encoding.UTF8.GetString(data_buffer, 0, cnt);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <param name="onVideoData">Действие при получении видео данных</param>
    /// <param name="onAudioData">Действие при получении аудио данных</param>
    /// <param name="onError">Действие при ошибке</param>
    /// <param name="cancellationToken">Токен отмены</param>
    public abstract void StartReceiving(System.Action<byte[], bool> onVideoData,
        System.Action<byte[], bool> onAudioData,
        System.Action<byte[]> onError,
        System.Threading.CancellationToken cancellationToken);

    protected string UserName;
    protected int Port;
    protected string Password;
    protected bool UseInterleaved;
    protected bool UseKeepAlive;
    protected string Uri;
    protected string Host;
    protected MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType Authentication;

    /// <summary>
    /// Holds the parsed session, which the Session and StreamType properties expose. It is never
    /// assigned in this class.
    /// </summary>
    protected RtspParserBase3 SessionState;

    /// <summary>
    /// Максимально допустимое время в миллисекундах для приёма ответа в ожидании сообщения по RTSP.
    /// </summary>
    protected int ResponseTimeoutMs = 200;

    public RtspParserBase3 Session
    {
        get
        {
            return SessionState;
        }
    }

    public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType StreamType
    {
        get
        {
            return SessionState.StreamType;
        }
        set
        {
            SessionState.StreamType = value;
        }
    }

    public virtual bool Connect()
    {
        if (!OpenTunnel())
            return false;
        if (!SendDescribe())
            return false;
        // StreamType is read only after DESCRIBE, so any value set while the DESCRIBE reply is
        // handled decides which SETUP requests follow. None ends the connection attempt before any
        // SETUP is sent.
        if (StreamType == RtspStreamType.None)
            return false;
        // VideoAndAudio sends both SETUPs, video first. VideoOnly skips the audio SETUP, and
        // AudioOnly skips the video SETUP.
        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly)
        {
            if (!SetupVideo())
                return false;
        }
        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly)
        {
            if (!SetupAudio())
            {
                return false;
            }
        }
        if (!SendPlay())
            return false;
        return true;
    }

    public RtspClientBase12(string uri, string host, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string userName, int port, string password, bool useInterleaved, bool useKeepAlive)
    {
        Uri = uri;
        Host = host;
        UserName = userName;
        Port = port;
        Password = password;
        UseInterleaved = useInterleaved;
        UseKeepAlive = useKeepAlive;
    }

    public bool HasAddress
    {
        get
        {
            // This is true when at least one of Uri or Host is non-empty.
            if (string.IsNullOrEmpty(Uri) && string.IsNullOrEmpty(Host))
            {
                return false;
            }
            return true;
        }
    }

    public virtual bool CloseConnections()
    {
        try
        {               
            // Build and Validate calls run outside the try block in Exchange, so an exception from
            // them is caught and logged here instead.
            return SendTeardown();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        
    }

    protected bool SendOptions()
    {
        string query_Options = BuildOptionsRequest();
        string response_Options = string.Empty;

        // OPTIONS uses the same timeout and failure path as the other requests, and its reply is
        // checked only by ValidateOptionsResponse.
        if (!Exchange(query_Options, out response_Options, ResponseTimeoutMs, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Options))
        {
            return false;
        }

        return ValidateOptionsResponse(response_Options);
    }

    protected bool SendDescribe()
    {
        bool authorizationRequired = false;
        string response_tmp = string.Empty;
        string query_Describe = string.Empty;
        query_Describe = BuildDescribeRequest();

        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + query_Describe);
        if (!Exchange(query_Describe, out response_tmp, ResponseTimeoutMs, RtspCommandType.Describe))
        {
            return false;
        }

        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response_tmp);

        // The variable holds the result of the first validation. A false result triggers a second
        // attempt when Authentication is not None.
        authorizationRequired = ValidateDescribeResponse(response_tmp);

        if (!authorizationRequired && Authentication != AuthenticationType.None)
        {
            // The request is rebuilt rather than reused, so any state changed while validating the
            // first reply goes into the retry. Only the second reply decides the result.
            query_Describe = BuildDescribeRequest();
            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + query_Describe);
            if (!Exchange(query_Describe, out response_tmp, ResponseTimeoutMs, RtspCommandType.Describe))
            {
                return false;
            }

            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response_tmp);

            return ValidateDescribeResponse(response_tmp);
        }

        return ValidateDescribeResponse(response_tmp);
    }

    protected bool SetupVideo()
    {
        string query_SetupVideo = BuildSetupRequest();

        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + query_SetupVideo);
        string response_SetupVideo = string.Empty;

        if (!Exchange(query_SetupVideo, out response_SetupVideo, ResponseTimeoutMs, RtspCommandType.SetupVideo))
        {
            return false;
        }

        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response_SetupVideo);

        return ValidateSetupResponse(response_SetupVideo);
    }

    protected bool SetupAudio()
    {
        // The audio SETUP uses the session setup build and validate pair, while the video SETUP
        // uses the plain setup pair.
        string query_SetupAudio = BuildSessionSetupRequest();

        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + query_SetupAudio);
        string response_SetupAudio = string.Empty;

        if (!Exchange(query_SetupAudio, out response_SetupAudio, ResponseTimeoutMs, RtspCommandType.SetupAudio))
        {
            return false;
        }

        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response_SetupAudio);

        return ValidateSessionSetupResponse(response_SetupAudio);
    }

    protected bool SendPlay()
    {
        string query_Play = BuildPlayRequest();

        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + query_Play);
        string response_Play = string.Empty;

        // Play is passed as the command type, which ReadFromStream uses to read byte by byte and
        // stop at responseTail.
        if (!Exchange(query_Play, out response_Play, ResponseTimeoutMs, RtspCommandType.Play))
        {
            return false;
        }

        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response_Play);

        return ValidatePlayResponse(response_Play);
    }

    protected bool SendTeardown()
    {
        string query_Teardown = BuildTeardownRequest();

        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + query_Teardown);
        string response_Teardown = string.Empty;

        // Teardown is passed as the command type, and ReadFromStream returns null for it. If
        // ReadResponse uses that helper, this exchange reports failure.
        if (!Exchange(query_Teardown, out response_Teardown, ResponseTimeoutMs, RtspCommandType.Teardown))
        {
            return false;
        }

        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response_Teardown);

        return ValidateTeardownResponse(response_Teardown);
    }

    protected abstract bool SendCommand(string data, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType);

    protected abstract string ReadResponse(int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType);
    protected abstract bool OpenTunnel();
    protected abstract string BuildOptionsRequest();
    protected abstract bool ValidateOptionsResponse(string responseSDP);
    protected abstract string BuildDescribeRequest();
    protected abstract bool ValidateDescribeResponse(string responseDESCRIBE);
    protected abstract string BuildSetupRequest();
    protected abstract bool ValidateSetupResponse(string responseVideoKANAL);
    protected abstract string BuildSessionSetupRequest();
    protected abstract bool ValidateSessionSetupResponse(string responseAudioKANAL);
    protected abstract string BuildPlayRequest();
    protected abstract bool ValidatePlayResponse(string responsePLAY);
    protected abstract string BuildTeardownRequest();
    protected abstract bool ValidateTeardownResponse(string responseTEARDOWN);
    /// <summary>
    /// This four-byte sequence is available to subclasses. ReadFromStream takes such a sequence
    /// through its responseTail argument.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] {
        13,
        10,
        13,
        10};


    protected bool Exchange(string data, out string response, int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        // The response starts as empty so it is always assigned. When ReadResponse returns null,
        // the response is left as null rather than empty.
        response = string.Empty;
        try
        {
            // If the send fails, the read is skipped and the response stays empty.
            if (!SendCommand(data, commandType))
            {
                
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            if ((response = ReadResponse(timeout, commandType)) == null)
            {
                Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions from SendCommand or ReadResponse are logged and turned into false, so the
            // handshake steps only need to check the return value.
            Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }
        return true;
    }
}
