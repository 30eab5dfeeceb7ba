using System;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic;
using Basic.Exceptions;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;

/// <summary>
/// Класс предназначен для прослушки звонков от ТВП
/// настроенных в P2P режим без регистрации на SIP-сервере
/// <para/>
/// !!! ВНИМАНИЕ !!!
/// Класс не потокобезопасный
/// </summary>
internal class TrueIpIntercomClient
    : IDisposable
{
    #region ======== Constants ================================================
    /// <summary>
    /// Порт по которому ТВП ожидает входящих запросов
    /// </summary>
    public const int DefaultPort = 0x3201;
    #endregion

    #region ======== Fields ==================================================
    /// <summary>
    /// Флаг работоспособности ТВП
    /// </summary>
    private bool _isRunning;

    /// <summary>
    /// Объект обработки запросов и формирования ответов
    /// </summary>
    private readonly MessageParser _messageParser;

    /// <summary>
    /// Объект обработки запросов на звонок
    /// </summary>
    private readonly ResponseMessageFactory
        _responseFactory;

    /// <summary>
    /// Настройки конфигурации ТВП
    /// </summary>
    private readonly PeerConnection _connection;

    /// <summary>
    /// Объект обработки аудио трафика
    /// </summary>
    private readonly MediaChannel
        _mediaChannel;

    /// <summary>
    /// Параметры звонящего клиента
    /// </summary>
    private CallerInfo _caller;

    /// <summary>
    /// Флаг успешной регистрации ТВП
    /// </summary>
    private bool _isRegistered;

    /// <summary>
    /// Флаг необходимости отправки Hang up сообщения
    /// </summary>
    private bool _needHangUp;

    /// <summary>
    /// Флаг необходимости отправки Bye сообщения
    /// </summary>
    private bool _needBye;

    /// <summary>
    /// Флаг необходимости запуска АТС при ответе
    /// </summary>
    private readonly bool _callAta;
    #endregion

    #region ======== Properties ==============================================
    /// <summary>
    /// Статус
    /// </summary>
    public bool IsRunning
    {
        get { return _isRunning; }
        private set { _isRunning = value; }
    }
    #endregion

    #region ======== Events ==================================================
    /// <summary>
    /// Событие на входящий звонок
    /// </summary>
    public event EventHandler
        CallStarted;

    /// <summary>
    /// Событие на сброс звонка
    /// </summary>
    public event EventHandler
        CallCancelled;

    /// <summary>
    /// Событие доставки Alarm-сообщения
    /// </summary>
    public event EventHandler<
        AlarmEventArgs>
        AlarmReceived;
    #endregion

    #region  ======== Private constants =======================================
    /// <summary>
    /// Буфер общения по UDP
    /// </summary>
    private readonly UdpTransport
        _udpTransport =
        new UdpTransport();

    /// <summary>
    /// Выходящее сообщение
    /// </summary>
    private readonly TrueIpPacket
        _outgoingMessage =
        new TrueIpPacket();
    #endregion
    #region  ======== .ctor ==================================================
    /// <summary>
    /// Конструктор
    /// </summary>
    public TrueIpIntercomClient(
        int imagePort,
        string hostIp,
        IBytesMemoryManager memoryManager,
        Action<RawFrame> writeFrame,
        bool callAta)
    {
        _callAta = callAta;

        _connection =
            new PeerConnection(
                IPAddress.Parse(hostIp),
            imagePort);
        _messageParser =
            new MessageParser();
        _responseFactory =
            new ResponseMessageFactory();
        _mediaChannel =
            new MediaChannel(
                memoryManager,
                writeFrame,
                _callAta);
    }
    #endregion

    #region  ======== Methods =================================================
    /// <summary>
    /// Запуск логической работы ТВП
    /// </summary>
    public void Start()
    {
        // Запуск логической работы
        IsRunning = true;

        // Registration is cleared on every start, so until the station sends a Register request
        // again only Register messages are processed; everything else is silently ignored.
        _isRegistered = false;

        _connection.ResetCredentials();

        // The listening socket is bound to the station's configured port taken from the connection
        // settings, not to DefaultPort.
        _udpTransport.Open(
            _connection.Port,
            _callAta);

        _responseFactory.LoadTemplates();
    }

    /// <summary>
    /// Ожидает любое входящего запроса и пытается его обработать.
    /// </summary>
    /// <returns>true - запрос получен. false - время ожидания истекло</returns>
    public bool ProcessPendingMessage()
    {
        TrueIpPacket incomeMessage;
        // This call does not block: it returns false at once when the socket has no queued data,
        // so the caller has to poll it in a loop.
        var received =
            _udpTransport.TryReceive(
                out incomeMessage);

        // Сообщение не пришло
        if (!received) { return false; }

        // Сообщение пришло и его требуется обработать
        ProcessIncomingMessage(incomeMessage);

        return true;
    }

    /// <summary>
    /// Выполнение действий при Dispose объекта
    /// </summary>
    public void Dispose()
    {
        // Запрет на отправку сообщений при Dispose 
        IsRunning = false;

        // Если забыли завершить звонок - завершаем как ведущий
        if (_needHangUp)
        {
            // Both flags are checked because HangUp covers a call that was offered but not yet
            // accepted, and Bye covers a conversation in progress. An ACK clears the hang-up flag,
            // so normally at most one of them is set.
            HangUp();
        }

        // Если забыли завершить звонок - завершаем как ведомый
        if (_needBye)
        {
            Bye();
        }

        // Прекращение работы UDP
        _udpTransport.Dispose();
    }

    /// <summary>
    /// Отклонить звонок
    /// </summary>
    public void HangUp()
    {
        try
        {
            var hangUp =
                _responseFactory.CreateCallHangUp();
            _udpTransport.Send(hangUp);
        }
        catch (Exception exception)
        {
            // Any failure here, even a send error, drops the registration, and later messages are
            // ignored until the station registers again. The exception is logged and swallowed so
            // that Dispose can go on.
            _isRegistered = false;
            Logger
                .LogError2(
                    exception,
                    "Необходима переинациализаця. Попытка HangUp.");
        }
        finally
        {
            // The flag is cleared even on failure, so a hang-up is never attempted a second time.
            _needHangUp = false;
        }
    }

    /// <summary>
    /// Завершить звонок 
    /// </summary>
    public void Bye()
    {
        try
        {
            // The media stream is stopped before the Bye is built, so audio stops even if building
            // or sending the message throws.
            _mediaChannel
                .StopTransmission();
            var message = _responseFactory
                .CreateCallBye();
            _udpTransport
                .Send(message);
        }
        catch (Exception exception)
        {
            _isRegistered = false;
            Logger
                .LogError2(
                    exception,
                    "Необходима переинациализаця. Попытка Bye.");
        }
        finally
        {
            _needBye = false;
        }
    }

    /// <summary>
    /// Ответить на звонок
    /// </summary>
    public void Answer()
    {
        try
        {
            // Transmission starts before the answer is sent. If sending fails, the media channel
            // is left running and the exception goes back to the caller.
            _mediaChannel
                .StartTransmission();
            var answer = _responseFactory
                .CreateCallByeResponse();
            _udpTransport.Send(answer);
        }
        catch (Exception)
        {
            _isRegistered = false;
            Logger
                .LogError(
                    "Необходима переинациализаця. Попытка Answer.");
            // Unlike HangUp and Bye, this rethrows, so the caller sees the failure as well as the
            // lost registration.
            throw;
        }
    }

    /// <summary>
    /// Команда открыть дверь
    /// </summary>
    public void Unlock()
    {
        try
        {
            var responseControl = _responseFactory
                .CreateControlUnlock();
            _udpTransport
                .Send(
                    responseControl);
        }
        catch (Exception)
        {
            _isRegistered = false;
            Logger
                .LogError(
                    "Необходима переинациализаця. Попытка Unlock.");
            throw;
        }
    }

    /// <summary>
    /// Отправить звуковой фрейм собеседнику
    /// </summary>
    /// <param name="frame">Звуковой фрейм</param>
    public void SendSoundFrame(
        RawSoundFrame frame)
    {
        _mediaChannel.
            SendSoundFrame(frame);
    }
    #endregion

    #region ======== Private methods =========================================
    /// <summary>
    /// Обработка входящего сообщения метода Register
    /// </summary>
    /// <param name="incomeMessage">Входящие сообщение</param>
    private void ProcessRegister(
        TrueIpPacket incomeMessage)
    {
        // The Flags field carries the action code specific to each method. A value not listed
        // below throws and ends up in the catch block of ProcessIncomingMessage, which clears
        // registration.
        var action = (TI_6000WD_RegisterAction)incomeMessage
            .Flags;
        switch (action)
        {
            case TI_6000WD_RegisterAction.VtoToVtsRegisterRequest:
                // The previous caller is dropped first, so a failed parse cannot leave stale
                // caller data in place.
                _caller = null;
                // Сохраняем параметры клиента и выставляем метку времени
                _messageParser
                    .ParseRegister(
                        incomeMessage,
                        out _caller
                    );
                // Регистрируем сообщение из памяти
                // На основании параметров клиента для ответа
                _responseFactory
                    .BuildRegisterResponse(incomeMessage,
                        _outgoingMessage);
                // Registration is marked only after the response has been built. If any step
                // throws, the flag is left unset.
                _connection.ResetStep();
                _isRegistered = true;
                Logger
                    .Log(
                    "Регистрация успешно завершена");
                break;
            case TI_6000WD_RegisterAction.KeepAliveRequest:
                // Keep-alives before registration get no reply, so the station has to register
                // again.
                if (_isRegistered)
                {
                    _responseFactory
                        .BuildRegisterKeepAlive(incomeMessage,
                            _outgoingMessage);
                }
                break;
            default:
                throw new
                    ParsingException(
                        string.Format(
                            "Неизвестный тип действия метода Register. Action: {0}",
                            incomeMessage.Flags
                        )
                    );
        }
    }

    /// <summary>
    /// Обработка входящего сообщения метода System
    /// </summary>
    /// <param name="incomeMessage">Входящее сообщение</param>
    private void ProcessSystem(
        TrueIpPacket incomeMessage)
    {
        // Получаем ip,mac,серийный номер
        string uuid, clientIp, cameraTime;
        _messageParser
            .ParseSystemRequest(
            incomeMessage,
            out clientIp,
            out uuid,
            out cameraTime);

        // Assumes a prior Register has set _caller. Example: cameraTime "120000" with local port
        // 12801 and caller port 5060 gives "1200000160", with each port reduced modulo 100 and
        // padded to two digits.
        _caller.SessionId =
            string.Format("{0}{1:00}{2:00}",
                cameraTime,
                CallUtils
                    .ModuloHundred(
                        _connection.Port
                    ),
                CallUtils
                    .ModuloHundred(
                        _caller.
                            Port
                    )
            );
        _connection.PhoneNumber =
            clientIp;
        _connection.Password =
            uuid;

        _responseFactory
            .SetEndpoints(
            _connection,
            _caller
        );

        _responseFactory
            .BuildSystemResponse(
            incomeMessage,
            _outgoingMessage
        );
    }

    /// <summary>
    /// Обработка входящего сообщения метода Call
    /// </summary>
    /// <param name="incomeMessage">Входящее сообщение</param>
    private void ProcessCall(
        TrueIpPacket incomeMessage)
    {
        var action = (TI_6000WD_CallAction)incomeMessage
            .Flags;
        switch (action)
        {
            case TI_6000WD_CallAction.VtoToVtcInviteRequest:
                // Вычленяем информацию по входящему звонку
                uint apartmentNumber, sessionId;
                int audioPort, videoPort, sdpVersionNumber;
                _messageParser
                    .ParseCallInvite(
                        incomeMessage,
                        out apartmentNumber,
                        out audioPort,
                        out videoPort,
                        out sdpVersionNumber,
                        out sessionId
                    );
                // The apartment number is stored in the caller's Sequence field, and the local
                // sequence gets a fresh random id for each invite.
                _caller.Sequence =
                    apartmentNumber;
                _connection.SequenceNumber =
                    CallUtils.NextRandomId();
                _connection.DisplayName =
                    CallUtils
                        .FormatCode(
                            apartmentNumber,
                            _connection.
                                SequenceNumber
                        );
                _connection.
                    SessionId =
                        sessionId;

                // Запуск приёма и передачи аудио/видеоТрафика
                var clientIpEndPoint =
                    new AudioInfo(
                        audioPort,
                        videoPort,
                        sdpVersionNumber
                    );
                // The media channel can change clientIpEndPoint through ref, and the invite
                // response is built from that updated value.
                _mediaChannel
                    .Start(
                        _connection.RemoteAddress,
                        _caller.Address,
                        ref clientIpEndPoint);
                _responseFactory
                    .BuildCallInviteResponse(
                        incomeMessage,
                        clientIpEndPoint,
                        _outgoingMessage);

                // From now on the call counts as offered but not answered, so Dispose will reject
                // it with HangUp unless an ACK arrives first.
                _needHangUp = true;
                OnCallStarted();

                Logger
                    .Log(
                        "Начинается процесс звонка...");

                break;
            case TI_6000WD_CallAction.VtoToVtcAck:
                // Once the ACK arrives the call is established, so ending it now takes Bye instead
                // of HangUp.
                _needBye = true;
                _needHangUp = false;
                Logger
                    .Log(
                        "Звонок принят. Начинается процесс разговора...");
                break;
            case TI_6000WD_CallAction.VtoToVtcByeResponse:
                Logger
                    .Log(
                        "Процесс разговора закончен");
                break;
            case TI_6000WD_CallAction.VtoToVtcUnknownRequest:
                _responseFactory
                    .BuildCallUnknownResponse(
                        incomeMessage,
                        _outgoingMessage
                    );
                break;
            case TI_6000WD_CallAction.VtoToVtcCancelRequest:
                // Only the event is raised. No hang-up or bye flags are cleared here.
                OnCallCancelled();
                Logger
                    .Log(
                        "Процесс звонка прерван со стороны звонящего");
                break;
            default:
                Logger
                    .LogError(
                        string.Format(
                            "Неизвестный тип дйствия метода Call. Action:{0}",
                        incomeMessage.Flags
                    )
                );
                break;
        }
    }
    /// <summary>
    /// Обработка входящего сообщения метода Alarm
    /// </summary>
    /// <param name="incomeMessage">Входящее тело метода</param>
    private void ProcessAlarm(
        TrueIpPacket incomeMessage)
    {
        // An alarm with no content is logged and dropped, and no event is raised.
        if (incomeMessage.Content == null)
        {
            Logger
                .LogError(
                    "Ошибка при обработке Alarm-сообщения: поле Content пустое",
                    "{DB97CF79-5696-4227-BA7E-D19B3A9A3921}"
                );
            return;
        }

        OnAlarmReceived(
            new AlarmEventArgs(incomeMessage.Content)
        );
    }
    /// <summary>
    /// Обработка входящего сообщения ожидаемой мне относящегося
    /// </summary>
    /// <param name="income">Входящее сообщение</param>
    private void ProcessIncomingMessage(
        TrueIpPacket income)
    {
        // Входяцщее ТВП сообщений не подлежит
        // Здесь будет регистрироваться необходимый ответ
        _outgoingMessage.IsReady = false;

        // Принимаются только сообщения от настроенного ТВП
        if (income.RemoteAddress == null ||
            !income.RemoteAddress.Equals(_connection.RemoteAddress))
        {
            Logger
                .LogError(
                    string.Format(
                        "Сообщение от неизвестного узла отброшено. Address: {0}",
                        income.RemoteAddress));
            return;
        }

        var income2 = income;
        try
        {
            // Обработка запроса на регистрацию
            if (income2.Method == TI_6000WD_MethodType.Register)
            {
                ProcessRegister(income2);
            }
            else if (_isRegistered)
            {
                switch (income2.Method)
                {
                    case TI_6000WD_MethodType.System:
                        ProcessSystem(income2);
                        break;
                    case TI_6000WD_MethodType.Call:
                        ProcessCall(income2);
                        break;
                    case TI_6000WD_MethodType.Alarm:
                        ProcessAlarm(income2);
                        break;
                    case TI_6000WD_MethodType.Control:
                        Logger
                            .Log(
                            "Принят ответ на открытие двери");
                        break;
                    default:
                        Logger
                            .LogError(
                                "Неизвестный метод запроса");
                        // This returns before the send step, so an unknown method never sends a
                        // reply.
                        return;
                }
            }

            // Отправка сообщения
            if (_outgoingMessage.IsReady)
            {
                _udpTransport
                    .Send(_outgoingMessage);
            }
        }
        catch (Exception)
        {
            // Any processing or send failure clears registration, and the exception is rethrown so
            // the polling loop sees it.
            _isRegistered = false;
            Logger
                .LogError(
                    string.Format(
                        "Необходима переинациализаця. Попытка ответа на сообщение Method: {0} Action: {1}",
                        income2.Method,
                        income2.Flags));
            throw;
        }
    }
    #region  ======== Events raise =============================================
    /// <summary>
    /// Вызывает событие на входящий звонок
    /// </summary>
    private void OnCallStarted()
    {
        var @event =
            CallStarted;
        // The delegate is copied to a local first, so a handler unsubscribing between the check
        // and the call cannot cause a null invocation.
        if (@event != null) { @event(this, new EventArgs()); }
    }

    /// <summary>
    /// Вызывает событие на сброс звонка
    /// </summary>
    private void OnCallCancelled()
    {
        var @event =
            CallCancelled;
        if (@event != null) { @event(this, new EventArgs()); }
    }

    /// <summary>
    /// Вызывает событие доставки Alarm-сообщения
    /// </summary>
    /// <param name="eventArgs">Данные события доставки Alarm-сообщения</param>
    private void OnAlarmReceived(
        AlarmEventArgs eventArgs)
    {
        var @event =
            AlarmReceived;
        if (@event != null) { @event(this, eventArgs); }
    }
    #endregion
    #endregion
}
