#nullable disable

using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;

/// <summary>
/// Представляет объект для соединения с сервером.
/// </summary>
///
public abstract class RtspClientBase13
{
    /// <summary>
    /// Данные для инициализации сессии.
    /// </summary>
    ///        
    public RtspTrackBase StreamInfo
    {
        get
        {
            // Returns the same object as StreamState, so it is null until something assigns
            // StreamState.
            return StreamState;
        }
    }

    /// <summary>
    /// Тип потока.
    /// </summary>
    ///
    public RtspStreamType StreamType
    {
        // Both accessors go through StreamState, so either one throws while StreamState is null.
        get { return StreamState.NegotiatedStreamType; }
        set { StreamState.NegotiatedStreamType = value; }
    }

    /// <summary>
    /// Контрольный сервер.
    /// </summary>
    ///
    protected string Username;

    /// <summary>
    /// Контрольный порт.
    /// </summary>
    ///
    protected int Port;

    /// <summary>
    /// Имя запрашиваемого ресурса.
    /// </summary>
    ///
    protected string Password;

    /// <summary>
    /// Параметр использования TCP.
    /// </summary>
    ///
    protected bool UseTcp;

    /// <summary>
    /// Параметр многоадресной передачи.
    /// </summary>
    ///
    protected bool IsMulticast;

    /// <summary>
    /// Имя пользователя для хоста.
    /// </summary>
    ///
    protected string Host;

    /// <summary>
    /// Пароль для хоста.
    /// </summary>
    ///
    protected string Path;

    /// <summary>
    /// Номер последовательности RTSP-запроса.
    /// </summary>
    ///
    protected int CSeq;

    /// <summary>
    /// Данные для инициализации сессии.
    /// </summary>
    ///        
    protected RtspTrackBase StreamState;

    /// <summary>
    /// Запускает получение данных.
    /// </summary>
    /// <param name="videoCallback">Обработчик данных.</param>
    /// <param name="audioCallback">Обработчик данных.</param>
    /// <param name="token">Маркер отмены.</param>
    ///
    public abstract void StartReceiving(Action<byte[], bool> videoCallback, Action<byte[], bool> audioCallback, CancellationToken token);

    /// <summary>
    /// Отправляет указанную команду по протоколу RTSP.
    /// </summary>
    /// <param name="request">Команда для отправки.</param>
    /// <param name="command">Тип команды.</param>
    /// <returns>Параметр выполнения. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected abstract bool SendRequest(string request, RtspCommandType command);

    /// <summary>
    /// Получает данные с сервера по протоколу RTSP.
    /// </summary>
    /// <param name="timeout">Таймаут ожидания.</param>
    /// <param name="command">Тип команды.</param>
    /// <returns>Данные или <b>null</b> в случае ошибки.</returns>
    ///
    protected abstract string ReceiveResponse(int timeout, RtspCommandType command);

    /// <summary>
    /// Проверяет наличие соединения с сервером.
    /// </summary>
    ///
    protected abstract bool IsConnected();

