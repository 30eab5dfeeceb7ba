/*
 * Runs the controller side of an intercom session over UDP. Start opens the endpoint and socket,
 * and the caller then polls ProcessNextMessage, which hands each received message to Antwort to
 * dispatch by method. A Register request must succeed first: until then, and after any failure
 * clears _isRegCompleted, only Register messages are handled. Handlers fill the shared
 * _answerMessage, which is sent only when marked complete, and call messages raise CallStarted,
 * CallCancelled or AlarmReceived. Answer, Unlock, Hangup and SendBye drive the call from the
 * application side, while _isCallEstablished and _isConversation tell Dispose which phase to end.
 */
using System;
using System.Net;
using Basic.Exceptions;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;

internal class IntercomSession : IDisposable
{
    #region Константы

        public const Int32 DefaultPort = 12801;          

    #endregion

    #region Публичные поля

        /// <summary>
        /// Set by Start and cleared by Dispose; nothing in this class reads it.
        /// </summary>
        public Boolean IsRunning { get; private set; }

    #endregion

    #region События

        public event EventHandler CallStarted;            // Прием сообщения о входящем вызове\запрос на начало вызова (CALL = INVITE)

        public event EventHandler CallCancelled;              // Запрос об отмене вызова\окончании звонка (CANCEL = BYE)

        public event EventHandler<AlarmEventArgs> AlarmReceived;   // Сообщение из DevCon о срабатывании тревоги

    #endregion

    #region Закрытые поля

        private readonly UdpTransport _devConCore = new UdpTransport();            // Класс расширения для работы с сетью DevCon

        private readonly TrueIpMessageParser _trueIpMsgParser;         // Разбор сообщений модели TI_6000WD

        private readonly TrueIpMessageBuilder _trueIpMsgBuilder;       // Формирование сообщений модели TI_6000WD

        private readonly DeviceEndpoint _trueIpNetSrv;       // Служба работы с сетью

        private readonly MediaStream _mediaStream;

        /// <summary>
        /// One reply buffer reused for every message; Antwort clears its completion flag before
        /// each dispatch, so the previous reply is not sent again unless a handler rebuilds it.
        /// </summary>
        private readonly Ti6000Message _answerMessage = new Ti6000Message();

    // Переменные создания вызова

        private ConnectionInfo _registerMsg;	

        /// <summary>
        /// Gate for all non-Register messages: set by a Register request and cleared by any failed
        /// send or handler exception.
        /// </summary>
        private Boolean _isRegCompleted;

        /// <summary>
        /// True from a handled invite until the Ack arrives or Hangup runs; while it is set,
        /// Dispose hangs up.
        /// </summary>
        private Boolean _isCallEstablished;

        /// <summary>
        /// True from the Ack until SendBye runs; while it is set, Dispose sends Bye.
        /// </summary>
        private Boolean _isConversation;

        /// <summary>
        /// Passed to both the socket setup and the media stream, so sound output is switched on or
        /// off for both together.
        /// </summary>
        private readonly Boolean _isAtCallPortEnable;

    #endregion
    
    #region Конструкторы

        public IntercomSession(Int32 port, String centralAddress, Gardalor.IBytesMemoryManager memory, Action<Gardalor.Frames.RawFrame> soundOutFunc, Boolean isEnableSoundOut)
        {
            _isAtCallPortEnable = isEnableSoundOut;

            // IPAddress.Parse accepts only a literal address, so a host name or malformed value
            // makes construction throw here.
            _trueIpNetSrv = new DeviceEndpoint(IPAddress.Parse(centralAddress), port);

            _trueIpMsgParser = new TrueIpMessageParser();

            _trueIpMsgBuilder = new TrueIpMessageBuilder();

            _mediaStream = new MediaStream(memory, soundOutFunc, _isAtCallPortEnable); // Интерфейс взаимодействия с протоколом звука и видео через порт voip устройства
        }

    #endregion

    #region Публичные методы

        /// <summary>
        /// Must run before ProcessNextMessage, because the UDP client is created here. Registration
        /// is reset, so the device has to register again after a restart.
        /// </summary>
        public void Start()
        {
            IsRunning = true; _isRegCompleted = false;
	
            _trueIpNetSrv.BeginConnect();

            _devConCore.Start(_trueIpNetSrv.Port, _isAtCallPortEnable);

            _trueIpMsgBuilder.LoadTemplates();
        }

        /// <summary>
        /// Non-blocking poll. It returns false when no datagram is waiting; otherwise it handles
        /// exactly one message and returns true. Handler exceptions propagate to the caller.
        /// </summary>
        public Boolean ProcessNextMessage()
        {
            if (!_devConCore.TryReceiveMessage(out var message)) 
                return false;

            Antwort(message);

            return true;
        }

        public void Dispose()
        {
            IsRunning = false;

            // Both calls send through the socket, so they come before it is closed. The Ack moves
            // the session from the first flag to the second.
            if (_isCallEstablished) Hangup();
            if (_isConversation)    SendBye();

            _devConCore.Dispose();
        }

