using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using AuthenticationType = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType;

public abstract class RtspClientBase8 {
    protected string Host;
    protected int Port;
    /// <summary>
    /// The default wait, in milliseconds, that each exchange passes on as the per-read timeout.
    /// </summary>
    protected int ReceiveTimeout = 200;
    /// <summary>
    /// This is CR LF CR LF, the blank line that ends the header block of an RTSP reply.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };
    protected string Path;
    protected bool UseTcp;
    protected bool AllowRedirect;

    protected string ServerUrl;
    protected string UserName;
    protected AuthenticationType AuthType;

    /// <summary>
    /// Holds the parsed session state shared by all the steps. OpenSession and the Send methods use
    /// it without any null check.
    /// </summary>
    protected RtspParserBase4 SessionInfo;

    public RtspParserBase4 Session {
        get { return SessionInfo; }
    }

    /// <summary>
    /// Reads and writes go through SessionInfo, so it must be set before this property is used.
    /// </summary>
    public RtspStreamType StreamType {
        get { return SessionInfo.ResultStreamType; }
        set { SessionInfo.ResultStreamType = value; }
    }

    public RtspClientBase8(string login, string password, RtspStreamType streamType, string hostName, int port, string uri, bool useRtpOverUdp, bool useRtpOverRtsp)
    {
        ServerUrl = login;
        UserName = password;
        Host = hostName;
        Port = port;
        Path = uri;
        UseTcp = useRtpOverUdp;
        AllowRedirect = useRtpOverRtsp;
    }

    /// <summary>
    /// True when at least one of the two fields holds a value.
    /// </summary>
    public bool HasAddress { get { if (string.IsNullOrEmpty(ServerUrl) && string.IsNullOrEmpty(UserName)) return false; return true; } }

    /// <summary>
    /// Связаться с камерой и начать воспроизведение данных с нее
    /// </summary>
    public virtual bool OpenSession() {
        // Обмен запросами с сервером
        if (!Connect()) return false;
        if (!SendDescribe()) return false;  // sendDescribeCommand - прием ответа от камеры, разбор ответа камеры; обработка информации о видеопотоке
        // StreamType is set while the DESCRIBE reply is parsed. Undefined means the reply gave no
        // usable track, so no SETUP is sent.
        if (StreamType == RtspStreamType.Undefined) return false;
        // SETUP requests go out in a fixed order: video, then audio, then metadata, followed by
        // PLAY. Any single failure ends the whole session setup with false.
        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly || StreamType == RtspStreamType.VideoaAndAudioAndMetadata || StreamType == RtspStreamType.VideoAndMetadata)
        {
            if (!SendSetupVideo()) return false; // sendSetupVideoCommand
        }

        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            if (!SendSetupAudio()) return false;   // sendSetupAudioCommand
        if (StreamType == RtspStreamType.VideoAndMetadata || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            if (!SendSetupMetadata()) return false; // sendSetupMetadataCommand
        if (!SendPlay()) return false; // sendPlayCommand - начало воспроизведения
        return true;
    }

    /// <summary>
    /// Завершить связь с камерой
    /// </summary>
    public virtual bool StopSession() {
        try
        {
            return SendTeardown(); // sendTeardownCommand
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос OPTIONS и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода)
    /// </summary>
    protected bool SendOptions() {
        string request = BuildOptionsRequest();
        string answer = string.Empty;

        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.Options))
            return false;