    /// <summary>
    /// Отправляет запрос DESCRIBE.
    /// </summary>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected bool SendDescribeRequest()
    {
        string request = BuildDescribeRequest();

        Logger.WriteInfo("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);

        string response;

        // ParseDescribeResponse is called only after a successful exchange, so it never receives a
        // null response.
        if (!SendRequestAndReceive(request, out response, ReadTimeout, RtspCommandType.Describe))
        {
            return false;
        }

        Logger.WriteInfo("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

        return ParseDescribeResponse(response);
    }

    /// <summary>
    /// Возвращает запрос на получение данных.
    /// </summary>
    /// <returns>Запрос.</returns>
    ///
    protected abstract string BuildDescribeRequest();

    /// <summary>
    /// Разбирает и обрабатывает ответ на запрос.
    /// </summary>
    /// <param name="response">Ответ.</param>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected abstract bool ParseDescribeResponse(string response);

    /// <summary>
    /// Отправляет запрос на установление соединения данных.
    /// </summary>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected bool SendSetupVideoRequest()
    {
        string request = BuildSetupVideoRequest();

        Logger.WriteInfo("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + request);

        string response;

        if (!SendRequestAndReceive(request, out response, ReadTimeout, RtspCommandType.SetupVideo))
        {
            return false;
        }

        Logger.WriteInfo("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

        return ParseSetupVideoResponse(response);
    }

    /// <summary>
    /// Возвращает запрос на установление соединения данных.
    /// </summary>
    /// <returns>Запрос.</returns>
    ///
    protected abstract string BuildSetupVideoRequest();

    /// <summary>
    /// Разбирает и обрабатывает ответ на запрос.
    /// </summary>
    /// <param name="response">Ответ.</param>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected abstract bool ParseSetupVideoResponse(string response);

    /// <summary>
    /// Отправляет запрос на установление соединения данных.
    /// </summary>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected bool SendSetupAudioRequest()
    {
        string request = BuildSetupAudioRequest();

        Logger.WriteInfo("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + request);

        string response;

        if (!SendRequestAndReceive(request, out response, ReadTimeout, RtspCommandType.SetupAudio))
        {
            return false;
        }

        Logger.WriteInfo("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

        return ParseSetupAudioResponse(response);
    }

    /// <summary>
    /// Возвращает запрос на установление соединения данных.
    /// </summary>
    /// <returns>Запрос.</returns>
    ///
    protected abstract string BuildSetupAudioRequest();

    /// <summary>
    /// Разбирает и обрабатывает ответ на запрос.
    /// </summary>
    /// <param name="response">Ответ.</param>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected abstract bool ParseSetupAudioResponse(string response);

    /// <summary>
    /// Отправляет запрос на запуск данных.
    /// </summary>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected bool SendPlayRequest()
    {
        string request = BuildPlayRequest();

        Logger.WriteInfo("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + request);

        string response;

        if (!SendRequestAndReceive(request, out response, ReadTimeout, RtspCommandType.Play))
        {
            return false;
        }

        Logger.WriteInfo("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

        return ParsePlayResponse(response);
    }

    /// <summary>
    /// Возвращает запрос на запуск данных.
    /// </summary>
    /// <returns>Запрос.</returns>
    ///
    protected abstract string BuildPlayRequest();

    /// <summary>
    /// Разбирает и обрабатывает ответ на запрос.
    /// </summary>
    /// <param name="response">Ответ.</param>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected abstract bool ParsePlayResponse(string response);

    /// <summary>
    /// Отправляет запрос TEARDOWN на останов данных.
    /// </summary>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected bool SendTeardownRequest()
    {
        string request = BuildTeardownRequest();

        Logger.WriteInfo("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + request);

        string response;

        if (!SendRequestAndReceive(request, out response, ReadTimeout, RtspCommandType.Teardown))
        {
            return false;
        }

        Logger.WriteInfo("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);

        return ParseTeardownResponse(response);
    }

    /// <summary>
    /// Возвращает запрос TEARDOWN на останов данных.
    /// </summary>
    /// <returns>Запрос.</returns>
    ///
    protected abstract string BuildTeardownRequest();

    /// <summary>
    /// Разбирает и обрабатывает ответ на запрос.
    /// </summary>
    /// <param name="response">Ответ.</param>
    /// <returns>Параметр операции. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected abstract bool ParseTeardownResponse(string response);

    /// <summary>
    /// Отправляет указанную команду и получает ответ на неё по протоколу RTSP в синхронном режиме.
    /// </summary>
    /// <param name="request">Команда для отправки.</param>
    /// <param name="response">Ответ.</param>
    /// <param name="timeout">Таймаут ожидания.</param>
    /// <param name="command">Тип команды.</param>
    /// <returns>Параметр выполнения. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    protected bool SendRequestAndReceive(string request, out string response, int timeout, RtspCommandType command)
    {
        // An empty string is set first so that callers get a defined out value on every path that
        // returns false.
        response = string.Empty;

        try
        {
            if (!SendRequest(request, command))
            {
                Logger.WriteInfo("Неудача при посылке сообщения " + command.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            // A null response counts as failure; an empty but non-null string still counts as
            // success.
            if ((response = ReceiveResponse(timeout, command)) == null)
            {
                Logger.WriteInfo("Неудача при приеме сообщения " + command.ToString() + " с камеры по протоколу RTSP.");

                return false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions from derived SendRequest or ReceiveResponse are caught and logged here,
            // and the caller sees only false.
            Logger.WriteExceptionInfo(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Отправляет указанную команду по протоколу RTSP в синхронном потоке.
    /// </summary>
    /// <param name="stream">Протокольный поток данных.</param>
    /// <param name="request">Команда для отправки.</param>
    /// <param name="command">Тип команды.</param>
    /// <returns>Параметр выполнения. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    public static bool SendCommand(NetworkStream stream, string request, RtspCommandType command)
    {
        try
        {
            // A null stream or an empty request fails without writing anything to the stream.
            if ((stream == null) || string.IsNullOrEmpty(request))
            {
                return false;
            }

            byte[] bytes = Encoding.ASCII.GetBytes(request);
            stream.Write(bytes, 0x0, bytes.Length);

            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + request);
            return false;
        }
    }

    /// <summary>
    /// Получает данные с потока по протоколу RTSP.
    /// </summary>
    /// <param name="stream">Протокольный поток данных.</param>
    /// <param name="terminator">Признак окончания ответа.</param>
    /// <param name="timeout">Таймаут ожидания данных.</param>
    /// <param name="command">Тип команды.</param>
    /// <returns>Данные или <b>null</b> в случае ошибки.</returns>
    ///
    public static string ReadResponse(NetworkStream stream, byte[] terminator, int timeout, RtspCommandType command)
    {
        try
        {
            // No response is read after TEARDOWN; null is returned, which SendRequestAndReceive
            // treats as failure.
            if ((stream == null) || (command == RtspCommandType.Teardown))
            {
                return null;
            }

            byte[] buffer = new byte[102400];
            // After PLAY, bytes are read one at a time so the read stops at the end of the header
            // and media data that follows stays in the stream.
            int chunkSize = 0x1;

            if (command != RtspCommandType.Play)
            {
                chunkSize = 5120;
            }

            int index = -0x1;
            int total = 0x0;
            int read;

            while ((read = stream.Read(buffer, total, chunkSize)) > 0x0)
            {
                total += read;

                // The buffer keeps room for one more full chunk; it doubles from 102400 bytes as
                // needed, so a long stream of data can make it grow without limit.
                while (total + chunkSize > buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }

                if (command == RtspCommandType.Play)
                {
                    // Only PLAY looks for the header terminator; the other commands read until no
                    // data arrives within the timeout.
                    index = ByteSearch.IndexOf(buffer, terminator, 0x0, total);

                    // A match at index 0 does not end the loop, because only a positive index
                    // causes the break.
                    if (index > 0x0)
                    {
                        break;
                    }
                }

                // The read ends once the stream stays empty after a single wait of the given
                // timeout, so a slow reply can be cut short.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.SleepSafely(timeout);

                    if (!stream.DataAvailable)
                    {
                        break;
                    }
                }
            }

            // Bytes are decoded as ASCII, and any non-ASCII byte turns into '?'.
            return Encoding.ASCII.GetString(buffer, 0x0, total);
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Таймаут ожидания ответа.
    /// </summary>
    ///
    protected int ReadTimeout = 200;

    /// <summary>
    /// Признак окончания заголовка RTSP.
    /// </summary>
    ///
    protected byte[] HeaderTerminator = new byte[] { 0xD, 0xA, 0xD, 0xA };

    /// <summary>
    /// Инициализирует новый экземпляр класса.
    /// </summary>
    /// <param name="user">Имя пользователя для хоста.</param>
    /// <param name="password">Пароль для хоста.</param>
    /// <param name="streamType">Тип запрашиваемого потока.</param>
    /// <param name="server">Имя хоста.</param>
    /// <param name="port">Порт хоста.</param>
    /// <param name="file">Имя запрашиваемого ресурса (фиксированная часть).</param>
    /// <param name="useTcp">Параметр использования TCP.</param>
    /// <param name="multicast">Параметр многоадресной передачи.</param>
    ///
    public RtspClientBase13(string user, string password, RtspStreamType streamType, string server, int port, string file, bool useTcp, bool multicast)
    {
        // The fields are assigned crosswise to the parameters: Host holds user, Path holds
        // password, Username holds server and Password holds file.
        Host = user;
        Path = password;
        Username = server;
        Port = port;
        Password = file;
        UseTcp = useTcp;
        IsMulticast = multicast;
    }

    /// <summary>
    /// Маркер, являются ли учетные данные для входа заполненными.
    /// </summary>
    ///
    public bool HasAddress
    {
        get
        {
            // Returns false only when both Host and Path are empty, which are the user and
            // password values from the constructor.
            if (string.IsNullOrEmpty(Host) && string.IsNullOrEmpty(Path))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Устанавливает соединение при помощи RTSP.
    /// </summary>
    /// <returns>Параметр выполнения. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    public virtual bool Connect()
    {
        // The session requires an existing connection, and no connection is opened here.
        if (!IsConnected())
        {
            return false;
        }

        if (!SendDescribeRequest())
        {
            return false;
        }

        // ParseDescribeResponse is expected to set StreamType; if it remains None, nothing is set
        // up.
        if (StreamType == RtspStreamType.None)
        {
            return false;
        }

        // Video SETUP is sent before audio SETUP, and a failure in either one stops the sequence
        // before PLAY.
        if ((StreamType == RtspStreamType.VideoAndAudio) || (StreamType == RtspStreamType.VideoOnly))
        {
            if (!SendSetupVideoRequest())
            {
                return false;
            }
        }

        if ((StreamType == RtspStreamType.VideoAndAudio) || (StreamType == RtspStreamType.AudioOnly))
        {
            if (!SendSetupAudioRequest())
            {
                return false;
            }
        }

        if (!SendPlayRequest())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Завершает соединение при помощи RTSP.
    /// </summary>
    /// <returns>Параметр выполнения. <b>true</b> - выполнено успешно, <b>false</b> - ошибка.</returns>
    ///
    public virtual bool Stop()
    {
        try
        {
            // ReadResponse always returns null for TEARDOWN, so with it this method returns false
            // even after the request was sent.
            return SendTeardownRequest();
        }
        catch (Exception ex)
        {
            // The exception is logged with an empty message.
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }
}
