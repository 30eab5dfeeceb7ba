/*
 * Runs an RTSP client session with a camera. The base class fixes the handshake order and calls
 * abstract hooks that subclasses fill in for transport, request text and reply parsing.
 * RunHandshake opens the connection, sends DESCRIBE, then the SETUP requests the detected stream
 * type needs, then PLAY, and stops at the first false result; Stop sends TEARDOWN. Each Send step
 * builds a request, exchanges it through SendAndReceive and hands the reply text to the matching
 * Parse hook. The static WriteRequest and ReadResponse are ASCII helpers over a NetworkStream that
 * log errors and return false or null instead of throwing.
 */
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Text;

public abstract class RTSPScheme
{
    /// <summary>
    /// Sends the request as ASCII bytes in one Write call. A null stream, or a null or empty
    /// request, returns false without writing. Any exception from encoding or writing is logged
    /// with the request text and turned into false.
    /// </summary>
    public static bool WriteRequest(NetworkStream networkStream, string request, RtspCommandType commandType)
    {
        try
        {
            if ((networkStream == null) || (string.IsNullOrEmpty(request)))
            {
                return false;
            }

            byte[] byteServerRequestList = Encoding.ASCII.GetBytes(request);

            networkStream.Write(byteServerRequestList, 0, byteServerRequestList.Length);

            return true;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex,
                "Ошибка при посылке данных камере по протоколу RTSP: \n" + request);
            return false;
        }
    }

    /// <summary>
    /// Прочитать данные от камеры.
    /// </summary>
    /// <param name="networkStream">Сетевой поток, из которого читаются данные.</param>
    /// <param name="endChunk">Массив байтов - последовательность стоп-бит для чтения.</param>
    /// <param name="waitTime">Время ожидания поступления новых данных.</param>
    /// <returns>Строка, 
    /// содержащая прочитанные данные, которые возвращаются камерой 
    /// (запрошенный результат или ошибка запроса).
    /// В случае неудачи вернуть null.
    /// </returns>
    public static string ReadResponse(NetworkStream networkStream, byte[] endChunk, int waitTime, RtspCommandType commandType)
    {
        try
        {
            // Teardown returns null before any read, so a caller using this helper gets the
            // failure value for TEARDOWN.
            if ((networkStream == null) || (commandType == RtspCommandType.Teardown))
            {
                return null;
            }

            // The buffer starts at 100 KB, and the loop stops once that much has been read. Other
            // commands read up to 5 KB per call. PLAY reads one byte per call, so the end-chunk
            // search runs after every byte and the loop can stop right after the terminator,
            // leaving later bytes unread in the stream.
            const int CHECK_STOP_CHUNK_LEN = 1024 * 100;
            byte[] bytes = new byte[CHECK_STOP_CHUNK_LEN];
            int maxLength = 1;
            if (commandType != RtspCommandType.Play)
                maxLength = 1024 * 5;
            int res = -1;
            int pos = 0;
            int read = 0;

            while ((read = networkStream.Read(bytes, pos, maxLength)) > 0)
            {
                pos += read;

                if (pos >= CHECK_STOP_CHUNK_LEN)
                    break;

                // This growth keeps Read from being asked to write past the buffer end. Example:
                // with a 5120-byte limit and pos at 98000, 98000+5120 exceeds 102400, so the
                // buffer doubles to 204800; the next read pushes pos past 102400 and ends the
                // loop. With PLAY's 1-byte reads it never triggers.
                while (pos + maxLength > bytes.Length)
                    System.Array.Resize(ref bytes, bytes.Length * 2);

                if (commandType == RtspCommandType.Play)
                {
                    // Only PLAY searches for endChunk; other replies end only when data stops or
                    // the size cap is hit.
                    res = ByteSearch.IndexOf2(bytes, endChunk, 0, pos);
                    if (res > 0)
                        break;
                }

                // A pause is treated as the end of the reply. The code waits waitTime once and
                // stops if nothing has arrived, so a reply whose pieces come more than waitTime
                // apart is cut short.
                if (!networkStream.DataAvailable)
                {
                    ThreadHelper.Wait(waitTime);
                    if (!networkStream.DataAvailable)
                        break; // считали все данные
                }
            }

            // Only the first pos bytes are decoded. A zero-byte read ends the loop and returns
            // what was read so far, which may be an empty string.
            return Encoding.ASCII.GetString(bytes, 0, pos);
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");

            return null;
        }
    }
    protected int RetryCount = 1;
    /// <summary>
    /// This is the readTimeout that every Send step passes to ReceiveResponse.
    /// </summary>
    protected int ResponseTimeout = 200;
    protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };

    protected string userName;
    protected int Port;
    protected string password;
    protected bool useTcp;
    protected bool keepAlive;

    protected string cameraAddress;
    protected string cameraPath;
    protected RtpMessageProcessorBase sessionState;
    public RtpMessageProcessorBase SessionState
    {
        get { return sessionState; }
    }
    /// <summary>
    /// Forwards to the session state object, so sessionState must be set before use or a
    /// NullReferenceException follows.
    /// </summary>
    public RtspStreamType StreamType
    {
        get { return sessionState.DetectedStreamType; }
        set { sessionState.DetectedStreamType = value; }
    }
    public RTSPScheme(string _cameraAddress, string _cameraPath, RtspStreamType _type, string _userName, int _port, string _password, bool _useTcp, bool _keepAlive)
    {
        cameraAddress = _cameraAddress;
        cameraPath = _cameraPath;
        userName = _userName;
        Port = _port;
        password = _password;
        useTcp = _useTcp;
        keepAlive = _keepAlive;
    }

    public bool HasAddress
    {
        get
        {
            // True when at least one of address and path is non-empty. For example, an empty
            // address with a non-empty path still counts.
            return !((string.IsNullOrEmpty(cameraAddress)) && (string.IsNullOrEmpty(cameraPath)));
        }
    }

    /// <summary>
    /// Each step must succeed before the next runs. The first false ends the handshake with false,
    /// and this method sends no TEARDOWN on failure.
    /// </summary>
    public virtual bool RunHandshake()
    {
        if (!OpenConnection())
            return false;

        if (!SendDescribe())
            return false;

        // RunHandshake reads the stream type right after DESCRIBE, so ParseDescribeResponse must
        // have stored a value other than None by then.
        if (StreamType == RtspStreamType.None)
            return false;

        // Video SETUP is sent for VideoAndAudio and for VideoOnly; audio SETUP follows
        // for VideoAndAudio or AudioOnly. Video always goes before audio, and PLAY only after
        // every needed SETUP succeeds.
        if ((StreamType == RtspStreamType.VideoAndAudio) || (StreamType == RtspStreamType.VideoOnly))
        {
            if (!SendSetupVideo())
                return false;
        }

        if ((StreamType == RtspStreamType.VideoAndAudio) || (StreamType == RtspStreamType.AudioOnly))
        {
            if (!SendSetupAudio())
                return false;
        }

        if (!SendPlay())
            return false;

        return true;
    }

    public virtual bool Stop()
    {
        try
        {
            // SendAndReceive already catches exceptions from the transport hooks. This catch also
            // covers BuildTeardownRequest, logging and ParseTeardownResponse, logging them with an
            // empty message.
            return SendTeardown();
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    protected bool SendDescribe()
    {
        // Every Send method follows this pattern: build in the subclass, log, exchange, log the
        // reply, then let the matching Parse hook decide. A failed exchange skips parsing.
        string request = BuildDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);
        string resultString = string.Empty;
        if (!SendAndReceive(request, out resultString, ResponseTimeout, RtspCommandType.Describe))
            return false;
        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + resultString);
        return ParseDescribeResponse(resultString);
    }

    protected bool SendSetupVideo()
    {
        string request = BuildSetupVideoRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + request);
        string resultString = string.Empty;
        if (!SendAndReceive(request, out resultString, ResponseTimeout, RtspCommandType.SetupVideo))
            return false;
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + resultString);
        return ParseSetupVideoResponse(resultString);
    }

    protected bool SendSetupAudio()
    {
        string request = BuildSetupAudioRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + request);
        string resultString = string.Empty;
        if (!SendAndReceive(request, out resultString, ResponseTimeout, RtspCommandType.SetupAudio))
            return false;
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + resultString);
        return ParseSetupAudioResponse(resultString);
    }

    protected bool SendPlay()
    {
        string request = BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + request);
        string resultString = string.Empty;
        if (!SendAndReceive(request, out resultString, ResponseTimeout, RtspCommandType.Play))
            return false;
        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + resultString);
        return ParsePlayResponse(resultString);
    }

    protected bool SendTeardown()
    {
        string request = BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + request);
        string resultString = string.Empty;
        if (!SendAndReceive(request, out resultString, ResponseTimeout, RtspCommandType.Teardown))
            return false;
        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + resultString);
        return ParseTeardownResponse(resultString);
    }

    protected bool SendAndReceive(string command, out string receivedCommand,
        int readTimeout, RtspCommandType commandType)
    {
        // The out value must be assigned before any return. It stays empty if sending fails and
        // becomes null if receiving fails.
        receivedCommand = string.Empty;

        try
        {
            // The reply is read only after a successful send, so a failed send never waits on the
            // stream.
            if (!SendRequest(command, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            if ((receivedCommand = ReceiveResponse(readTimeout, commandType)) == null)
            {
                Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (System.Exception ex)
        {
            // Exceptions from the subclass transport hooks become false, so the handshake steps
            // only ever see a boolean.
            Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Subclasses receive the consumers for video and audio frame bytes here.
    /// </summary>
    public abstract void SetFrameCallbacks(Action<byte[], bool> videoCallback, Action<byte[], bool> audioCallback);
    /// <summary>
    /// SendRequest reports success as a bool. ReceiveResponse returns the reply text, and
    /// SendAndReceive counts null as failure.
    /// </summary>
    protected abstract bool SendRequest(string request, RtspCommandType commandType);
    protected abstract string ReceiveResponse(int readTimeout, RtspCommandType commandType);
    protected abstract bool OpenConnection();
    /// <summary>
    /// Each Build hook returns the request text for its step, and each Parse hook returns whether
    /// the reply lets the sequence continue.
    /// </summary>
    protected abstract string BuildDescribeRequest();
    protected abstract bool ParseDescribeResponse(string resultString);
    protected abstract string BuildSetupVideoRequest();
    protected abstract bool ParseSetupVideoResponse(string resultString);
    protected abstract string BuildSetupAudioRequest();
    protected abstract bool ParseSetupAudioResponse(string resultString);
    protected abstract string BuildPlayRequest();
    protected abstract bool ParsePlayResponse(string resultString);
    protected abstract string BuildTeardownRequest();
    protected abstract bool ParseTeardownResponse(string resultString);
}