        return CheckOptionsResponse(answer);
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос DESCRIBE и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода), разбирает полученные данные
    /// </summary>
    protected bool SendDescribe()
    {
        bool returnValue = false;
        string request = string.Empty;
        string answer = string.Empty;

        {
            // Keeps the query part, including the "?", for the driver's request builders. An index
            // of 0 counts as having no query, so a path that starts with "?" yields an empty query
            // string.
            var idx = Path.IndexOf("?");
            SessionInfo.QueryString = (idx > 0) ? Path.Substring(idx) : "";
        }
        request = BuildDescribeRequest();

        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.Describe))
            return false;

        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + answer);

        returnValue = CheckDescribeResponse(answer);
        // A failed DESCRIBE is retried once, only when the check has set AuthType. The second
        // request is built again so that it can carry the authorization the camera asked for.
        if (!returnValue && AuthType != AuthenticationType.Undefined)
        {
            request = BuildDescribeRequest();
            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));
            if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.Describe))
                return false;

            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + answer);

            returnValue = CheckDescribeResponse(answer);
        }

        return returnValue;
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос SETUP VIDEO и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода), разбирает полученные данные
    /// </summary>
    protected bool SendSetupVideo()
    {
        string request, answer;

        if (!SessionInfo.HasContentBase)
        {
            var idx = Path.IndexOf("?");
            SessionInfo.ContentBase = string.Format("rtsp://{0}{1}", Host, (idx > 0) ? Path.Substring(0, idx) : Path);
        }
        request = BuildSetupVideoRequest();

        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        answer = string.Empty;
        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.SetupVideo))
            return false;

        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + answer);

        return CheckSetupVideoResponse(answer);
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос SETUP AUDIO и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода), разбирает полученные данные
    /// </summary>
    protected bool SendSetupAudio()
    {
        string request = BuildSetupAudioRequest();

        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.SetupAudio))
            return false;

        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + answer);

        return CheckSetupAudioResponse(answer);
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос SETUP METADATA и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода), разбирает полученные данные
    /// </summary>
    protected bool SendSetupMetadata()
    {
        string request = BuildSetupMetadataRequest();

        Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.SetupMetadata))
            return false;

        Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + answer);

        return CheckSetupMetadataResponse(answer);
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос PLAY и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода), разбирает полученные данные
    /// </summary>
    protected bool SendPlay()
    {
        string request = BuildPlayRequest();

        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.Play))
            return false;

        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + answer);

        return CheckPlayResponse(answer);
    }

    /// <summary>
    /// Посылает на камеру RTSP-запрос TEARDOWN и принимает ответ камеры
    /// (отсылка запроса производится в пределах данного метода), разбирает полученные данные
    /// </summary>
    protected bool SendTeardown()
    {
        string request = BuildTeardownRequest();

        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, ReceiveTimeout, RtspCommandType.Teardown))
            return false;

        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + answer);

        return CheckTeardownResponse(answer);
    }

    /// <summary>
    /// Метод производит отсылку запроса на камеру и принимает от нее ответ
    /// </summary>
    protected bool SendAndReceive(string request, out string answer, int msWaitTimeoutForEachReading, RtspCommandType command)
    {
        answer = string.Empty;
        try
        {
            if (!SendCommand(request, command))
            {
                Logger.Log("Неудача при посылке сообщения " + command.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            if ((answer = ReceiveResponse(msWaitTimeoutForEachReading, command)) == null)
            {
                Logger.Log("Неудача при приеме сообщения " + command.ToString() + " с камеры по протоколу RTSP.");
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
    /// Метод посылает данные камере по RTSP
    /// </summary>
    public static bool SendRequest(NetworkStream stream, string request, RtspCommandType command)
    {
        try
        {
            if (stream == null || string.IsNullOrEmpty(request))
                return false;

            // Logging of a failed send masks the Authorization line.
            byte[] send = System.Text.Encoding.UTF8.GetBytes(request);
            stream.Write(send, 0, send.Length);
            return true;
        }
        catch(Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + HideCredentials(request));
            return false;
        }
    }

    /// <summary>
    /// Метод принимает данные с камеры по RTSP. Ждет ответа 
    /// не более msWaitTimeoutForEachReading миллисекунд за один прием. 
    /// </summary>
    /// <param name="stream">Открытый NetworkStream</param>
    /// <param name="endingSequence">Окончание ответа от камеры. Для команды PLAY прием продолжается, пока не распознается данный байтовый массив.
    /// </param>
    /// <param name="msWaitTimeoutForEachReading">Сколько ждать поступления новых данных, если они еще не пришли.
    /// </param>
    public static string ReadResponse(NetworkStream stream, byte[] endingSequence, int msWaitTimeoutForEachReading, RtspCommandType command)
    {
        try
        {
            // TEARDOWN never gets a reply read here, so SendAndReceive reports failure for it when
            // a driver's ReceiveResponse relies on this method.
            if (stream == null || command == RtspCommandType.Teardown)
                return null;
            // The initial buffer is 100 KB and is only ever grown, never shrunk.
            byte[] buffer = new byte[102400];
            int minLenToEnd = 1;

            // Only PLAY reads one byte at a time, so the scan for the ending sequence can stop as
            // soon as it appears. Data after the reply is then left in the stream for the
            // streaming code. Other commands read in chunks of up to 5 KB.
            if (command != RtspCommandType.Play)
                minLenToEnd = 5 * 1024;
            int idxEndSeq = -1;
            int totalRead = 0;
            int numRead = 0;
            // The loop ends when Read returns 0 (peer closed), when the PLAY terminator is found,
            // or when no further data arrives within one wait period.
            while ((numRead = stream.Read(buffer, totalRead, minLenToEnd)) > 0)
            {
                totalRead += numRead;

                // Grows the buffer before the next read, because each Read asks for minLenToEnd
                // bytes starting at totalRead and must not run past the end. Starting at 102400
                // bytes with a 5120-byte request, the first doubling to 204800 happens once
                // totalRead passes 97280.
                while (totalRead + minLenToEnd > buffer.Length)
                    Array.Resize(ref buffer, buffer.Length * 2);

                if (command == RtspCommandType.Play)
                {
                    idxEndSeq = ByteSearch.IndexOf2(buffer, endingSequence, 0, totalRead);
                    if (idxEndSeq > 0)
                        break;
                }

                // One extra wait of msWaitTimeoutForEachReading, 200 ms by default, gives a slow
                // camera time to send the rest of its reply before the read is treated as
                // complete.
                if (stream.DataAvailable == false)
                {
                    ThreadHelper.Wait(msWaitTimeoutForEachReading);
                    if (stream.DataAvailable == false)
                        break;
                }
            }

            // The text covers only the bytes actually read, so an empty reply gives an empty
            // string, not null. Null is kept as the failure signal for SendAndReceive.
            return System.Text.Encoding.UTF8.GetString(buffer, 0, totalRead);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    private static string HideCredentials(string request)
    {
        if (string.IsNullOrEmpty(request))
            return request;
        // Masks every Authorization header line, whatever its case, keeping the header name. This
        // lets requests go to the log without their credentials.
        return Regex.Replace(request, @"(?im)^(Authorization:)[^\r\n]*", "$1 ***");
    }

    /// <summary>
    /// Запускает прием потока данных с камеры
    /// </summary>
    public abstract void StartStreaming(Action<byte[], bool> onRtpPacketDecoded, Action<byte[], bool> onRtcpPacketDecoded, Action<byte[], bool> onRtpMetadataPacketDecoded, Action<byte[]> onRtspDataDecoded, CancellationToken token);

    /// <summary>
    /// Отправка запроса камере
    /// </summary>
    protected abstract bool SendCommand(string request, RtspCommandType command);

    /// <summary>
    /// Принимает сообщения с камеры
    /// </summary>
    protected abstract string ReceiveResponse(int msWaitTimeoutForEachReading, RtspCommandType command);

    protected abstract bool Connect();
    protected abstract string BuildOptionsRequest();
    protected abstract bool CheckOptionsResponse(string httpReadedData);
    protected abstract string BuildDescribeRequest();
    protected abstract bool CheckDescribeResponse(string httpReadedData);
    protected abstract string BuildSetupVideoRequest();
    protected abstract bool CheckSetupVideoResponse(string httpReadedData);
    protected abstract string BuildSetupAudioRequest();
    protected abstract bool CheckSetupAudioResponse(string httpReadedData);
    protected abstract string BuildSetupMetadataRequest();
    protected abstract bool CheckSetupMetadataResponse(string httpReadedData);
    protected abstract string BuildPlayRequest();
    protected abstract bool CheckPlayResponse(string httpReadedData);
    protected abstract string BuildTeardownRequest();
    protected abstract bool CheckTeardownResponse(string httpReadedData);
} // /RtspClientBase8