    #region Вызов
    /// <summary>
    /// Errors are logged instead of thrown and drop registration. The finally block clears
    /// _isCallEstablished either way, so Dispose does not repeat the hang-up.
    /// </summary>
    public void Hangup()
    {
        try
        {
            _mediaStream.Stop();

            var message = _trueIpMsgBuilder.CreateCallHangUpMessage();

            _devConCore.Send(message);
        }
        catch (Exception ex)
        {
            _isRegCompleted = false;

            Logger.PutExc(ex, "Reaqualization is needed.Attempting Hangup.");
        }
        finally
        {
            _isCallEstablished = false;
        }
    }

    /// <summary>
    /// Same pattern as Hangup, but for the conversation phase; _isConversation is cleared even when
    /// sending fails.
    /// </summary>
    public void SendBye()
    {
        try
        {
            _mediaStream.Stop();

            var message = _trueIpMsgBuilder.CreateCallByeMessage();

            _devConCore.Send(message);
        }
        catch (Exception ex)
        {
            _isRegCompleted = false; Logger.PutExc(ex, "Reaqualization is needed.Attempt bye.");
        }
        finally
        {
            _isConversation = false;
        }
    }
    #endregion

    /// <summary>
    /// Media conversation starts before the Ack is sent. Unlike Hangup, a failure here is rethrown
    /// after registration is dropped.
    /// </summary>
    public void Answer()
    {
        try
        {
            _mediaStream.BeginConversation();

            var message = _trueIpMsgBuilder.CreateCallAckMessage();

            _devConCore.Send(message);
        }
        catch (Exception)
        {
            _isRegCompleted = false; Logger.PutWrn("Reaqualization is needed.AnSwer attempt."); throw;
        }
    }

    /// <summary>
    /// The device's reply arrives later as a Control message, which Antwort only logs.
    /// </summary>
    public void Unlock()
    {
        try
        {
            var message = _trueIpMsgBuilder.CreateControlUnlockMessage();

            _devConCore.Send(message);
        }
        catch (Exception)
        {
            _isRegCompleted = false; Logger.PutWrn("Reaqualization is needed.Attempt unlock."); throw;
        }
    }

    public void PushSoundFrame(Gardalor.Frames.Sound.RawSoundFrame output)
    {
        _mediaStream.PushSoundFrame(output);
    }

    #endregion

    #region Приватные методы

        /// <summary>
        /// Handles Register messages, the only method accepted before registration.
        /// </summary>
        private void RegisterMethod(Ti6000Message message)
        {
            switch ((TI_6000WD_RegisterAction)message.TI_MsgAction)
            {
                case TI_6000WD_RegisterAction.VtoToVtsRegisterRequest:

                    _registerMsg = null;

                    _trueIpMsgParser.ParseRegister(message, out _registerMsg);

                    // The reply is only built into _answerMessage here; Antwort sends it after
                    // this method returns.
                    _trueIpMsgBuilder.BuildRegisterResponse(message, _answerMessage);

                    _trueIpNetSrv.ApplyRegistration();

                    _isRegCompleted = true;

                    Logger.PutInf("Registration successfully completed");
                    break;

                case TI_6000WD_RegisterAction.KeepAliveRequest:

                    // Keep-alives arriving before registration get no reply, because nothing marks
                    // the answer complete.
                    if (_isRegCompleted) _trueIpMsgBuilder.BuildKeepAliveMessage(message, _answerMessage);

                    break;

                default:
                    // An unknown register action throws, and Antwort turns that into a lost
                    // registration.
                    throw new ParsingException(string.Format("Unknown type of action of the register method.Action: {0}", message.TI_MsgAction));
            }
        }

        private void SystemMethod(Ti6000Message message)
        {
            // Reads _registerMsg, so it depends on a prior Register request having filled it.
            _trueIpMsgParser.ParseSystem(message, out var devNum, out var deviceName, out var codePrefix);

            // Concatenates the parsed prefix with two-digit codes for the local port and the
            // caller's port. For prefix "P" and numeric codes 7 and 12, the result is "P0712".
            _registerMsg.DateCode = String.Format("{0}{1:00}{2:00}",
                                                  codePrefix,
                                                  Conversions.PortToCode(_trueIpNetSrv.Port),
                                                  Conversions.PortToCode(_registerMsg.Port));

            _trueIpNetSrv.DeviceNumber = devNum;

            _trueIpNetSrv.DeviceName = deviceName;

            // The builder receives both parties only after the device number and name are set, so
            // later messages carry them.
            _trueIpMsgBuilder.SetParties(_trueIpNetSrv, _registerMsg);
                        
            _trueIpMsgBuilder.BuildSystemExtensionResponse(message, _answerMessage);
        }

