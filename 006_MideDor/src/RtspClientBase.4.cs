/*
 * Runs an RTSP session with a camera as a fixed sequence of requests: Connect, DESCRIBE, SETUP for
 * video and/or audio according to the stream type, then PLAY, with TEARDOWN used to stop. Each
 * step builds its request text through an abstract Build method and exchanges it through
 * TrySendAndReceive, which relies on the abstract SendRequest and ReceiveResponse. The matching
 * abstract Check method then judges the reply, so a derived class supplies the transport and the
 * message formats. The session object is shared state: StreamType reads and writes it, and
 * SetupVideo fills its content base when it is missing. The static WriteCommand and
 * ReadCameraReply do raw UTF-8 writes and reads over a NetworkStream.
 */
using System;
using System.Net.Sockets;
using System.Text;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Абстрактный класс, инкапсулирует логику взаимодействия с камерой.
/// Передача данных реализуется в классах-наследниках.
/// </summary>
public abstract class RtspClientBase
{
    /// <summary>
    /// host and path build the fallback content base in SetupVideo; port, keepAlive and
    /// autoReconnect are only assigned by the constructor in this class.
    /// </summary>
    protected string host;
    protected int port;
    protected string path;
    protected bool keepAlive;
    protected bool autoReconnect;
    
    protected string userName;
    protected string password;
    /// <summary>
    /// Describe retries once when this is not None after a rejected reply; this class never assigns
    /// it, so it keeps its default unless a derived class changes it.
    /// </summary>
    protected AuthenticationType authType;
    /// <summary>
    /// The constructor does not set this; StreamType and SetupVideo dereference it, so it has to be
    /// assigned before StartSession reaches them.
    /// </summary>
    protected RtspParserBase7 session;
    /// <summary>
    /// Passed as the reply timeout to every TrySendAndReceive call made by the step methods.
    /// </summary>
    protected int timeoutMs = 500;
    /// <summary>
    /// The bytes CR LF CR LF, which end an RTSP header block.
    /// </summary>
    protected byte[] headerTerminator = new byte[] {13, 10, 13, 10};
    
    /// <summary>
    /// Запуск потока, который передает сетевые пакеты RTP клиенту.
    /// </summary>
    /// <param name="dataReceivedEvent">Делегат, вызывающий обработчик данных RTP пакетов.</param>
    /// <param name="keyframeReceivedEvent">Делегат, вызывающий обработчик ключевого кадра.</param>
    /// <param name="errorEvent">Делегат, вызывающий обработчик ошибки в потоковой передачи.</param>
    /// <param name="token">Токен для отмены задачи.</param>
    public abstract void StartStreaming(Action<byte[], bool> dataReceivedEvent, Action<byte[], bool> keyframeReceivedEvent, Action<byte[]> errorEvent, System.Threading.CancellationToken token);

