using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video;
using System.Threading;
using MideDor.DevCon.Vivotek.Extensions;

/// <summary>
/// This class model connection to IP camera using private Vivotek protocol
/// Класс имитирует соединение с IP-камерой по собственному протоколу Vivotek
/// </summary>
public class B1ConnectionModel
{
    #region Fields

    /// <summary>
    /// Supply connection (GET)
    /// Подготоавительный сокет (GET)
    /// </summary>
    protected TcpClient ControlSocket;
    /// <summary>
    /// Supply connection (POST)
    /// Подготоавительный сокет (POST)
    /// </summary>
    protected TcpClient PostSocket;
    /// <summary>
    /// Preview socket
    /// Слушающий сокет
    /// </summary>
    protected TcpClient DownstreamSocket;
    /// <summary>
    /// Camera IP
    /// IP-камеры
    /// </summary>
    protected string Host;
    /// <summary>
    /// Camera port
    /// Порт камеры
    /// </summary>
    protected int CamPort;
    /// <summary>
    /// Path to file (generally /cgi-bin/control.cgi)
    /// Путь к файлу (в основном /cgi-bin/control.cgi)
    /// </summary>
    protected string ControlPath;
    /// <summary>
    /// Flag indicating of using https
    /// Флаг для индикации использования https
    /// </summary>
    protected bool UseTls;
    /// <summary>
    /// Flag indicating that invalid certificates are accepted
    /// Флаг для индикации принятия недействительных сертификатов
    /// </summary>
    protected bool AcceptInvalidCertificates;
    /// <summary>
    /// Credentials for login to camera
    /// Учётные данные для входа на камеру
    /// </summary>
    protected NetworkCredential Credentials;
    /// <summary>
    /// Model of header parameters to control stream
    /// Модель параметров заголовка для управления потоком
    /// </summary>
    protected StreamOptions3 Settings;
    /// <summary>
    /// Channel identifier used in SETUP command frame
    /// Идентификатор канала, используемый в кадре команды SETUP
    /// </summary>
    protected byte ChannelId;
    /// <summary>
    /// Id of GET-request (must be started with 1)
    /// ИД GET-запроса (должен начинаться с 1)
    /// </summary>
    protected int SequenceNumber = 1;
    /// <summary>
    /// Timeout of waiting for response data
    /// Время ожидания данных ответа
    /// </summary>
    protected int ResponseTimeout = 200;
    /// <summary>
    /// Protocol version
    /// Версия протокола
    /// </summary>
    protected string HttpVersion = "HTTP/1.1";
    /// <summary>
    /// Delimiter between ending of request header and data of request
    /// Разделитель для конца заголовка запроса и данных запроса
    /// </summary>
    protected Byte[] HeaderTerminator = new Byte[] { 13, 10, 13, 10 };

    #endregion

    /// <summary>
    /// Initializes a new instance of the B1ConnectionModel class with the specified ip address and port.
    /// Инициализирует новый экземпляр класс B1ConnectionModel, используя указанные IP-адреса и порт.
    /// </summary>
    /// <param name="credentials">
    /// Credentials for login to camera
    /// Учётные данные для входа на камеру
    /// </param>
    /// <param name="camIP">
    /// The IP address of the camera
    /// IP-адрес камеры
    /// </param>
    /// <param name="camPort">
    /// The port number of the camera
    /// Номер порта, указывающий порт камеры
    /// </param>
    /// <param name="useHTTPS">
    /// Flag indicating of using https
    /// Флаг для индикации использования https
    /// </param>
    /// <param name="streamType">
    /// Stream type
    /// Тип потока
    /// </param>
    /// <param name="profile">
    /// Profile name
    /// Имя профиля
    /// </param>
    /// <param name="sessionId">
    /// Identification of stream session
    /// Идентификатор сеанса потока
    /// </param>
    /// <param name="acceptInvalidCertificates">
    /// Flag indicating that invalid certificates are accepted
    /// Флаг для индикации принятия недействительных сертификатов
    /// </param>
    public B1ConnectionModel(NetworkCredential credentials, string camIP, int camPort, bool useHTTPS, VcmStreamType streamType, string profile, string sessionId, bool acceptInvalidCertificates)
    {
        Credentials = credentials;
        Host = camIP;
        CamPort = camPort;
        ControlPath = "/cgi-bin/control.cgi";

        UseTls = useHTTPS;
        Settings = new StreamOptions3()
        {
            StreamType = streamType,
            Path = profile,
            Alias = sessionId
        };
        // This overload sends SETUP on channel 193 and stores sessionId in Alias, which later
        // names the audio stream.
        ChannelId = 193;
        AcceptInvalidCertificates = acceptInvalidCertificates;
    }

