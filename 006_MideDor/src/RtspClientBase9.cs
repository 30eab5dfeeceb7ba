/*
 * Abstract RTSP client that drives the handshake and leaves the transport and the message formats
 * to subclasses. Open runs CheckConnection, then DESCRIBE, then SETUP for video and/or audio
 * according to StreamType, then PLAY, and stops at the first step that fails; Close sends
 * TEARDOWN. Each Send step builds its request through an abstract Build method and exchanges it
 * through SendCommand, which calls the abstract SendRequest and ReceiveResponse. The step logs
 * both sides and hands the reply to an abstract Parse method, whose result becomes the step's
 * result. The static SendText and ReadResponse helpers write ASCII text to a NetworkStream and
 * read ASCII replies from it.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using MideDor.DevCon.Melradex.Basic.RTP.Core;
using Task = System.Threading.Tasks.Task; 

public abstract class RtspClientBase9
{
    protected Int32 m_LocalVideoPort;
    protected String Password;
    protected Boolean UseTcpTransport;
    protected Boolean EnableAudio;
    protected String Host;
    protected String Uri;
    protected Int32 RetryCount = 1;
    /// <summary>
    /// Passed as the step timeout for every command the Send methods issue.
    /// </summary>
    protected Int32 ReadTimeout = 200/*в миллисекундах*/;
    /// <summary>
    /// CR LF CR LF, the blank line that ends an RTSP message header.
    /// </summary>
    protected Byte[] HeaderTerminator = new Byte[4] { 0x0D, 0x0A, 0x0D, 0x0A };//двоичный код для <cr> и <lf>
    protected String UserName = String.Empty;
    /// <summary>
    /// StreamType reads and writes through this object, so it must be assigned before Open reaches
    /// its StreamType checks or before StreamType is used at all.
    /// </summary>
    protected RtspParserBase SessionData;

    public abstract void StartReceiving(Action<Byte[], Boolean> onVideoRtpData, Action<Byte[], Boolean> onAudioRtpData, CancellationToken cancelToken);

    /// <summary>
    /// Отправка данных камере по протоколу Rtsp.
    /// </summary>
    /// <param name="networkStream">Сетевой поток.</param>
    /// <param name="data">Отправляемые данные.</param>
    public static Boolean SendText(NetworkStream networkStream, String data, RtspCommandType commandType)
    {
        try
        {
            // A null stream or empty text returns false without writing anything; write errors are
            // logged and also return false.
            if ((networkStream == null) || (String.IsNullOrEmpty(data)))
            {
                return false;
            }

            //делаем обязательное преобразование текстовой команды(данных?) в поток байт, отсылаемый по ТСР/ИП
            Byte[] cmd = System.Text.Encoding.ASCII.GetBytes(data);

            // The text was encoded as ASCII just above, so any non-ASCII character goes out as
            // '?'.
            networkStream.Write(cmd, 0, cmd.Length);
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Ошибка при посылке данных камере по протоколу RTSP: \n" + data);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Прием данных от камеры по протоколу Rtsp.
    /// </summary>
    /// <param name="networkStream">Сетевой поток.</param>
    /// <param name="endOfData">код для <cr> и <lf>, указывающий конец данных, идущих от камеры по протоколу Rtsp.</param>
    /// <param name="timeOut">Время ожидания новых данных.</param>
    public static String ReadResponse(NetworkStream networkStream, Byte[] endOfData, Int32 timeOut, RtspCommandType commandType)
    {
        try
        {
            // TEARDOWN returns null at once without reading.
            if ((networkStream == null) || (commandType == RtspCommandType.Teardown))
            {
                return null;
            }

            Byte[] receiveBytes = new Byte[102400];
            int dataLength = 1;
            // PLAY reads one byte per call so the loop can stop right after the blank line and
            // leave any RTP data that follows in the stream; other replies are read in 5 KB
            // chunks.
            if (commandType != RtspCommandType.Play)
            {
                dataLength = 5 * 1024;
            }

            Int32 foundIndex = -1;
            Int32 receivedBytes = 0;
            int read = 0;
            while ((read = networkStream.Read(receiveBytes, receivedBytes, dataLength)) > 0)
            {
                receivedBytes += read;
                // Grows the buffer until the next full-size read fits; for example, 100000 bytes
                // received plus a 5120-byte read exceeds 102400, so the buffer doubles to 204800.
                while ((receivedBytes + dataLength) > receiveBytes.Length)
                {
                    Array.Resize<Byte>(ref receiveBytes, receiveBytes.Length * 2);
                }
                //ищем только для команды PLAY, так как в EndOfData имеется два последовательных переноса строки и сразу за этим может идти ethernetRTPrtcp
                if (commandType == RtspCommandType.Play)
                {
                    foundIndex = ByteSearch.IndexOf(receiveBytes, endOfData, 0, receivedBytes);
                    // Only a match past index 0 ends the read.
                    if (foundIndex > 0)
                    {
                        break;
                    }
                }

                // A reply counts as complete when no data is waiting even after one SleepSafely
                // pause of timeOut; a Read returning 0 also ends the loop.
                if (!networkStream.DataAvailable)
                {
                    ThreadHelper.SleepSafely(timeOut);
                    if (!networkStream.DataAvailable)
                    {
                        break;
                    }
                }
            }

            // Whatever arrived is returned, which is an empty string if the first Read returned 0.
            return System.Text.Encoding.ASCII.GetString(receiveBytes, 0, receivedBytes);
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            // Errors are logged and reported as null, the same value TEARDOWN gets.
            return null;
        }
    }

    public RtspParserBase Session
    {
        get
        {
            return SessionData;
        }
    }

    public RtspStreamType StreamType
    {
        get
        {
            return SessionData.StreamType;
        }
        set
        {
            SessionData.StreamType = value;
        }
    }

    public RtspClientBase9(String LocalAddr, String RemoteAddr, RtspStreamType strmType, String user, Int32 pwd, String uriSuffix, Boolean useAuth, Boolean useAuthToPtz)
    {
        this.Host = LocalAddr;
        this.Uri = RemoteAddr;
        this.Password = user;
        this.m_LocalVideoPort = pwd;
        this.UserName = uriSuffix;
        this.UseTcpTransport = useAuth;
        this.EnableAudio = useAuthToPtz;
    }

    public Boolean HasEndpoint
    {
        get
        {
            // True when either the host or the URI is set.
            if ((String.IsNullOrEmpty(this.Host)) && (String.IsNullOrEmpty(this.Uri)))
            {
                return false;
            }
            return true;
        }
    }

    public virtual Boolean Open()
    {
        if (!this.CheckConnection())
        {
            return false;
        }
        if (!this.SendDescribe())
        {
            return false;
        }

        // StreamType is read only after the DESCRIBE reply has been parsed; None ends the open
        // with false before any SETUP is sent.
        if (this.StreamType == RtspStreamType.None)
        {
            return false;
        }

        // As RTSPHelper's Open does, a video-only session sets up its video too (None has ended the open above).
        if ((this.StreamType == RtspStreamType.VideoAndAudio) || (this.StreamType == RtspStreamType.VideoOnly))
        {
            if (!this.SendSetupVideo())
            {
                return false;
            }
        }

        if ((this.StreamType == RtspStreamType.VideoAndAudio) || (this.StreamType == RtspStreamType.AudioOnly))
        {
            if (!this.SendSetupAudio())
            {
                return false;
            }
        }

        // PLAY is sent only after every SETUP that StreamType requires has succeeded.
        if (!this.SendPlay())
        {
            return false;
        }

        return true;
    }

    public virtual Boolean Close()
    {
        try
        {
            // Exceptions from building or parsing TEARDOWN are logged and turned into false;
            // SendCommand already catches those of the exchange itself.
            return this.SendTeardown();
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "");
            return false;
        }
    }

    protected Boolean SendDescribe()
    {
        // Every Send method follows the same pattern: build, exchange through SendCommand with
        // ReadTimeout, log, then return the parser's verdict; a failed exchange skips the parser
        // entirely.
        String describeCommand = this.BuildDescribeRequest();
        Logger.WriteDebug("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + describeCommand);
        String describeResponse = String.Empty;
        if (!this.SendCommand(describeCommand, out describeResponse, ReadTimeout, RtspCommandType.Describe))
        {
            return false;
        }

        Logger.WriteDebug("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + describeResponse);
        return this.ParseDescribeResponse(describeResponse);
    }

    protected Boolean SendSetupVideo()
    {
        String videoCommand = this.BuildSetupVideoRequest();
        Logger.WriteDebug("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + videoCommand);
        String videoResponse = String.Empty;
        if (!this.SendCommand(videoCommand, out videoResponse, ReadTimeout, RtspCommandType.SetupVideo))
        {
            return false;
        }

        Logger.WriteDebug("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + videoResponse);
        return this.ParseSetupVideoResponse(videoResponse);
    }

    protected Boolean SendSetupAudio()
    {
        String audioCommand = this.BuildSetupAudioRequest();
        Logger.WriteDebug("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + audioCommand);
        String audioResponse = String.Empty;
        if (!this.SendCommand(audioCommand, out audioResponse, ReadTimeout, RtspCommandType.SetupAudio))
        {
            return false;
        }
        Logger.WriteDebug("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + audioResponse);
        return this.ParseSetupAudioResponse(audioResponse);
    }

    protected Boolean SendPlay()
    {
        String playCommand = this.BuildPlayRequest();
        Logger.WriteDebug("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + playCommand);
        String playResponse = String.Empty;
        if (!this.SendCommand(playCommand, out playResponse, ReadTimeout, RtspCommandType.Play))
        {
            return false;
        }

        Logger.WriteDebug("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + playResponse);
        return this.ParsePlayResponse(playResponse);
    }

    protected Boolean SendTeardown()
    {
        String teardownCommand = this.BuildTeardownRequest();
        Logger.WriteDebug("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + teardownCommand);
        String teardownResponse = String.Empty;
        if (!this.SendCommand(teardownCommand, out teardownResponse, ReadTimeout, RtspCommandType.Teardown))
        {
            return false;
        }

        Logger.WriteDebug("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + teardownResponse);
        return this.ParseTeardownResponse(teardownResponse);
    }

    protected Boolean SendCommand(String requestData, out String responseData, Int32 stepTimeOut, RtspCommandType type)
    {
        // Assigned first so the out value is an empty string whenever an early return or an
        // exception leaves no reply.
        responseData = String.Empty;
        try
        {
            if (!this.SendRequest(requestData, type))
            {
                Logger.WriteDebug("Неудача при посылке сообщения " + type.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            // A null reply counts as failure, but an empty string does not.
            if ((responseData = this.ReceiveResponse(stepTimeOut, type)) == null)
            {
                Logger.WriteDebug("Неудача при приеме сообщения " + type.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Subclasses supply the transport: sending one request, and receiving its reply within the
    /// given step timeout.
    /// </summary>
    protected abstract Boolean SendRequest(String data, RtspCommandType type);

    protected abstract String ReceiveResponse(Int32 stepTimeOut, RtspCommandType type);

    /// <summary>
    /// Open calls this first; false ends the open before DESCRIBE.
    /// </summary>
    protected abstract Boolean CheckConnection();

    protected abstract String BuildDescribeRequest();

    /// <summary>
    /// Each Parse result is returned by its Send step, so false fails Open or Close.
    /// </summary>
    protected abstract Boolean ParseDescribeResponse(String responseData);

    protected abstract String BuildSetupVideoRequest();

    protected abstract Boolean ParseSetupVideoResponse(String responseData);

    protected abstract String BuildSetupAudioRequest();

    protected abstract Boolean ParseSetupAudioResponse(String responseData);

    protected abstract String BuildPlayRequest();

    protected abstract Boolean ParsePlayResponse(String responseData);

    protected abstract String BuildTeardownRequest();

    protected abstract Boolean ParseTeardownResponse(String responseData);
}