    /// <summary>
    /// Отправка сообщения камере по протоколу RTSP.
    /// </summary>
    public static bool WriteCommand(NetworkStream stream, string message, RtspCommandType commandType)
    {
        try
        {
            // Nothing is written for a null stream or a null or empty message, and the result is
            // false.
            if (stream == null || String.IsNullOrEmpty(message))
                return false;
            
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message);
            // A write failure is caught below, logged together with the message text, and reported
            // as false.
            stream.Write(buffer, 0, buffer.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + message);
            return false;
        }
    }

    /// <summary>
    /// Чтение потока данных RTSP с камеры по сети (ответ сервера на команду клиента).
    /// </summary>
    public static string ReadCameraReply(NetworkStream stream, byte[] overlap, int timeout, RtspCommandType commandType)
    {
        try
        {
            // For Teardown no reply is read at all and null comes back.
            if (stream == null || commandType == RtspCommandType.Teardown)
                return null;
            
            byte[] buffer = new byte[102400];
            // PLAY reads one byte per call so that reading can stop as soon as the marker has
            // arrived; other commands read up to 5120 bytes per call.
            int lengthToRead = 1;
            if (commandType != RtspCommandType.Play)
                lengthToRead = 5120;

            int retValue = -1;
            int position = 0;
            int resultRead = 0;
            while ((resultRead = stream.Read(buffer, position, lengthToRead)) > 0)
            {
                position += resultRead;
                // Doubles the buffer until the next read fits; e.g. position 100000 plus 5120
                // exceeds 102400, so the buffer grows to 204800.
                while (position + lengthToRead > buffer.Length)
                    Array.Resize(ref buffer, buffer.Length * 2);
                
                if (commandType == RtspCommandType.Play)
                {
                    // Reading stops only when ByteSearch.IndexOf2 reports a position above 0 for
                    // overlap within the first position bytes; a result of 0 or below keeps
                    // reading.
                    retValue = ByteSearch.IndexOf2(buffer, overlap, 0, position);
                    if (retValue > 0)
                        break;
                }
                
                // When nothing is pending, it waits one timeout and stops if still nothing
                // arrived, so a reply that pauses longer than the timeout is cut short.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(timeout);
                    if (!stream.DataAvailable)
                        break;
                }
            }
            
            // Everything read so far is decoded as UTF-8; any exception above is logged and turned
            // into null.
            return Encoding.UTF8.GetString(buffer, 0, position);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    public RtspParserBase7 Session
    {
        get { return session; }
    }
    
    public RtspStreamType StreamType
    {
        // Both accessors go straight to session and fail if it is still null.
        get { return session.StreamType; } 
        set { session.StreamType = value; }
    }

    public RtspClientBase(String userName, String password, RtspStreamType streamType, String host, int port, String path, bool keepAlive, bool autoReconnect)
    {
        // streamType is not stored, authType keeps its default and session remains null after
        // construction.
        this.userName = userName;
        this.password = password;
        this.host = host;
        this.port = port;
        this.path = path;
        this.keepAlive = keepAlive;
        this.autoReconnect = autoReconnect;
    }
    
    /// <summary>
    /// Заданы ли имя пользователя или пароль.
    /// </summary>
    public bool HasCredentials
    {
        get
        {
            // True as soon as either the user name or the password is non-empty.
            if (String.IsNullOrEmpty(userName) && String.IsNullOrEmpty(password))
                return false;
            return true;
        }
    }

    /// <summary>
    /// Метод позволяет установить связь с устройством по протоколу RTSP.
    /// </summary>
    /// <returns>Возвращает true, если связь установлена или false в противном случае.</returns>
    public virtual bool StartSession()
    {
        // Each step short-circuits on failure, and no TEARDOWN is sent for steps that already
        // succeeded. StreamType is checked only after DESCRIBE, so anything the DESCRIBE check
        // changes in session decides which SETUP requests follow.
        if (!Connect())
            return false;
        
        //получаем информацию о медиапотоке
        if (!Describe())
            return false;
        
        //проверяем запрошено видео или аудио поток
        if (StreamType == RtspStreamType.None)
            return false;
        
        //отправляем камере запрос о видеопотоке
        if ((StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly) && !SetupVideo())
            return false;
        
        //отправляем запрос о аудиопотоке
        if ((StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly) && !SetupAudio())
            return false;
        
        //отправляем запрос PLAY
        if (!Play())
            return false;
        
        return true;
    }

    public virtual bool Stop()
    {
        try
        {
            // Exceptions from the TEARDOWN exchange are logged with an empty message and give
            // false.
            return Teardown();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Отправка сообщения OPTIONS.
    /// </summary>
    protected bool SendOptions()
    {
        // Unlike the other steps, the OPTIONS exchange does not log its request or reply.
        string request  = BuildOptionsRequest();
        string response = String.Empty;
        
        if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.Options))
            return false;
        
        return CheckOptionsResponse(response);
    }
    
    /// <summary>
    /// Отправка сообщения DESCRIBE.
    /// </summary>
    protected bool Describe()
    {
        // result stays false unless a Check call accepts a reply.
        bool result = false;
        
        string request  = String.Empty;
        string response = String.Empty;
        
        request = BuildDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);
        
        if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.Describe))
            return false;
        
        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
        
        //обработаем полученный ответ
        result = CheckDescribeResponse(response);

        //в приеме ответа может быть отказано, если требуется указать имя пользователя и пароль
        if (!result && authType != AuthenticationType.None)
        {
            // The request is rebuilt by the same method, so the retry differs from the first one
            // only if the first check changed state such as authType that BuildDescribeRequest
            // uses.
            request = BuildDescribeRequest();
            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);
            
            if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.Describe))
                return false;
            
            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
            
            //обработаем полученный ответ
            result = CheckDescribeResponse(response);
        }
        
        return result;
    }

    /// <summary>
    /// Отправка сообщения SETUP для видеопотока.
    /// </summary>
    protected bool SetupVideo()
    {
        if (!session.HasContentBase)
            session.ContentBase = String.Format("rtsp://{0}{1}", host, path);
        
        string request  = BuildSetupVideoRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + request);
        
        string response = String.Empty;
        if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.SetupVideo))
            return false;
        
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);
        
        return CheckSetupVideoResponse(response);
    }
    
    /// <summary>
    /// Отправка сообщения SETUP для аудиопотока.
    /// </summary>
    protected bool SetupAudio()
    {
        // No content base fallback here; SetupVideo sets one only when video is requested.
        string request = BuildSetupAudioRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + request);
        
        string response = String.Empty;
        if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.SetupAudio))
            return false;
        
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);
        
        return CheckSetupAudioResponse(response);
    }
    
    /// <summary>
    /// Отправка сообщения PLAY.
    /// </summary>
    protected bool Play()
    {
        string request  = BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + request);
        
        string response = String.Empty;
        // The Play command type is passed so that the receive side can treat the PLAY reply
        // differently.
        if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.Play))
            return false;
        
        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);
        
        return CheckPlayResponse(response);
    }

    /// <summary>
    /// Отправка сообщения TEARDOWN.
    /// </summary>
    protected bool Teardown()
    {
        string request  = BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + request);
        
        string response = String.Empty;
        // Passing Teardown lets ReceiveResponse apply its own handling of that command.
        if (!TrySendAndReceive(request, out response, timeoutMs, RtspCommandType.Teardown))
            return false;
        
        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);
        
        return CheckTeardownResponse(response);
    }

    /// <summary>
    /// Отправить запрос камере и получить ответ на него.
    /// </summary>
    protected bool TrySendAndReceive(String request, out String response, int sockTimeout, RtspCommandType commandType)
    {
        // On every failure path the out value is an empty string, not null.
        response = String.Empty;
        
        try
        {
            // Exceptions thrown by the derived send or receive are caught below, logged and
            // reported as false.
            if (!SendRequest(request, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }
            
            response = ReceiveResponse(sockTimeout, commandType);
            // Only null counts as a failed receive; an empty reply passes on to the Check method.
            if (response == null)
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
    /// TrySendAndReceive treats false from SendRequest and null from ReceiveResponse as failure.
    /// </summary>
    protected abstract bool SendRequest(String message, RtspCommandType commandType);

    protected abstract String ReceiveResponse(int timeout, RtspCommandType commandType);
    
    /// <summary>
    /// Called first by StartSession; false stops the session before any request is sent.
    /// </summary>
    protected abstract bool Connect();

    /// <summary>
    /// Each Build method returns the text sent for one step, and the matching Check method decides
    /// from the reply whether that step succeeded.
    /// </summary>
    protected abstract string BuildOptionsRequest();
    
    protected abstract bool CheckOptionsResponse(String response);
    
    protected abstract String BuildDescribeRequest();
    
    protected abstract bool CheckDescribeResponse(String response);
    
    protected abstract String BuildSetupVideoRequest();
    
    protected abstract bool CheckSetupVideoResponse(String response);
    
    protected abstract String BuildSetupAudioRequest();
    
    protected abstract bool CheckSetupAudioResponse(String response);
    
    protected abstract String BuildPlayRequest();
    
    protected abstract bool CheckPlayResponse(String response);
    
    protected abstract String BuildTeardownRequest();
    
    protected abstract bool CheckTeardownResponse(String response);
}