    /// <summary>
    /// Initializes a new instance of the B1ConnectionModel class with the specified ip address and port.
    /// Инициализирует новый экземпляр класс B1ConnectionModel, используя указанные IP-адреса и порт.
    /// </summary>
    /// <param name="credentials">
    /// Credentials for login to camera
    /// Учётные данные для входа на камеру
    /// </param>
    /// <param name="camIP">
    /// The IP address of the camera
    /// IP-адрес камеры
    /// </param>
    /// <param name="camPort">
    /// The port number of the camera
    /// Номер порта, указывающий порт камеры
    /// </param>
    /// <param name="useHTTPS">
    /// Flag indicating of using https
    /// Флаг для индикации использования https
    /// </param>
    /// <param name="streamType">
    /// Stream type
    /// Тип потока
    /// </param>
    /// <param name="profile">
    /// Profile name
    /// Имя профиля
    /// </param>
    public B1ConnectionModel(NetworkCredential credentials, string camIP, int camPort, bool useHTTPS, VcmStreamType streamType, string profile)
    {
        Credentials = credentials;
        Host = camIP;
        CamPort = camPort;
        ControlPath = "/cgi-bin/control.cgi";

        UseTls = useHTTPS;
        Settings = new StreamOptions3()
        {
            StreamType = streamType,
            Path = profile,
        };
        // The overload without a session id uses channel 145 and leaves Alias and
        // AcceptInvalidCertificates unset.
        ChannelId = 145;
    }

    #region Common methods

