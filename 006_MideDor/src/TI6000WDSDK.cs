/*
 * Runs a request/response dialog with a device through a MessageSender. Start subscribes to
 * incoming messages and starts the sender. Process pumps it. Stop sends any pending hang-up or
 * bye, then unsubscribes and stops the sender. Each incoming message goes to
 * MessageSender_MessageReceived, which always accepts Register but passes other methods to their
 * handlers only while the device is registered. A handler may fill the shared _messageToSend
 * reply, and it is sent afterwards. Any exception while handling a message clears the registered
 * flag, so later non-Register messages are ignored until the device registers again.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Exceptions;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;
using System;
using System.Net;

internal class TI6000WDSDK : DeviceSdkBase
{
  public const int DefaultPort = 12801;
  private readonly MessageParser _messageParser;
  private readonly MessageBuilder _messageBuilder;
  private readonly DialogContext _dialogContext;
  private readonly FrameTransport _frameTransport;
  /// <summary>
  /// Filled from a Register request and null before that; the Sys and Call handlers dereference it
  /// without a check.
  /// </summary>
  private EndpointInfo _deviceEndpoint;
  private bool _deviceIsRegistered;
  /// <summary>
  /// Set when an invite arrives and cleared by the ACK or by HangUp, so Stop knows whether a
  /// hang-up is still owed.
  /// </summary>
  private bool _isWaitingHangUp;
  private bool _isWaitingBye;
  private readonly bool _alarmingMode;

  public bool IsConnected { get; private set; }

  public event EventHandler CallStarted;

  public event EventHandler CallCancelled;

  public event EventHandler<AlarmMessage> AlarmReceived;

  private readonly MessageSender _messageSender = new MessageSender();
  /// <summary>
  /// One reply object is reused for every incoming message; IsPrepared marks whether the current
  /// handler built a reply.
  /// </summary>
  private readonly SipMessage _messageToSend = new SipMessage();

  public TI6000WDSDK(
    int port,
    string deviceId,
    IBytesMemoryManager memManager,
    Action<RawFrame> sendFrame,
    bool isAlarming)
  {
    _alarmingMode = isAlarming;
    // deviceId must be an IP address string, because IPAddress.Parse throws a FormatException
    // otherwise.
    _dialogContext = new DialogContext(IPAddress.Parse(deviceId), port);
    _messageParser = new MessageParser();
    _messageBuilder = new MessageBuilder();
    _frameTransport = new FrameTransport(memManager, sendFrame, _alarmingMode);
  }

  public void Start()
  {
    DeviceIsStarted = true;
    // Every Start requires a fresh Register from the device before other methods are handled.
    _deviceIsRegistered = false;

    _dialogContext.Initialize();
    _messageSender.MessageReceived += MessageSender_MessageReceived;
    _messageSender.Start(_dialogContext.EndPoint, _alarmingMode);
  }

  public void Process()
  {
    _messageSender.Process();
  }

  public void Stop()
  {
    DeviceIsStarted = false;

    // The pending hang-up or bye is sent before the sender is stopped, so the message can still go
    // out.
    if (_isWaitingHangUp)
      HangUp();

    if (_isWaitingBye)
      Bye();

    _messageSender.MessageReceived -= MessageSender_MessageReceived;
    _messageSender.Stop();
  }

  public void HangUp()
  {
    try
    {
      // Audio stops before the hang-up request so no frames are sent after the call ends.
      _frameTransport.Stop();
      SipMessage message = _messageBuilder.BuildHangUpRequest();
      _messageSender.Send(message);
    }
    catch (Exception ex)
    {
      // Unlike Answer and Unlock, the exception is logged and swallowed here; the pending flag is
      // cleared in finally either way.
      _deviceIsRegistered = false;
      Logger.Exception(ex, "Необходима переинициализация. Попытка HangUp.");
    }
    finally
    {
      _isWaitingHangUp = false;
    }
  }

  public void Bye()
  {
    try
    {
      _frameTransport.Stop();
      SipMessage message = _messageBuilder.BuildByeRequest();
      _messageSender.Send(message);
    }
    catch (Exception ex)
    {
      _deviceIsRegistered = false;
      Logger.Exception(ex, "Необходима переинициализация. Попытка Bye.");
    }
    finally
    {
      _isWaitingBye = false;
    }
  }

  public void Answer()
  {
    try
    {
      // Talk audio is started before the ACK is sent.
      _frameTransport.StartTalk();
      SipMessage message = _messageBuilder.BuildAckRequest();
      _messageSender.Send(message);
    }
    catch (Exception)
    {
      _deviceIsRegistered = false;
      Logger.Error("Необходима переинициализация. Попытка Answer.");
      throw;
    }
  }

  public void Unlock()
  {
    try
    {
      SipMessage message = _messageBuilder.BuildUnlockRequest();
      _messageSender.Send(message);
    }
    catch (Exception)
    {
      _deviceIsRegistered = false;
      Logger.Error("Необходима переинициализация. Попытка Unlock.");
      throw;
    }
  }

  public void SendSound(RawSoundFrame frame)
  {
    _frameTransport.SendSound(frame);
  }

  private void ParseResponseMessageRegister(SipMessage recievedMessage)
  {
    switch ((TI_6000WD_RegisterAction) recievedMessage.Action)
    {
      case TI_6000WD_RegisterAction.VtoToVtsRegisterRequest:
        // The out argument writes straight into the field.
        _deviceEndpoint = null;
        _messageParser.ParseRegisterRequest(recievedMessage, out _deviceEndpoint);
        _messageBuilder.BuildRegisterResponse(recievedMessage, _messageToSend);
        // The dialog is reset and the device marked registered; the response goes out from
        // MessageSender_MessageReceived once this returns.
        _dialogContext.Reset();
        _deviceIsRegistered = true;
        Logger.Info("Регистрация успешно завершена");
        break;
      case TI_6000WD_RegisterAction.KeepAliveRequest:
        // Register messages reach here even when unregistered, so a keep-alive gets no reply until
        // a register request has succeeded.
        if (!_deviceIsRegistered)
          break;
        _messageBuilder.BuildKeepAliveResponse(recievedMessage, _messageToSend);
        break;
      default:
        // The exception propagates to MessageSender_MessageReceived, which clears registration and
        // rethrows.
        throw new ParsingException(string.Format("Неизвестный тип действия метода Register. Action: {0}", (object) recievedMessage.Action));
    }
  }

  private void ParseResponseMessageSys(SipMessage message)
  {
    string userId;
    string realm;
    string prefix;
    _messageParser.ParseRecipient(message, out userId, out realm, out prefix);
    // Each number is padded to two digits. For example, prefix "7", local number 3 and device
    // number 12 give "70312"; a number above 99 would add a third digit.
    _deviceEndpoint.CallNumber = string.Format(
      "{0}{1:00}{2:00}",
      prefix,
      TI_6000WD_NetworkNumberConverter.GetNumber(_dialogContext.EndPoint),
      TI_6000WD_NetworkNumberConverter.GetNumber(_deviceEndpoint.EndPoint));
    _dialogContext.UserId = userId;
    _dialogContext.Realm = realm;
    _messageBuilder.Initialize(_dialogContext, _deviceEndpoint);
    _messageBuilder.BuildSystemResponse(message, _messageToSend);
  }

  private void ParseResponseMessageCall(SipMessage recievedMessage)
  {
    switch ((TI_6000WD_CallAction) recievedMessage.Action)
    {
      case TI_6000WD_CallAction.VtoToVtcInviteRequest:
        uint taskId;
        int select1;
        int select2;
        int select3;
        uint extensionChannel;
        _messageParser.ParseInviteRequest(recievedMessage, out taskId, out select1, out select2, out select3, out extensionChannel);
        _deviceEndpoint.TaskId = taskId;
        // A new local task id is generated, and the session is derived from both the device's task
        // id and this one.
        _dialogContext.TaskId = TI_6000WD_NetworkNumberConverter.GenerateTaskId();
        _dialogContext.Session = TI_6000WD_NetworkNumberConverter.GenerateSession(taskId, _dialogContext.TaskId);
        _dialogContext.ExtensionChannel = extensionChannel;
        AudioEndpoint audioEndpoint = new AudioEndpoint(select1, select2, select3);
        // audioEndpoint is passed by ref, so whatever FrameTransport sets in it is what the invite
        // response carries.
        _frameTransport.Start(_dialogContext.Address, _deviceEndpoint.Address, ref audioEndpoint);
        _messageBuilder.BuildInviteResponse(recievedMessage, audioEndpoint, _messageToSend);
        // A hang-up is owed from the invite until the ACK arrives.
        _isWaitingHangUp = true;
        OnCallStarted();
        Logger.Info("Начинается процесс звонка...");
        break;
      case TI_6000WD_CallAction.VtoToVtcAck:
        // After the ACK the call is in conversation, so a bye becomes owed instead of a hang-up.
        _isWaitingBye = true;
        _isWaitingHangUp = false;
        Logger.Info("Звонок принят. Начинается процесс разговора...");
        break;
      case TI_6000WD_CallAction.VtoToVtcByeResponse:
        Logger.Info("Процесс разговора закончен");
        break;
      case TI_6000WD_CallAction.VtoToVtcUnknownRequest:
        _messageBuilder.BuildUnknownCallResponse(recievedMessage, _messageToSend);
        break;
      case TI_6000WD_CallAction.VtoToVtcCancelRequest:
        // Only the event is raised; no reply is prepared for a cancel.
        OnCallCancelled();
        Logger.Info("Процесс звонка прерван со стороны звонящего");
        break;
      default:
        // Unknown call actions are only logged, whereas unknown Register actions throw.
        Logger.Error(string.Format("Неизвестный тип дйствия метода Call. Action:{0}", (object) recievedMessage.Action));
        break;
    }
  }

  private void ParseResponseMessageAlarm(SipMessage recievedMessage)
  {
    if (recievedMessage.Content == null)
    {
      // A message with no content is logged and raises no AlarmReceived event.
      Logger.Error(
          "Ошибка при обработке Alarm-сообщения: поле Content пустое",
          "{DB97CF79-5696-4227-BA7E-D19B3A9A3921}");
      return;
    }

    OnAlarmReceived(new AlarmMessage(recievedMessage.Content));
  }

  private void MessageSender_MessageReceived(object sender, MessageEventArgs e)
  {
    // Clearing the flag first stops the reply from an earlier message from being sent again.
    _messageToSend.IsPrepared = false;
    var message = e.Message;

    try
    {
      // Register is handled even when unregistered; that is how registration is regained after a
      // failure.
      if (message.Method == TI_6000WD_MethodType.Register)
        ParseResponseMessageRegister(message);
      else if (_deviceIsRegistered)
      {
        switch (message.Method)
        {
          case TI_6000WD_MethodType.System:
            ParseResponseMessageSys(message);
            break;
          case TI_6000WD_MethodType.Call:
            ParseResponseMessageCall(message);
            break;
          case TI_6000WD_MethodType.Alarm:
            ParseResponseMessageAlarm(message);
            break;
          case TI_6000WD_MethodType.Control:
            Logger.Info("Принят ответ на открытие двери");
            break;
          default:
            Logger.Error("Неизвестный метод запроса");
            // Returning here skips the send step, so an unknown method never gets a reply.
            return;
        }
      }

      // Only handlers that built a reply set IsPrepared; Control and Alarm messages send nothing.
      if (_messageToSend.IsPrepared)
        _messageSender.Send(_messageToSend);
    }
    catch (Exception)
    {
      // Any failure forces re-registration and is rethrown to the MessageSender that raised the
      // event.
      _deviceIsRegistered = false;
      Logger.Error(
        string.Format("Необходима переинициализация. Попытка ответа на сообщение Method: {0} Action: {1}",
        message.Method,
        message.Action));

      throw;
    }
  }

  private void OnCallStarted()
  {
    // The delegate is copied to a local first, so an unsubscribe between the null check and the
    // call cannot cause a null invocation.
    EventHandler handler = CallStarted;
    if (handler != null)
      handler(this, new EventArgs());
  }

  private void OnCallCancelled()
  {
    EventHandler handler = CallCancelled;
    if (handler != null)
      handler(this, new EventArgs());
  }

  private void OnAlarmReceived(AlarmMessage alarmMessage)
  {
    EventHandler<AlarmMessage> handler = AlarmReceived;
    if (handler != null)
      handler(this, alarmMessage);
  }
}
