/*
 * Drives an RTSP client session with a camera. StartSession connects and sends DESCRIBE, then a
 * SETUP for each track the resolved stream type calls for, then PLAY, stopping at the first
 * failure. Each Send method builds its request through an abstract Build method, runs it through
 * SendRequest (abstract send and receive) and hands the reply to the matching abstract Parse
 * method, so subclasses supply both transport and message formats. Shared session state lives in
 * SessionState, which holds the stream type, the query arguments and the content base. The static
 * WriteCommand and ReadResponse offer UTF-8 text exchange over a NetworkStream.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

//https://tools.ietf.org/html/rfc2326
public struct TrackFlags
{
    public bool HasVideo;
    public bool HasAudio;
    public bool HasMetadata;

    public void Reset()
    {
        HasVideo = false;
        HasAudio = false;
        HasMetadata = false;
    }
}
  
public abstract class RtspClientBase
{        
    public abstract void StartReceiving(Action<byte[], bool> audioRTPHandler, Action<byte[], bool> videoRTPHandler,
        Action<byte[], bool> metadataRTPHandler, Action<byte[]> commandSender, CancellationToken cancellationToken);

    #region Public and internal fields

    protected string StreamPath; 
    protected int _remoteRtspPort;  
    protected string Host;
    protected bool IsFirstFlag;
    protected bool IsSecondFlag;
    protected string UserName; 
    protected string Password; 
    protected AuthenticationType Authentication;
    /// <summary>
    /// Per-session state shared by all requests; the resolved stream type, RtspArg and ContentBase
    /// are read and written through it.
    /// </summary>
    protected RtspSessionInfo SessionState;
    /// <summary>
    /// Passed as the read timeout to every request sent by the Send methods below.
    /// </summary>
    protected int ResponseTimeout = 200;
    protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };

    public RtspSessionInfo Session
    {
        get
        {
            return SessionState;
        }
    }

    /// <summary>
    /// Reads and writes SessionState.ResolvedStreamType, so StartSession's choice of tracks follows
    /// whatever that holds after DESCRIBE.
    /// </summary>
    public RtspStreamType StreamType
    {
        get
        {
            return SessionState.ResolvedStreamType;
        }
        set
        {
            SessionState.ResolvedStreamType = value;
        }
    }
      
    #endregion

    /// <summary>
    /// Send data to camera over RTSP protocol
    /// </summary>
    public static bool WriteCommand(NetworkStream networkStream, string commandString, RtspCommandType commandType)
    {
        try
        {
            // A null stream or a null or empty command gives false without writing. Write
            // exceptions are logged and also give false, so callers see only a bool.
            if (networkStream == null || string.IsNullOrEmpty(commandString))
            {
                return false;
            }

            byte[] data = Encoding.UTF8.GetBytes(commandString);
            networkStream.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + commandString);
            return false;
        }
    }

    /// <summary>
    /// Read data from camera over RTSP protocol
    /// </summary>
    public static string ReadResponse(NetworkStream networkStream, byte[] bigBuffer, int readTimeout, RtspCommandType commandType)
    {
        try
        {
            // A null stream or a TEARDOWN returns null without touching the stream.
            if (networkStream == null || commandType == RtspCommandType.Teardown)
            {
                return null;
            }
            
            //read out received data
            byte[] byteResponse = new byte[1024 * 100];//100kb to keep response data. 
            // Bytes asked of each Read. PLAY asks for one, so the loop can stop right after the
            // searched bytes appear and leave the binary data that follows in the stream; other
            // commands ask for 5120.
            int endIfByte = 1;
            if (commandType != RtspCommandType.Play)
            {
                endIfByte = 1024 * 5;
            }

            int endSymbolIndex = -1;
            int byteReadCount = 0;
            int readCount = 0;
            while ((readCount = networkStream.Read(byteResponse, byteReadCount, endIfByte)) > 0)
            {
                //more and more read data
                byteReadCount += readCount;

                //Check array length, If insufficient length, increase the resize. * 2 
                while (byteReadCount + endIfByte > byteResponse.Length)
                {
                    // Keeps room for a full next Read. For example, with the 102400-byte buffer
                    // and 5120-byte reads, 98000 bytes read makes 103120 exceed the length, so the
                    // buffer doubles to 204800.
                    Array.Resize(ref byteResponse, byteResponse.Length * 2);
                }

                if (commandType == RtspCommandType.Play)
                {
                    //Response to the PLAY command contains binary data. 
                    endSymbolIndex = ByteSearch.IndexOf2(byteResponse, bigBuffer, 0, byteReadCount);
                    //It has been read to the end of the end symbol. 
                    if (endSymbolIndex > 0)
                    {
                        break;
                    }
                }

                //The network stream has no data.
                //Waits for a certain period of time and checks whether any data is present. 
                if (!networkStream.DataAvailable)
                {
                    ThreadHelper.Wait(readTimeout);
                    if (!networkStream.DataAvailable)
                    {
                        break;
                    }
                }
            }

            // Only the bytes actually read are decoded, so the unused tail of the enlarged buffer
            // is left out.
            return Encoding.UTF8.GetString(byteResponse, 0, byteReadCount);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    #region Constructor

    public RtspClientBase(string userName, string password, RtspStreamType streamType, string host, int port, 
        string streamPath, bool isFirstFlag, bool isSecondFlag)
    {
        UserName = userName;
        Password = password;
        Host = host;
        _remoteRtspPort = port;
        StreamPath = streamPath;
        IsFirstFlag = isFirstFlag;
        IsSecondFlag = isSecondFlag;
    }        

    #endregion

    public bool HasCredentials
    {
        get
        {
            // Credentials count as present when either the user name or the password is non-empty.
            if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password))
            {
                return false;
            }

            return true;
        }
    }

    public virtual bool StartSession()
    {
        if (!Connect())
        {
            return false;
        }

        if (!SendDescribe())
        {
            return false;
        }

        // StreamType is checked only after DESCRIBE, so the value SessionState holds at that point
        // decides which SETUP requests are sent.
        if (StreamType == RtspStreamType.NoVideoNoAudio)
        {
            return false;
        }

        // Example: VideoAndMetadata sends the video SETUP and then the metadata SETUP, skipping
        // audio, while AudioOnly sends only the audio SETUP. Any failed step returns false at
        // once, and PLAY is not sent.
        if (StreamType == RtspStreamType.VideoAndAudio ||
            StreamType == RtspStreamType.VideoOnly ||
            StreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
            StreamType == RtspStreamType.VideoAndMetadata)
        {
            if (!SendSetupVideo())
            {
                return false;
            }
        }

        if (StreamType == RtspStreamType.VideoAndAudio ||
            StreamType == RtspStreamType.AudioOnly ||
            StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            if (!SendSetupAudio())
            {
                return false;
            }
        }

        if (StreamType == RtspStreamType.VideoAndMetadata ||
            StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            if (!SendSetupMetadata())
            {
                return false;
            }
        }

        if (!SendPlay())
        {
            return false;
        }

        return true;
    }

    public virtual bool Stop()
    {
        try
        {
            // Any exception from the TEARDOWN exchange is logged and turned into false.
            return SendTeardown();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Send Options
    /// </summary>
    protected bool SendOptions()
    {
        string commandString = BuildOptionsRequest();
        string response = string.Empty;
        if (!SendRequest(commandString, out response, ResponseTimeout, RtspCommandType.Options))
        {
            return false;
        }

        // The reply reaches ParseOptionsResponse only when SendRequest has reported success.
        return ParseOptionsResponse(response);
    }

    /// <summary>
    /// Send Describe
    /// </summary>
    protected bool SendDescribe()
    {
        bool ret = false;
        string commandString = string.Empty;
        string responseString = string.Empty;

        // Only a '?' after the first character marks arguments: '/live?ch=1' stores '?ch=1', while
        // a path with no '?', or one starting with it, stores an empty string.
        int withArgUriStartAt = StreamPath.IndexOf("?");
        SessionState.RtspArg = withArgUriStartAt > 0 ? StreamPath.Substring(withArgUriStartAt) : "";

        commandString = BuildDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + commandString);

        if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.Describe))
        {               
            return false;
        }
        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + responseString);

        ret = ParseDescribeResponse(responseString);
        // A failed parse is retried once when Authentication is anything but NOAUTH. The request
        // is built again, so state the first parse left in the fields goes into it, and the second
        // parse result is returned as is.
        if (!ret && Authentication != AuthenticationType.NOAUTH)
        {
            //Try authentication again 
            commandString = BuildDescribeRequest();
            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + commandString);

            if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.Describe))
            {
                return false;
            }
            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + responseString);

            ret = ParseDescribeResponse(responseString);
        }

        return ret;
    }

    /// <summary>
    /// SETUP command to setup video stream
    /// </summary>
    protected bool SendSetupVideo()
    {
        if (!SessionState.HasVideoTrackId)
        {
            int withArgUriStartAt = StreamPath.IndexOf("?");
            SessionState.ContentBase = string.Format("rtsp://{0}{1}", Host, withArgUriStartAt > 0 ? StreamPath.Substring(0, withArgUriStartAt) : StreamPath);
        }

        string commandString = BuildSetupVideoRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + commandString);

        string responseString = string.Empty;
        if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.SetupVideo))
        {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + responseString);
        // The SETUP result is whatever ParseSetupVideoResponse decides. The audio and metadata
        // SETUPs below follow the same send, log and parse pattern.
        return ParseSetupVideoResponse(responseString);
    }

    /// <summary>
    /// SETUP command to setup audio stream
    /// </summary>
    protected bool SendSetupAudio()
    {
        string commandString = BuildSetupAudioRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + commandString);

        string responseString = string.Empty;
        if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.SetupAudio))
        {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + responseString);
        return ParseSetupAudioResponse(responseString);
    }

    /// <summary>
    /// SETUP command to setup Metadata stream
    /// </summary>
    protected bool SendSetupMetadata()
    {
        string commandString = BuildSetupMetadataRequest();
        Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + commandString);

        string responseString = string.Empty;
        if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.SetupMetadata))
        {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + responseString);
        return ParseSetupMetadataResponse(responseString);
    }

    /// <summary>
    /// Send Play Command
    /// </summary>
    protected bool SendPlay()
    {
        string commandString = BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + commandString);

        string responseString = string.Empty;
        if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.Play))
        {
            return false;
        }
        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + responseString);
        // PLAY's reply is read with RtspCommandType.Play, which the receive side can use to tell
        // the text reply apart from media data.
        return ParsePlayResponse(responseString);
    }

    /// <summary>
    /// Send Close Command
    /// </summary>
    protected bool SendTeardown()
    {
        string commandString = BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + commandString);

        string responseString = string.Empty;
        if (!SendRequest(commandString, out responseString, ResponseTimeout, RtspCommandType.Teardown))
        {
            return false;
        }
        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + responseString);
        return ParseTeardownResponse(responseString);
    }

    /// <summary>
    /// Basic command method to send a command
    /// </summary>
    protected bool SendRequest(string commandString, out string responseString, int readTimeout, RtspCommandType commandType)
    {
        // Assigned first, so the out value is empty on every failure path, including exceptions.
        responseString = string.Empty;
        try
        {
            //send command
            if (!SendCommand(commandString, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }
            //receive command
            if (string.IsNullOrEmpty(responseString = ReceiveResponse(readTimeout, commandType)))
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


    #region Abstract methods   

    //Virtual methods varies from one camera to another
    protected abstract bool SendCommand(string commandString, RtspCommandType commandType);
    protected abstract string ReceiveResponse(int readTimeout, RtspCommandType commandType);
    protected abstract bool Connect();
    /// <summary>
    /// Each command has a Build method that produces the request text and a Parse method whose bool
    /// becomes the matching Send method's result.
    /// </summary>
    protected abstract string BuildOptionsRequest();
    protected abstract bool ParseOptionsResponse(string responseString);
    protected abstract string BuildDescribeRequest();
    protected abstract bool ParseDescribeResponse(string responseString);
    protected abstract string BuildSetupVideoRequest();
    protected abstract bool ParseSetupVideoResponse(string responseString);
    protected abstract string BuildSetupAudioRequest();
    protected abstract bool ParseSetupAudioResponse(string responseString);
    protected abstract string BuildSetupMetadataRequest();
    protected abstract bool ParseSetupMetadataResponse(string responseString);
    protected abstract string BuildPlayRequest();
    protected abstract bool ParsePlayResponse(string responseString);
    protected abstract string BuildTeardownRequest();
    protected abstract bool ParseTeardownResponse(string responseString);

    #endregion
}
