using System;
using System.Text;
using System.Net.Sockets;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspSessionBase4
{
    #region Свойства

    /// <summary>
    /// Пользователь для аутентификации на камере 
    /// </summary>
    protected string userName;

    protected int port;

    /// <summary>
    /// Пароль для аутентификации на камере
    /// </summary>
    protected string password;

    protected bool useTcp;

    protected bool useUdp;

    /// <summary>
    /// Адрес камеры
    /// </summary>
    protected string host;

    /// <summary>
    /// Путь к потоку на камере
    /// </summary>
    protected string path;

    /// <summary>
    /// Свойства подключения к камере
    /// </summary>
    protected RtspClientBase6 connection;

    #endregion

    // Статический конструктор
    static RtspSessionBase4()

    {
    }

    /// <summary>
    /// Порядковый номер запроса RTSP
    /// </summary>
    protected int cSeq = 1;

    /// <summary>
    /// Таймаут ожидания ответа
    /// </summary>
    protected int readTimeout = 200;

    /// <summary>
    /// Признак конца заголовка ответа (CRLF CRLF)
    /// </summary>
    protected byte[] headerTerminator = new byte[] { 13, 10, 13, 10 };

    #region Собственные методы

    public abstract void StartFrameReceiving(System.Action<byte[], bool> videoHandler, System.Action<byte[], bool> audioHandler, System.Threading.CancellationToken cancellationToken);

    protected abstract bool SendRequest(string request, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType);

    protected abstract string ReceiveResponse(int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType);

    protected abstract bool IsConnected();

    protected abstract string GetDescribeUrl();

    protected abstract bool IsDescribeResponseValid(string response);

    protected abstract string GetSetupVideoUrl();

    protected abstract bool IsSetupVideoResponseValid(string response);

    protected abstract string GetSetupAudioUrl();

    protected abstract bool IsSetupAudioResponseValid(string response);

    protected abstract string GetPlayUrl();

    protected abstract bool IsPlayResponseValid(string response);

    protected abstract string GetTeardownUrl();

    protected abstract bool IsTeardownResponseValid(string response);

    /// <summary>
    /// Метод посылает данные камере. При ошибке возвращает false.
    /// </summary>
    public static bool SendCommand(System.Net.Sockets.NetworkStream stream, string command, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        try
        {
            // A null stream or an empty command returns false without logging anything.
            if (stream == null || string.IsNullOrEmpty(command)) return false;
            // Request text is sent as ASCII, so any non-ASCII characters in it do not reach the
            // camera unchanged.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(command);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: " + commandType.ToString());
            return false;
        }
    }

    /// <summary>
    /// Метод принимает данные с камеры. При ошибке возвращает null.
    /// </summary>
    public static string ReadResponse(System.Net.Sockets.NetworkStream stream, byte[] terminator, int waitTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        try
        {
            // Teardown never reads a reply here: null is returned at once, so an exchange that
            // relies on this method for Teardown reports failure.
            if (stream == null || commandType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Teardown) return null;
            byte[] buffer = new byte[102400];
            int chunkSize = 1;
            // Play reads one byte at a time so reading stops right at the end of the reply header
            // and no media bytes that follow it on the same stream are consumed. Other commands
            // read in 5120-byte chunks.
            if (commandType != RtspCommandType.Play) chunkSize = 5120;
            int index = -1; // позиция признака конца в буфере
            int received = 0; // количество принятых байтов
            int read = 0;
            while ((read = stream.Read(buffer, received, chunkSize)) > 0)
            {
                received += read;
                // The buffer must always hold room for the next full chunk before the next Read.
                // For example, with a 102400-byte buffer and 100000 bytes received, 100000 + 5120
                // > 102400, so it doubles to 204800.
                while (received + chunkSize > buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }
                if (commandType == RtspCommandType.Play)
                {
                    // The end-of-header search runs only for Play. For other commands the loop
                    // ends only when the stream is drained or Read returns 0.
                    index = ByteSearch.IndexOf2(buffer, terminator, 0, received);
                    // A terminator found at position 0 does not end the loop.
                    if (index > 0) break;
                }
                // When no data is waiting, this waits once for waitTimeout milliseconds. If
                // nothing has arrived by then, the reply is taken as complete. A reply that
                // arrives in parts slower than this is cut short.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(waitTimeout);
                    if (!stream.DataAvailable) break;
                }
            }
            // All bytes received are decoded as ASCII, including any past the terminator.
            return System.Text.Encoding.ASCII.GetString(buffer, 0, received);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    #endregion


    #region Свойства
    
    /// <summary>
    /// Свойства подключения к камере
    /// </summary>
    public RtspClientBase6 Connection
    {
        get { return connection; }
    }

    public RtspStreamType StreamType
    {
        // Reads and writes go straight to the connection, so connection must be assigned before
        // this property is used.
        get { return connection.SecondaryStreamType; }
        set { connection.SecondaryStreamType = value; }
    }
    #endregion


    #region Конструктор

    /// <summary>
    /// streamType is accepted but not stored, and connection is not set here.
    /// </summary>
    public RtspSessionBase4(string host, string path, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string userName, int port, string password, bool useTcp, bool useUdp)
    {
        this.host = host;
        this.path = path;
        this.userName = userName;
        this.port = port;
        this.password = password;
        this.useTcp = useTcp;
        this.useUdp = useUdp;
    }
    #endregion

    #region Методы
    /// <summary>
    /// Адрес подключения задан, если указан адрес или путь.
    /// </summary>
    public bool HasAddress
    {
        get
        {
            // Either a host or a path alone is enough for the address to count as set.
            if (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path)) return false;
            return true;
        }
    }

    /// <summary>
    /// Метод просит камеру добавить видеоканал или видеоканал и аудиоканал в поток данных.
    /// При ошибке возвращает false.
    /// </summary>
    public virtual bool Start()
    {
        // Options
        if (!IsConnected()) return false;
        // Describe
        if (!DescribeStream()) return false;
        // The stream type is checked only after Describe, so a value set on the connection while
        // describing is the one that counts. _Default ends the start with no Setup or Play.
        if (this.StreamType == RtspStreamType.None) return false;
        // SetupVideo
        if (this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.VideoOnly)
            if (!SetupVideo()) return false;
        // SetupAudio
        if (this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.AudioOnly)
            if (!SetupAudio()) return false;
        // Play
        if (!PlayStream()) return false;
        return true;
    }

    /// <summary>
    /// Метод просит камеру прекратить передачу видеопотока.
    /// При ошибке возвращает false.
    /// </summary>
    public virtual bool Stop()
    {
        try
        {
            // Exceptions are caught here as well, so Stop only returns false and never throws.
            if (!TeardownStream()) return false;
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }


    /// <summary>
    /// Метод посылает камере команду Describe.
    /// При ошибке возвращает false.
    /// </summary>
    protected bool DescribeStream()
    {
        string request = GetDescribeUrl();
        string response = string.Empty; // Сообщение, к-ое присылается по протоколу Rtsp в ответ на "Describe"
        // The validator runs only when the exchange itself succeeded.
        if (!ExchangeCommand(request, out response, readTimeout, RtspCommandType.Describe)) return false;
        return IsDescribeResponseValid(response);
    }

    /// <summary>
    /// Метод просит камеру добавить видеоканал в поток данных.
    /// При ошибке возвращает false.
    /// </summary>
    protected bool SetupVideo()
    {
        string request = GetSetupVideoUrl();
        string response = string.Empty;
        if (!ExchangeCommand(request, out response, readTimeout, RtspCommandType.SetupVideo)) return false;
        return IsSetupVideoResponseValid(response);
    }

    /// <summary>
    /// Метод просит камеру добавить аудиоканал в поток данных.
    /// При ошибке возвращает false.
    /// </summary>
    protected bool SetupAudio()
    {
        string request = GetSetupAudioUrl();
        string response = string.Empty;
        if (!ExchangeCommand(request, out response, readTimeout, RtspCommandType.SetupAudio)) return false;
        return IsSetupAudioResponseValid(response);
    }

    /// <summary>
    /// Метод просит камеру начать передачу данных в поток.
    /// При ошибке возвращает false.
    /// </summary>
    protected bool PlayStream()
    {
        string request = GetPlayUrl();
        string response = string.Empty;
        if (!ExchangeCommand(request, out response, readTimeout, RtspCommandType.Play)) return false;
        return IsPlayResponseValid(response);
    }

    /// <summary>
    /// Метод просит камеру прекратить передачу видеопотока.
    /// </summary>
    protected bool TeardownStream()
    {
        // Строим строку запроса
        string request = GetTeardownUrl();
        string response = string.Empty;
        // Teardown goes through the same exchange as the other commands, so it fails whenever
        // ReceiveResponse returns null for Teardown.
        if (!ExchangeCommand(request, out response, readTimeout, RtspCommandType.Teardown)) return false;
        return IsTeardownResponseValid(response);
    }

    /// <summary>
    /// Посылка сообщения камере по протоколу Rtsp и прием ответа. Для всех.
    /// </summary>
    /// <param name="request">команда протокола Rtsp, к-ая посылается камере</param>
    /// <param name="response">Сообщение, к-ое присылается камерой по протоколу Rtsp в ответ на команду </param>
    /// <param name="timeout">таймаут ожидания ответа</param>
    /// <param name="commandType">тип команды</param>
    protected bool ExchangeCommand(string request, out string response, int timeout, RtspCommandType commandType)
    {
        // On a send failure or an exception, response stays empty. When the reply is null,
        // response is left null.
        response = string.Empty;
        try
        {
            // Посылка сообщения камере
            if (!SendRequest(request, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }
            // Прием ответа от камеры
            if ((response = ReceiveResponse(timeout, commandType)) == null)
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

    #endregion
} // end of class
