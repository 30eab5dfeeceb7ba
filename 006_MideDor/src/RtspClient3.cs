using MideDor.DevCon.GallaDor.Basic.RTP;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Text;
using System.Text.RegularExpressions;

using System.Net;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;


public abstract partial class RtspClient3
{
    // время ожидания ответа RTSP (мс)
    protected int ResponseTimeout = 1000;
    
    // "конец строки заголовка RTSP"
    protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };

    // конструктор
    public RtspClient3(
        string userName, // логин
        string password, // пароль
        NetworkStreamType streamType, // основной режим RTSP-потока
        string host, // по какому серверу можно подключиться
        int port, // по какому порту можно подключиться к серверу
        string streamPath, // какой URL запросить у сервера
        bool useTcpTransport, // использовать транспорт TCP
        bool allowRetry) // разрешен повтор
    {
        // The constructor does not store streamType, and it leaves State unset, so State must be
        // assigned before ConnectionState or StreamType is used.
        this.UserName = userName;
        this.Password = password;
        this.Host = host;
        this.Port = port;
        this.StreamPath = streamPath;
        this.UseTcpTransport = useTcpTransport;
        this.AllowRetry = allowRetry;
    }

    // состояние RTSP-сессии
    public RtspSessionInfo ConnectionState
    {
        get
        {
            return this.State;
        }
    }

    // режим RTSP-потока
    public NetworkStreamType StreamType
    {
        get
        {
            // StreamType reads and writes the session's SecondaryStreamType, the same field
            // RunHandshake branches on, so setting it before DESCRIBE may be overwritten by the
            // reply parser.
            return this.State.SecondaryStreamType;
        }
        set
        {
            this.State.SecondaryStreamType = value;
        }
    }

    public bool HasCredentials
    { 
        get 
        {
            // Credentials count as present when either the user name or the password is non-empty.
            if (String.IsNullOrEmpty(this.UserName) &&
                String.IsNullOrEmpty(this.Password))
            {
                return false;
            }
            return true;
        }
    }

    // отправка запроса в сетевой поток
    public static bool WriteRequest(
        NetworkStream stream, // сетевой поток
        string request, // запрос
        RtspCommandType commandType) // команда
    {
        try
        {
            // A null stream or an empty request counts as a failed send and writes nothing.
            if (stream == null || string.IsNullOrEmpty(request))
                return false;

            // The request is sent as UTF-8 bytes with no terminator added, so the builder must
            // supply the trailing blank line.
            byte[] data = Encoding.UTF8.GetBytes(request);
            stream.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception exceptWrite) // ошибки
        {
            // The request is masked before logging so the Authorization value never reaches the
            // log.
            Logger.LogError2(exceptWrite,
                "Ошибка при посылке данных камере по протоколу RTSP: \n" + MaskCredentials(request));
            return false;
        }
    }

    // чтение ответа камеры из сетевого потока
    public static string ReadResponse(
        NetworkStream stream, // сетевой поток
        byte[] terminator, // признак конца заголовка
        int timeout, // сколько ждать новых данных (мс)
        RtspCommandType commandType) // команда
    {
        try
        {
            // TEARDOWN returns null without reading, and so does a null stream.
            if (stream == null || commandType == RtspCommandType.Teardown)
                return null;

            byte[] buffer = new byte[102400];

            // на PLAY читаем побайтно, чтобы остановиться на конце заголовка
            int chunk = 1;
            // Every command except PLAY reads in 5120-byte chunks. PLAY reads one byte at a time
            // so the read stops right at the blank line ending the reply header, and any media
            // bytes after it stay unread in the stream.
            if (commandType != RtspCommandType.Play)
                chunk = 5120;

            int found = -1;
            int total = 0;
            int read = 0;
            while ((read = stream.Read(buffer, total, chunk)) > 0)
            {
                total += read;
                // Grows the buffer so the next Read of chunk bytes always fits after total.
                // Example: with 102400 bytes, total 97281 plus 5120 is 102401, so the buffer
                // doubles to 204800.
                while (total + chunk > buffer.Length)
                    Array.Resize<byte>(ref buffer, buffer.Length * 2);

                if (commandType == RtspCommandType.Play)
                {
                    // Only in PLAY mode is the buffer scanned for the blank line ending the
                    // header. A match at index 0 is not counted, because the loop breaks only when
                    // found is greater than zero.
                    found = ByteSearch.IndexOf2(buffer, terminator, 0, total);
                    if (found > 0)
                        break;
                }

                // When no bytes are waiting, the method waits once for timeout ms. It stops if
                // data still has not arrived, so a reply split across packets is joined only when
                // the gap is shorter than timeout.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(timeout);
                    if (!stream.DataAvailable)
                        break;
                }
            }

            // Returns everything read so far, even when no header terminator was seen. With zero
            // bytes read this is an empty string.
            return Encoding.UTF8.GetString(buffer, 0, total);
        }
        catch (Exception exceptRead) // ошибки
        {
            // Any read error is logged and turned into null, so callers see one failure value.
            Logger.LogError2(exceptRead,
                "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    // скрывает значение заголовка Authorization для записи в журнал
    protected static string MaskCredentials(string request)
    {
        // Null and empty input come back unchanged.
        if (string.IsNullOrEmpty(request))
            return request;

        // Case-insensitive and multiline: on every line starting with "Authorization:", the first
        // token (the scheme) is kept and the rest of the line becomes "***". Example:
        // "Authorization: Basic abc==" is logged as "Authorization: Basic ***".
        return Regex.Replace(request,
            @"(?im)^(Authorization:[ \t]*\S+)[^\r\n]*", "$1 ***");
    }

    /// <summary>
    /// SETUP runs in a fixed order: video, then audio, then metadata, each only when the stream
    /// type includes that media. AudioOnly skips the video SETUP.
    /// </summary>
    public virtual bool RunHandshake()
    {
        // готовность к работе
        if (!this.IsReady())
            return false;
        
        // DESCRIBE must run first, because its reply is expected to set the stream type that the
        // checks below rely on. A type of zero after DESCRIBE aborts the handshake.
        if (!this.SendDescribe())
            return false;

        // если режим потока не определен...
        if (this.ConnectionState.
            SecondaryStreamType == 0)
        {
            // ...ошибка
            return false;
        }

        // если как минимум видеопоток необходим...
        if ((this.ConnectionState.
            SecondaryStreamType
            == NetworkStreamType.VideoAndAudio)||
            (this.ConnectionState.
            SecondaryStreamType
            == NetworkStreamType.VideoOnly) ||
            (this.ConnectionState.
                SecondaryStreamType
                == NetworkStreamType.VideoaAndAudioAndMetadata)||
            (this.ConnectionState.
                SecondaryStreamType
                == NetworkStreamType.VideoAndMetadata))
        {
            // иницииализируем его
            if (!this.SendSetupVideo())
                return false;
        }

        // если как минимум аудиопоток необходим...
        if ((this.ConnectionState.
            SecondaryStreamType == NetworkStreamType.VideoAndAudio) ||
            this.ConnectionState.
            SecondaryStreamType == NetworkStreamType.AudioOnly ||
                 (this.ConnectionState.
                SecondaryStreamType
                == NetworkStreamType.VideoaAndAudioAndMetadata))
        {
            // иницииализируем его
            if (!this.SendSetupAudio())
                return false;
        }

        // если как минимум метаданные необходимы...
        if ((this.ConnectionState.
            SecondaryStreamType
            == NetworkStreamType.VideoAndMetadata) ||
            (this.ConnectionState.
                SecondaryStreamType
                == NetworkStreamType.VideoaAndAudioAndMetadata) ||
            (this.ConnectionState.
                SecondaryStreamType
                == NetworkStreamType.MetadataOnly))
        {
            // иницииализируем их
            if (!this.SendSetupMetadata())
                return false;
        }

        // PLAY is sent only after every required SETUP has succeeded. The first failing step ends
        // the handshake with false and nothing is torn down here.
        if (!this.SendPlay())
            return false;

        // ошибки не было
        return true;
    }

    public virtual bool Stop()
    {
        try
        {
            // Stop reports failure through false instead of throwing, and logs the exception with
            // an empty message.
            return this.SendTeardown();
        }
        catch (Exception exceptTeardown) // ошибки
        {
            Logger.LogError2(exceptTeardown
                , "");

            return false;
        }
    }

    // имплементация функций в данном классе
    protected bool SendOptions()
    {
        // получим запрос OPTIONS...
        string optionsCommand = this.BuildOptionsRequest();

        // записали
        Logger.Log("Начинается отправление OPTIONS."
            + Environment.NewLine + "Запрос: " + MaskCredentials(optionsCommand));
        
        // что принято
        string options_test = string.Empty;

        // подключиться...
        if (!this.SendAndReceive(
            // послать OPTIONS
            optionsCommand,
            // принять результат
            out options_test,
            // сколько времени ждать ответа
            this.ResponseTimeout,
            // команда
            RtspCommandType.Options))
        {
            // ошибка
            return false;
        }

        // записали
        Logger.Log("Принят ответ на запрос OPTIONS."
            + Environment.NewLine + "Ответ: " + options_test);

        // разберём ответ
        return
            this.ParseOptionsResponse(options_test);
    }

    // имплементация функций в данном классе
    // запросить описание потоков
    protected bool SendDescribe()
    {
        // в строке подключения что-то могло быть после пути,
            // не надо этого смешивать с запросом describe
        int find_question_mark = this.StreamPath.IndexOf("?");
        
        // запомним, что может быть за вопросительным знаком
        this.ConnectionState.QueryString
        = (find_question_mark > 0) ?
        this.StreamPath.Substring(find_question_mark) : "";

        // получим запрос DESCRIBE...
        string describeCommand = this.BuildDescribeRequest();

        // записали
        Logger.Log("Начинается отправление DESCRIBE."
            + Environment.NewLine + "Запрос: " + MaskCredentials(describeCommand));
        
        // что принято
        string describe_test = string.Empty;

        // подключиться...
        if (!this.SendAndReceive(
            // послать DESCRIBE
           describeCommand,
            // принять результат
            out describe_test,
            // сколько времени ждать ответа
            this.ResponseTimeout,
            // команда
            RtspCommandType.Describe))
        {
            // ошибка
            return false;
        }

        // записали
        Logger.Log("Принят ответ на запрос DESCRIBE."
            + Environment.NewLine + "Ответ: " + describe_test);

        
        // DESCRIBE is repeated at most once, and only when the first parse fails while AuthType is
        // not None. The request is rebuilt, so the builder can add credentials on the second try.
        // If the second parse also fails, the method returns false.
        bool test = false;

        // разберём ответ
        test = this.ParseDescribeResponse(describe_test);

        // если неудачно, а требуется аутентификация
        if ((test == false)&&
            (this.AuthType
            != AuthenticationType.None))
        {
            // повторим запрос
            // получим запрос DESCRIBE...
            describeCommand = this.BuildDescribeRequest();

            // записали
            Logger.Log("Начинается отправление DESCRIBE."
                + Environment.NewLine + "Запрос: " + MaskCredentials(describeCommand));
        
            // подключиться...
            if (!this.SendAndReceive(
                // послать DESCRIBE
                describeCommand,
                // принять результат
                out describe_test,
                // сколько времени ждать ответа
                this.ResponseTimeout,
                // команда
                RtspCommandType.Describe))
            {
                // ошибка
                return false;
            }

            // записали
            Logger.Log("Принят ответ на запрос DESCRIBE."
                + Environment.NewLine + "Ответ: " + describe_test);

            // разберём ответ
            test = this.ParseDescribeResponse(describe_test);
        }

        // результат вызова этой функции
        return test;
    }

    // имплементация функций в данном классе
    // инициализировать видеопоток
    protected bool SendSetupVideo()
    {
        // адрес для запроса на установку соответствия с видеопотоком
        if (!this.State.HasContentBase)
        {
            // A '?' at position 0 is not treated as a query separator, so the whole path is kept.
            int find_question_mark = this.StreamPath.IndexOf("?");

            // определим адрес...
            this.State.ServerVersion
                = "rtsp://" + this.Host
                + ((find_question_mark > 0) ?
                this.StreamPath.Substring(0, find_question_mark)
                : this.StreamPath);
        }

        // получим запрос...
        string setupCommand = this.BuildSetupVideoRequest();

        // записали
        Logger.Log("Начинается отправление SETUP VIDEO."
            + Environment.NewLine + "Запрос: " + MaskCredentials(setupCommand));

        // результат
        string setup_video_test = string.Empty;

        // сходили за данными
        if (!this.SendAndReceive(
            // запрос
            setupCommand,
            // результат
            out setup_video_test,
            // сколько ждать
            this.ResponseTimeout,
            // команда
            RtspCommandType.SetupVideo))
        {
            // ошибка
            return false;
        }

        // получим ответ на запрос...
        // записали
        Logger.Log("Принят ответ на запрос SETUP VIDEO."
            + Environment.NewLine + "Ответ: " + setup_video_test);
        
        // This SETUP address is computed only when the session has no content base. It uses Host
        // without Port and drops any query string from the path.
        return this.ParseSetupVideoResponse(setup_video_test);
    }

    // имплементация функций в данном классе
    // инициализировать аудиопоток
    protected bool SendSetupAudio()
    {
        // получим запрос...
        string setup_audio = this.BuildSetupAudioRequest();

        // записали
        Logger.Log("Начинается отправление SETUP AUDIO."
            + Environment.NewLine + "Запрос: " + MaskCredentials(setup_audio));
        
        // результат
        string setup_audio_test = string.Empty;

        // сходили за данными
        if (!this.SendAndReceive(
            // запрос
            setup_audio,
            // результат
            out setup_audio_test,
            // сколько ждать
            this.ResponseTimeout,
            // команда
            RtspCommandType.SetupAudio))
        {
            // ошибка
            return false;
        }

        // получим ответ на запрос...
        // записали
        Logger.Log("Принят ответ на запрос SETUP AUDIO."
            + Environment.NewLine + "Ответ: " + setup_audio_test);
        
        return this.ParseSetupAudioResponse(setup_audio_test);
    }

    // имплементация функций в данном классе
    // инициализировать метаданные
    protected bool SendSetupMetadata()
    {
        // получим запрос...
        string setup_metadata = this.BuildSetupMetadataRequest();

        // записали
        Logger.Log("Начинается отправление SETUP METADATA."
            + Environment.NewLine + "Запрос: " + MaskCredentials(setup_metadata));
        
        // результат
        string setup_metadata_test = string.Empty;

        // сходили за данными
        if (!this.SendAndReceive(
            // запрос
            setup_metadata,
            // результат
            out setup_metadata_test,
            // сколько ждать
            this.ResponseTimeout,
            // команда
            RtspCommandType.SetupMetadata))
        {
            // ошибка
            return false;
        }

        // получим ответ на запрос...
        // записали
        Logger.Log("Принят ответ на запрос SETUP METADATA."
            + Environment.NewLine + "Ответ: " + setup_metadata_test);
        
        return this.ParseSetupMetadataResponse(setup_metadata_test);
    }

    protected bool SendPlay()
    {
        // получим запрос PLAY...
        string playCommand = this.BuildPlayRequest();

        // записали
        Logger.Log("Начинается отправление PLAY."
            + Environment.NewLine + "Запрос: " + MaskCredentials(playCommand));

        // результат
        string play_test = string.Empty;

        // сходили за данными
        if (!this.SendAndReceive(
            // запрос
            playCommand,
            // результат
            out play_test,
            // сколько ждать
            this.ResponseTimeout,
            // команда
            RtspCommandType.Play))
        {
            // ошибка
            return false;
        }

        // получим ответ на запрос...
        // записали
        Logger.Log("Принят ответ на запрос PLAY."
            + Environment.NewLine + "Ответ: " + play_test);

        return this.ParsePlayResponse(play_test);
    }

    protected bool SendTeardown()
    {
        // получим запрос TEARDOWN...
        string teardownCommand = this.BuildTeardownRequest();

        // записали
        Logger.Log("Начинается отправление TEARDOWN."
            + Environment.NewLine + "Запрос: " + MaskCredentials(teardownCommand));
        
        // каков результат
        string teardown_test = string.Empty;

        // соединились...
        if (!this.SendAndReceive(
            // и запросили teardown
          teardownCommand,
            // ответ
            out teardown_test,
            // сколько времени ждать ответа
            this.ResponseTimeout,
            // команда
            RtspCommandType.Teardown))
        {
            // ошибка
            return false;
        }

        // записали
        Logger.Log("Принят ответ на запрос TEARDOWN."
            + Environment.NewLine + "Ответ: " + teardown_test);

        // разберём ответ
        return this.ParseTeardownResponse(teardown_test);
    }

    // послать запрос и принять ответ
    protected bool SendAndReceive(
        string request, // запрос
        out string response, // ответ
        int timeout, // сколько ждать
        RtspCommandType commandType) // команда
    {
        // response starts as empty, so callers get an empty string, never null, when the send
        // fails or throws.
        response = string.Empty;

        try
        {
            // SendRequest and ReceiveResponse are supplied by the derived class, so any exception
            // they throw is caught here and turned into false.
            if (!this.SendRequest(request, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString()
                    + " камере по протоколу RTSP.");
                return false;
            }

            // An empty or null reply counts as a failure even if the send succeeded.
            if (string.IsNullOrEmpty(response = this.ReceiveResponse(timeout, commandType)))
            {
                Logger.Log("Неудача при приеме сообщения " + commandType.ToString()
                    + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (Exception exceptExchange) // ошибки
        {
            Logger.LogError2(exceptExchange,
                "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }

        return true;
    }
}