        private void CallMethod(Ti6000Message message)
        {
            var msgActionType = (TI_6000WD_CallAction)message.TI_MsgAction;

            switch (msgActionType)
            {
                case TI_6000WD_CallAction.VtoToVtcInviteRequest:

                    // Опрос пакетов вызова

                    _trueIpMsgParser.ParseInvite(message, out var sessionId, out var cseqCounter, out var callIdCounter, out var userIdCounter, out var phyId);

                    // The caller's session id is kept on _registerMsg, a fresh local id is
                    // generated, and the sequence counter is derived from both.
                    _registerMsg.SessionId = sessionId;

                    _trueIpNetSrv.SessionId = Conversions.CreateSessionId();

                    _trueIpNetSrv.CSEQCounter = Conversions.CreateCSEQ(sessionId, _trueIpNetSrv.SessionId);

                    _trueIpNetSrv.MessagesUserIDCounter = phyId;

                    var sendVideoParams = new CallParameters(cseqCounter, callIdCounter, userIdCounter);

                    // The parameters are passed by ref, so the invite response built next uses
                    // whatever values the media start leaves in them. These two calls must stay in
                    // this order.
                    _mediaStream.Start(_trueIpNetSrv.Address, _registerMsg.Address, ref sendVideoParams);

                    // Отправка ответа на запрос вызова
                    _trueIpMsgBuilder.BuildCallInviteResponse(message, sendVideoParams, _answerMessage);

                    _isCallEstablished = true;

                    // CallStarted fires before Antwort sends the invite response, so handlers run
                    // while the reply is still unsent.
                    OnReceiveCallMessage();

                    Logger.PutInf("Begins the process of call ...");

                    break;

                case TI_6000WD_CallAction.VtoToVtcAck:

                    // From here on, Dispose sends Bye instead of a hang-up.
                    _isConversation = true;

                    _isCallEstablished = false;

                    Logger.PutInf("Call accepted.The process of conversation begins ...");

                    break;

                case TI_6000WD_CallAction.VtoToVtcByeResponse:

                    Logger.PutInf("The conversation process is completed");

                    break;
                case TI_6000WD_CallAction.VtoToVtcUnknownRequest:

                    _trueIpMsgBuilder.BuildCallUnknownResponse(message, _answerMessage);

                    break;

                // A cancel only raises CallCancelled: no flag changes, no media is stopped and no
                // reply is built here.
                case TI_6000WD_CallAction.VtoToVtcCancelRequest:

                    OnCancelCallRequest();

                    Logger.PutInf("The process of call interrupted by the caller");

                    break;

                // Unknown call actions are only logged, whereas unknown register actions throw.
                default:
                    Logger.PutWrn(String.Format("Unknown Type of Call Method Call.Action:{0}", message.TI_MsgAction));
                    break;
            }
        }

        private void AlarmMethod(Ti6000Message message)
        {
            // An alarm without content is logged and dropped without raising the event.
            if (message.Content == null)
            {
                Logger.PutWrn("Error when processing Alarm messages: the content field is empty", "{DB97CF79-5696-4227-BA7E-D19B3A9A3921}");

                return;
            }

            OnAlarmRecived(new AlarmEventArgs(message.Content));
        }

        private void Antwort(Ti6000Message message)
        {
            _answerMessage.AnswerPreparationComplete = false;

            var rawmessage = message;

            try
            {
                // Register is dispatched in any state. Other methods are ignored while
                // unregistered, leaving the answer unsent.
                if (rawmessage.TI_MsgMethod == TI_6000WD_MethodType.Register)
                    RegisterMethod(rawmessage);
                else if (_isRegCompleted)
                {
                    switch (rawmessage.TI_MsgMethod)
                    {
                        case TI_6000WD_MethodType.System:
                            SystemMethod(rawmessage);
                            break;

                        case TI_6000WD_MethodType.Call:
                            CallMethod(rawmessage);
                            break;

                        case TI_6000WD_MethodType.Alarm:
                            AlarmMethod(rawmessage);
                            break;

                        case TI_6000WD_MethodType.Control:
                            Logger.PutInf("Accepted the answer to the opening of the door");
                            break;

                        default:
                            Logger.PutWrn("Unknown query method");
                            // Returning here skips the send for unknown methods.
                            return;
                    }
                }

                // Отправка ответа

                if (_answerMessage.AnswerPreparationComplete)
                    _devConCore.Send(_answerMessage);
            }
            catch (Exception)
            {
                // Any exception clears registration and is rethrown to the caller of
                // ProcessNextMessage.
                _isRegCompleted = false; Logger.PutWrn(String.Format("Reaqualization is needed.An attempt to answer the message Method: {0} Action: {1}", rawmessage.TI_MsgMethod, rawmessage.TI_MsgAction));

                throw;
            }
        }

        private void OnReceiveCallMessage()
        {
            // Copying the delegate to a local means the null check and the invocation see the same
            // snapshot, even if a handler unsubscribes concurrently.
            EventHandler handler = CallStarted;
            handler?.Invoke(this, new EventArgs());
        }

        private void OnCancelCallRequest()
        {
            EventHandler handler = CallCancelled;
            handler?.Invoke(this, new EventArgs());
        }

        private void OnAlarmRecived(AlarmEventArgs args)
        {
            EventHandler<AlarmEventArgs> handler = AlarmReceived;
            handler?.Invoke(this, args);
        }
    #endregion
}