    /// <summary>
    /// Connect to camera
    /// Соединиться с камерой
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    public virtual bool OpenSession()
    {
        // The four steps must run in this order. Each one depends on values the previous step
        // stored in Settings: the SID in Password, the stream name in Host, and the session in
        // UserName. The first failure stops the chain.
        if (InitializeB1GetConnection())
        {
            if (InitializeStreamControl())
            {
                if (InitializeB2Connection())
                {
                    if (InitializeStreamChannel())
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Disconnect from camera
    /// Отсоединиться от камеры
    /// </summary>
    public virtual void CloseSession()
    {
        try
        {
            // STOP must be sent before CLOSE. If either one fails, the remaining request is
            // skipped, but all the sockets are still closed in finally.
            if (!StopRequest())
            {
                throw new ApplicationException("STOP failed");
            }

            if (!CloseRequest())
            {
                throw new ApplicationException("CLOSE failed");
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
        }
        finally
        {
            try
            {
                // Each socket is closed in its own try block, so an error on one does not stop the
                // others from closing. Setting each field to null allows a repeated CloseSession
                // to skip sockets that are already closed.
                if (ControlSocket != null)
                {
                    ControlSocket.Close();
                    ControlSocket = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionInfo(ex, "");
            }

            try
            {
                if (PostSocket != null)
                {
                    PostSocket.Close();
                    PostSocket = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionInfo(ex, "");
            }

            try
            {
                if (DownstreamSocket != null)
                {
                    DownstreamSocket.Close();
                    DownstreamSocket = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionInfo(ex, "");
            }
        }
    }

    /// <summary>
    /// Proccess stream for B2 connection
    /// Обработка потока для подключения B2
    /// </summary>
    /// <param name="videoCallback">
    /// Callback for system
    /// </param>
    /// <param name="audioCallback">
    /// Callback for system
    /// </param>
    /// <param name="cancellationToken">
    /// Cancellation token used to close thread
    /// </param>
    public virtual void StartReceiving(Action<byte[]> videoCallback, Action<byte[]> audioCallback, CancellationToken cancellationToken)
    {
        List<ReadStreamModel> streams = new List<ReadStreamModel>();
        if (Settings.StreamType == VcmStreamType.VideoAndAudio ||
            Settings.StreamType == VcmStreamType.VideoOnly)
        {
            //Video stream
            //Видео поток
            ReadStreamModel videoStream = new ReadStreamModel(videoCallback, Settings.Path);
            streams.Add(videoStream);
        }

        if (Settings.StreamType == VcmStreamType.VideoAndAudio ||
            Settings.StreamType == VcmStreamType.AudioOnly)
        {
            //Audio stream
            //Аудио поток
            ReadStreamModel audioStream = new ReadStreamModel(audioCallback, Settings.Alias);
            streams.Add(audioStream);
        }

        // A stream type that matches neither branch leaves the list empty and throws, instead of
        // reading from the downstream socket.
        if (streams.Count > 0)
        {
            // This call blocks until the reader returns. Cancellation is handled only through the
            // token passed to it.
            InterleavedStreamReader3 reader = new InterleavedStreamReader3(DownstreamSocket.GetStream(), streams, KeepAlive);
            reader.ReadPackets(cancellationToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по B2");
        }
    }

    #endregion

    #region Helping request methods

    /// <summary>
    /// Initialize B1 GET and POST connections
    /// Инициализировать подключения B1 GET и POST
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool InitializeB1GetConnection()
    {
        try
        {
            ///Generate session id
            ///Генерация идентификатора сессии
            string sessionId = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            // The Base64 form of a 16-byte Guid is 24 characters long and ends in "==". Keeping
            // the first 22 characters drops that padding.
            sessionId = sessionId.Remove(22);

            ///Create b1 socket
            ///Создаем b1 сокет
            ControlSocket = SocketFactory.CreateClient(UseTls, AcceptInvalidCertificates);
            ///Initialize GET-request
            ///Создаем GET-запрос
            string getReqText1 = string.Format(
                "GET {0} {1}\r\nx-sessioncookie: {2}\r\nAccept: application/x-vvtk-tunnelled\r\nUser-Agent: {3}\r\nHost: {4}\r\nCache-Control: no-cache\r\nAuthorization: Basic {5}\r\n\r\n",
                ControlPath,
                HttpVersion,
                sessionId,
                ClientInfo.UserAgent,
                Host,
                AuthenticationHelper.ComputeBasicAuthToken(Credentials.UserName, Credentials.Password)
            );

            ///Create b1 socket
            ///Создаем b1 сокет
            PostSocket = SocketFactory.CreateClient(UseTls, AcceptInvalidCertificates);
            ///Initialize POST-request
            ///Создаем POST-запрос
            string postReqText = string.Format(
                "POST {0} {1}\r\nx-sessioncookie: {2}\r\nContent-Type: application/x-vvtk-tunnelled\r\nUser-Agent: {3}\r\nHost: {4}\r\nContent-Length: {5}\r\nCache-Control: no-cache\r\nAuthorization: Basic {6}\r\n\r\n",
                ControlPath,
                HttpVersion,
                sessionId,
                ClientInfo.UserAgent,
                Host,
                "37560",
                AuthenticationHelper.ComputeBasicAuthToken(Credentials.UserName, Credentials.Password)
            );

            ///Connect to camera
            ///Подключаемся к камере
            ControlSocket.Connect(Host, CamPort);
            ///Logging
            ///Логирование
            Logger.Log("Начинается отправление GET-запроса: " + Environment.NewLine + "Запрос: " + HideAuthorization(getReqText1));
            ///Send GET-request
            ///Отправляем GET-запрос
            if (B1SendB1Data(getReqText1, VcmCommandType.Init1))
            {
                string responsegetMsg;

                ///Recieve info about cameras settings, by sending USER ID info username, password
                ///Получаем информацию о форматах камеры, отсылая USER ID логин, пароль
                if ((responsegetMsg = B1ReadResponse(ResponseTimeout, VcmCommandType.Init1)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                    return false;
                }
                else
                {
                    ///Logging
                    ///Логирование
                    Logger.Log("Получен ответ на GET-запрос: " + Environment.NewLine + "Ответ: " + responsegetMsg);
                }

                ///Try get response request code, if GET succeed - will be 200
                ///Пытаемся получить код ответа на запрос, если GET был осуществлен, то будет 200
                string getResponse = responsegetMsg.GetFieldValue(HttpVersion, new char[] { ' ' }, new char[] { ' ' });
                // An empty status is treated as a failure without logging. A non-numeric status
                // throws in Convert.ToInt32, and the catch below turns that into false.
                if (getResponse != string.Empty)
                {
                    if (Convert.ToInt32(getResponse) == 200)
                    {
                        ///Get session id
                        ///Получаем идентификатор сессии
                        Settings.Password = responsegetMsg.GetFieldValue("SID", new char[] { ':' }, new char[] { '\r', '\n' });
                        Settings.Password = Settings.Password.Trim();

                        ///Logging
                        ///Логирование
                        Logger.Log("Начинается отправление POST-запроса: " + Environment.NewLine + "Запрос: " + HideAuthorization(postReqText));

                        PostSocket.Connect(Host, CamPort);

                        ///Send POST request
                        ///Отправляем POST-запрос
                        if (B1SendB1Data(postReqText, VcmCommandType.Init2))
                        {
                            ///Receive OPEN response
                            ///Получаем ответ OPEN
                            if ((responsegetMsg = B1ReadResponse(ResponseTimeout, VcmCommandType.Init2)) == null)
                            {
                                Logger.Log("Ошибка при чтении ответа OPEN.");
                                return false;
                            }
                            else
                            {
                                ///Logging
                                ///Логирование
                                Logger.Log("Получен ответ OPEN: " + Environment.NewLine + "Ответ: " + responsegetMsg);
                            }

                            ///Get stream name
                            ///Получаем имя потока
                            Settings.Host = responsegetMsg.GetFieldValue("OPEN", new char[] { ' ' }, new char[] { ' ' });
                            return true;
                        }
                        Logger.Log("Неудача при посылке POST-запроса камере.");
                        return false;
                    }
                    return false;
                }
                return false;
            }
            Logger.Log("Неудача при посылке GET-запроса камере.");
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Initialize stream control
    /// Инициализировать выбор потока
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool InitializeStreamControl()
    {
        try
        {
            ///Create SETUP request
            ///Создаем SETUP-запрос
            string audioFormat = string.Empty;
            string videoFormat = string.Empty;
            // Only VideoAndAudio and VideoOnly fill these values. For AudioOnly, both ChNo and
            // Accept are sent empty.
            if (Settings.StreamType == VcmStreamType.VideoAndAudio)
            {
                audioFormat = "avboth";
                videoFormat = "audio/g7221,audio/g729,audio/aac,video/jpeg,video/mp4v,";
            }
            else if (Settings.StreamType == VcmStreamType.VideoOnly)
            {
                audioFormat = "vonly";
                videoFormat = "video/jpeg,video/mp4v,";
            }

            // The Accept list goes into the ChNo field, and the mode word goes into Accept,
            // following the order of the arguments.
            string setupMsg = string.Format(
                "SETUP {0} \r\nCSeq: {1}\r\nChDir: downstream\r\nChNo: {2}\r\nAccept: {3}\r\nTransport: {4}\r\n\r\n",
                Settings.Host,
                SequenceNumber,
                audioFormat,
                videoFormat,
                "HTTP"
            );

            ///Encoding
            ///Кодирование
            setupMsg = setupMsg.EncodeStringWithMagicNumber();
            ///Logging
            ///Логирование
            Logger.Log("Начинается отправление запроса SETUP: " + Environment.NewLine + "Запрос: " + setupMsg);

            ///Send SETUP respuest
            ///Отправляем SETUP запрос
            if (B1SendB1Data(setupMsg, VcmCommandType.Setup))
            {
                ///Get id number and increment it
                ///Увеличиваем айди числа
                SequenceNumber++;

                string responseXsetupMsg;
                ///Get XSETUP_sync_ack response
                ///Получаем ответ XSETUP_sync_ack
                if ((responseXsetupMsg = B1ReadResponse(ResponseTimeout, VcmCommandType.Setup)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа XSETUP_SYN_ACK.");
                    return false;
                }
                else
                {
                    ///Logging
                    ///Логирование
                    Logger.Log("Получен ответ XSETUP_SYN_ACK: " + Environment.NewLine + "Ответ: " + responseXsetupMsg);
                }

                ///Check if camera recieved setup packet
                ///Проверяем получала ли камера setup пакет
                string responseStatusSetupCommand = responseXsetupMsg.GetFieldValue(Settings.Host, new char[] { ' ' }, new char[] { '\r', '\n' });
                // The status check is a substring match on the text after the stream name, so any
                // line containing "200" passes.
                if (!responseStatusSetupCommand.Contains("200"))
                {
                    Logger.Log("Сервер вернул код " + responseStatusSetupCommand + ", подтверждении сообщения SETUP.");
                    return false;
                }
                else
                {
                    ///Get session id
                    ///Записываем идентификатор сессии
                    Settings.UserName = responseXsetupMsg.GetFieldValue("Session", new char[] { ':' }, new char[] { '\r', '\n' }).Trim();
                }
                return true;
            }
            Logger.Log("Неудача при посылке камере SETUP.");
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Initialize stream channel
    /// Инициализировать outchannel потока
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool InitializeB2Connection()
    {
        try
        {
            ///Create socket
            ///Создаем сокет
            DownstreamSocket = SocketFactory.CreateClient(UseTls, AcceptInvalidCertificates);

            ///Create GET-request
            ///Создаем GET-запрос
            string getJMediaJCH = string.Format(
                "GET {0}?SID={1} {2}\r\nAccept: */*\r\nHost: {3}\r\nUser-Agent: {4}\r\nCache-Control: no-cache\r\nAuthorization: Basic {5}\r\n\r\n",
                "/cgi-bin/downstream.cgi",
                Settings.Password,
                HttpVersion,
                Host,
                ClientInfo.UserAgent,
                AuthenticationHelper.ComputeBasicAuthToken(Credentials.UserName, Credentials.Password)
            );
            ///Logging
            ///Логирование
            Logger.Log("Начинается отправление GET-запроса: " + Environment.NewLine + "Запрос: " + HideAuthorization(getJMediaJCH));

            ///Send GET-request
            ///Отправляем запрос GET
            DownstreamSocket.Connect(Host, CamPort);
            if (B1SendB1Data(getJMediaJCH, VcmCommandType.Init3_1))
            {
                string response3uMsg;

                // The MEDIA acknowledgement is read from the control socket, even though the
                // request went out on the downstream socket.
                if ((response3uMsg = B1ReadResponse(ResponseTimeout, VcmCommandType.Init3_1)) == null)
                {
                    ///Get JMEDIA_CH_ACK response
                    ///Принимем ответ JMEDIA_CH_ACK
                    Logger.Log("Ошибка при чтении ответа JMEDIA_CH_ACK.");
                    return false;
                }
                else
                {
                    ///Logging
                    ///Логирование
                    Logger.Log("Получен ответ JMEDIA_CH_ACK: " + Environment.NewLine + "Ответ: " + response3uMsg);
                }

                ///Chek all is fine by getting 200 code
                ///Проверяем все ли в порядке по полчению кода 200
                string status = response3uMsg.GetFieldValue(Settings.Host, new char[] { ' ' }, new char[] { '\r', '\n' });
                if (!status.Contains("200"))
                {
                    Logger.Log("Сервер вернул код " + status + ", подтверждении сообщения MEDIA.");
                    return false;
                }

                ///Inrement ID number of request
                ///Увеличиваем ИД номер запроса
                SequenceNumber++;

                ///Get b2 socket last answer
                ///Получение последнего ответа b2 сокета
                if ((response3uMsg = B1ReadResponse(ResponseTimeout, VcmCommandType.Init3_2)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                    return false;
                }
                else
                {
                    ///Try get response request code, if GET succeed - will be 200
                    ///Пытаемся получить код ответа на запрос, если GET был осуществлен, то будет 200
                    string getResponse = response3uMsg.GetFieldValue(HttpVersion, new char[] { ' ' }, new char[] { ' ' });
                    if (getResponse != string.Empty)
                    {
                        if (Convert.ToInt32(getResponse) == 200)
                        {
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
            }
            Logger.Log("Неудача при посылке GET-запроса камере.");
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Initialize stream
    /// Инициализировать поток
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool InitializeStreamChannel()
    {
        try
        {
            ///Create START_STREAM request
            ///Создаем запрос START_STREAM
            string startStreamText = string.Format(
                "START_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n",
                Settings.Host,
                Settings.UserName,
                SequenceNumber
            );
            ///Encoding
            ///Кодирование
            startStreamText = startStreamText.EncodeStringWithMagicNumber();
            ///Logging
            ///Логирование
            Logger.Log("Начинается отправление START_STREAM: " + Environment.NewLine + "Запрос: " + startStreamText);

            ///Sens START_STREAM request
            ///Отправляем запрос START_STREAM
            if (B1SendB1Data(startStreamText, VcmCommandType.Start))
            {
                string responseResponseStartStreamMsg;
                ///Get NSTART_STREAM_ACK response
                ///Получаем ответ NSTART_STREAM_ACK
                if ((responseResponseStartStreamMsg = B1ReadResponse(ResponseTimeout, VcmCommandType.Start)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа NSTART_STREAM_ACK.");
                    return false;
                }
                else
                {
                    ///Logging
                    ///Логирование
                    Logger.Log("Получен ответ NSTART_STREAM_ACK: " + Environment.NewLine + "Ответ: " + responseResponseStartStreamMsg);
                }

                ///Get response StartStream
                ///Получаем ответ StartStream
                string responseStatusStartStreamCommand = responseResponseStartStreamMsg.GetFieldValue(Settings.Host, new char[] { ' ' }, new char[] { '\r', '\n' });
                if (!responseStatusStartStreamCommand.Contains("200"))
                {
                    Logger.Log("Сервер вернул код " + responseStatusStartStreamCommand + ", при подтверждении сообщения START.");
                    return false;
                }

                ///Increment ID number of command
                ///Увеличиваем ИД номер запроса
                SequenceNumber++;

                return true;
            }
            Logger.Log("Неудача при посылке камере START.");
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Sending of KeepAlive packet
    /// Отправка пакета KeepAlive
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool KeepAlive()
    {
        try
        {
            ///Create KeepAlive request
            ///Создаем запрос KeepAlive
            string keepAliveMsg = string.Format("KEEP_ALIVE {0} \r\nRecReport: plf=0\r\n\r\n", Settings.Host);
            ///Encoding
            ///Кодирование
            keepAliveMsg = keepAliveMsg.EncodeStringWithMagicNumber();

            ///Send KeepAlive request
            ///Отправляем запрос KeepAlive
            if (!B1SendB1Data(keepAliveMsg, VcmCommandType.KeepAlive))
            {
                Logger.Log("Неудача при посылке камере KEEP-ALIVE.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Send stop request
    /// Отправить запрос stop
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool StopRequest()
    {
        try
        {
            ///Create STOP request
            ///Создаем запрос STOP
            string stopStreamText = string.Format(
                "STOP_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n",
                Settings.Host,
                Settings.UserName,
                SequenceNumber
            );
            ///Encoding
            ///Кодирование
            stopStreamText = stopStreamText.EncodeStringWithMagicNumber();
            ///Logging
            ///Логирование
            Logger.Log("Начинается отправление STOP: " + Environment.NewLine + "Запрос: " + stopStreamText);

            ///Send stop request
            ///Отправляем запрос stop
            if (B1SendB1Data(stopStreamText, VcmCommandType.Stop))
            {
                return true;
            }
            else
            {
                Logger.Log("Неудача при посылке камере STOP.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Send close request
    /// Отправить запрос close
    /// </summary>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool CloseRequest()
    {
        try
        {
            ///Create CLOSE request
            ///Создаем запрос CLOSE
            string closeText = string.Format("CLOSE {0} \r\n\r\n", Settings.Host);
            ///Encoding
            ///Кодирование
            closeText = closeText.EncodeStringWithMagicNumber();
            ///Logging
            ///Логирование
            Logger.Log("Начинается отправление CLOSE: " + Environment.NewLine + "Запрос: " + closeText);

            ///Send close request
            ///Отправляем запрос close
            if (B1SendB1Data(closeText, VcmCommandType.Close))
            {
                return true;
            }
            else
            {
                Logger.Log("Неудача при посылке камере CLOSE.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Send B1 data
    /// Отправка данных B1
    /// </summary>
    /// <param name="dataToSend">
    /// Data to send
    /// Данные, которые необходимо отправить
    /// </param>
    /// <param name="command">
    /// Command type
    /// Тип команды
    /// </param>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    private bool B1SendB1Data(string dataToSend, VcmCommandType command)
    {
        try
        {
            // Init1 goes out on the control (GET) socket and Init3_1 on the downstream socket.
            // Every other command, including Init2 and all framed commands, is written to the POST
            // socket.
            if (command == VcmCommandType.Init1)
            {
                ///Get connection stream depending on current socket
                ///Получить поток соединений в зависимости от текущего сокета
                if (ControlSocket != null && ControlSocket.GetStream() != null)
                {
                    return SendCommand(ControlSocket.GetStream(), dataToSend, command, ChannelId);
                }
            }
            else if (command == VcmCommandType.Init3_1)
            {
                ///Get connection stream depending on current socket
                ///Получить поток соединений в зависимости от текущего сокета
                if (DownstreamSocket != null && DownstreamSocket.GetStream() != null)
                {
                    return SendCommand(DownstreamSocket.GetStream(), dataToSend, command, ChannelId);
                }
            }
            else
            {
                ///Get connection stream depending on current socket
                ///Получить поток соединений в зависимости от текущего сокета
                if (PostSocket != null && PostSocket.GetStream() != null)
                {
                    return SendCommand(PostSocket.GetStream(), dataToSend, command, ChannelId);
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Read B1 data
    /// Чтение данных B1
    /// </summary>
    /// <param name="timeout">
    /// Time of waiting for response data
    /// Время ожидания данных ответа
    /// </param>
    /// <param name="command">
    /// Command type
    /// Тип команды
    /// </param>
    /// <returns>
    /// Response text, otherwise - null
    /// Текст ответа, иначе - null
    /// </returns>
    private string B1ReadResponse(int timeout, VcmCommandType command)
    {
        try
        {
            // Init3_2 is read from the downstream socket. Every other reply, including the ones
            // for commands sent on the POST socket, is read from the control socket.
            if (command == VcmCommandType.Init3_2)
            {
                ///Get connection stream depending on current socket
                ///Получить поток соединений в зависимости от текущего сокета
                if (DownstreamSocket != null && DownstreamSocket.GetStream() != null)
                {
                    return ReadResponse(DownstreamSocket.GetStream(),
                                        HeaderTerminator,
                                        timeout,
                                        command);
                }
                return null;
            }

            ///Get connection stream depending on current socket
            ///Получить поток соединений в зависимости от текущего сокета
            if (ControlSocket != null && ControlSocket.GetStream() != null)
            {
                return ReadResponse(ControlSocket.GetStream(),
                                    HeaderTerminator,
                                    timeout,
                                    command);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу VCM при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Send command to camera by VCM protocol
    /// Отправить команду камере по протоколу VCM
    /// </summary>
    /// <param name="stream">
    /// Network stream
    /// Сетевой поток
    /// </param>
    /// <param name="data">
    /// Text of command
    /// Текст команды
    /// </param>
    /// <param name="command">
    /// Command type
    /// Тип команды
    /// </param>
    /// <param name="channelId">
    /// Channel identifier
    /// Идентификатор канала
    /// </param>
    /// <returns>
    /// True if command was successfull, otherwise - False
    /// True если команда была успешной, иначе - False
    /// </returns>
    public static bool SendCommand(NetworkStream stream, string data, VcmCommandType command, byte channelId)
    {
        try
        {
            // Null or empty data is rejected before any bytes reach the socket.
            if (stream == null || string.IsNullOrEmpty(data))
            {
                return false;
            }

            byte[] message;
            // Each command type sets its own second frame byte. SETUP uses the channel id chosen
            // by the constructor, while START and STOP share 93. Types without a case, such as the
            // Init GET and POST requests, are sent as plain ASCII text with no framing.
            if (command == VcmCommandType.Setup)
            {
                message = BuildVcmFrame(data, 0, channelId, 61);
            }
            else if (command == VcmCommandType.Start)
            {
                message = BuildVcmFrame(data, 0, 93, 61);
            }
            else if (command == VcmCommandType.Location)
            {
                message = BuildVcmFrame(data, 0, 0, 61);
            }
            else if (command == VcmCommandType.KeepAlive)
            {
                message = BuildVcmFrame(data, 0, 57, 61);
            }
            else if (command == VcmCommandType.Stop)
            {
                message = BuildVcmFrame(data, 0, 93, 61);
            }
            else if (command == VcmCommandType.Close)
            {
                message = BuildVcmFrame(data, 0, 25, 61);
            }
            else
            {
                message = Encoding.ASCII.GetBytes(data);
            }

            stream.Write(message, 0, message.Length);
            return true;
        }
        catch (Exception ex)
        {
            // Authorization is masked here too, because the data may be one of the HTTP requests
            // that carries Basic credentials.
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере по протоколу VCM: \n" + HideAuthorization(data));
            return false;
        }
    }

    /// <summary>
    /// Read response from camera by VCM protocol
    /// Прочитать ответ камеры по протоколу VCM
    /// </summary>
    /// <param name="stream">
    /// Network stream
    /// Сетевой поток
    /// </param>
    /// <param name="terminator">
    /// Delimiter of response header
    /// Разделитель заголовка ответа
    /// </param>
    /// <param name="timeout">
    /// Time of waiting for response data
    /// Время ожидания данных ответа
    /// </param>
    /// <param name="command">
    /// Command type
    /// Тип команды
    /// </param>
    /// <returns>
    /// Response text, otherwise - null
    /// Текст ответа, иначе - null
    /// </returns>
    public static string ReadResponse(NetworkStream stream, byte[] terminator, int timeout, VcmCommandType command)
    {
        try
        {
            // STOP and CLOSE expect no reply, so they return null without touching the stream. A
            // null stream also returns null.
            if (stream == null || command == VcmCommandType.Stop || command == VcmCommandType.Close)
            {
                return null;
            }

            byte[] buffer = new byte[102400];
            // START replies are read one byte at a time so the loop can stop exactly at the end of
            // the header and leave the bytes after it unread. Other replies are read in 5120-byte
            // chunks and are not checked for the terminator.
            int chunkSize = 1;
            if (command != VcmCommandType.Start)
            {
                chunkSize = 5120;
            }

            int terminatorIndex = -1;
            int totalRead = 0;
            int read = 0;
            while ((read = stream.Read(buffer, totalRead, chunkSize)) > 0)
            {
                totalRead += read;
                // Grows the buffer before the next read so that the following Read call always has
                // chunkSize bytes of room. For example, with a 102400-byte buffer, 5120-byte
                // chunks and 98000 bytes already read, 98000 + 5120 exceeds 102400, so the buffer
                // is doubled to 204800.
                while (totalRead + chunkSize > buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }

                // Only START looks for the blank line that ends the header. Any other reply ends
                // when the socket stays idle for the whole timeout.
                if (command == VcmCommandType.Start)
                {
                    ///Stop reading at the end of response header
                    ///Прекращаем чтение в конце заголовка ответа
                    terminatorIndex = ByteSearch.IndexOf2(buffer, terminator, 0, totalRead);
                    // The check is greater than zero, not zero or more, so a terminator found at
                    // index 0 does not end the read.
                    if (terminatorIndex > 0)
                    {
                        break;
                    }
                }

                // When no bytes are buffered, the loop waits the timeout once and then gives up. A
                // slow camera can therefore produce a partial reply that still returns as non-null
                // text.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(timeout);
                    if (!stream.DataAvailable)
                    {
                        break;
                    }
                }
            }

            // The reply is decoded as ASCII, so any byte above 127 becomes '?'. If the first read
            // returns 0, the result is an empty string, not null.
            return Encoding.ASCII.GetString(buffer, 0, totalRead);
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу VCM при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Build VCM frame
    /// Сформировать кадр VCM
    /// </summary>
    /// <param name="text">
    /// Text of command
    /// Текст команды
    /// </param>
    /// <param name="firstByte">
    /// First byte of frame
    /// Первый байт кадра
    /// </param>
    /// <param name="secondByte">
    /// Second byte of frame
    /// Второй байт кадра
    /// </param>
    /// <param name="lastByte">
    /// Last byte of frame
    /// Последний байт кадра
    /// </param>
    /// <returns>
    /// Array of bytes
    /// Массив байтов
    /// </returns>
    public static byte[] BuildVcmFrame(string text, byte firstByte, byte secondByte, byte lastByte)
    {
        byte[] body = Encoding.ASCII.GetBytes(text);
        // The frame is laid out as two leading bytes, the ASCII body, then one trailing byte. For
        // example, a 10-byte body gives a 13-byte frame with the body at offsets 2 to 11 and
        // lastByte at 12.
        byte[] message = new byte[body.Length + 3];
        message[0] = firstByte;
        message[1] = secondByte;
        message[body.Length + 2] = lastByte;
        Buffer.BlockCopy(body, 0, message, 2, body.Length);
        return message;
    }

    /// <summary>
    /// Hide credentials of request before logging
    /// Скрыть учётные данные запроса перед логированием
    /// </summary>
    private static string HideAuthorization(string request)
    {
        const string marker = "Authorization: Basic ";
        if (string.IsNullOrEmpty(request))
        {
            return request;
        }

        // Only the first Authorization header is masked. Everything up to the end of that line is
        // replaced with ***, and if no CRLF follows, the rest of the string is replaced.
        int start = request.IndexOf(marker, StringComparison.Ordinal);
        if (start < 0)
        {
            return request;
        }

        start += marker.Length;
        int end = request.IndexOf("\r\n", start, StringComparison.Ordinal);
        if (end < 0)
        {
            end = request.Length;
        }
        return request.Substring(0, start) + "***" + request.Substring(end);
    }

    #endregion
}
