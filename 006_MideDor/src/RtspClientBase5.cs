/*
 * Abstract RTSP client that runs the handshake with a camera: InitializeConnectionAndCommands
 * calls Connect, then DESCRIBE, then SETUP for video and/or audio depending on StreamType, then
 * PLAY, and CloseConnection sends TEARDOWN. Each step builds a request through an abstract
 * builder, sends it and reads the reply through ResponseByCommand, and checks it with the matching
 * abstract validator. Subclasses supply transport and message text, and can use the static Send
 * and Receive helpers over a NetworkStream. StreamType reads and writes SessionState, so
 * SessionState must be non-null before the handshake checks it.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.Huviron.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspClientBase5 {
  protected string Host;
  protected int Port;
  protected string Path;
  protected bool UseTcpTransport;
  protected bool EnableKeepAlive;
  protected string UserName;
  protected string Password;
  protected AuthenticationType Authentication;
  protected RtspClient SessionState;
  public abstract void AcceptResponses(System.Action<byte[], bool> onAudioRtpPacketReceived, System.Action<byte[], bool> onVideoRtpPacketReceived, System.Action<byte[]> onKeepAliveResponseReceived, System.Threading.CancellationToken cancellationToken);
  protected abstract bool SendCommand(string commandString, RtspCommandType type);
  protected abstract string ReadResponse(int milisecondsToWait, RtspCommandType type);
  protected abstract bool Connect();
  protected abstract string BuildOptionsRequest();
  protected abstract bool ValidateOptionsResponse(string response);
  protected abstract string BuildDescribeRequest();
  protected abstract bool ValidateDescribeResponse(string response);
  protected abstract string BuildSetupRequest();
  protected abstract bool ValidateSetupResponse(string response);
  protected abstract string BuildSessionSetupRequest();
  protected abstract bool ValidateSessionSetupResponse(string response);
  protected abstract string BuildPlayRequest();
  protected abstract bool ValidatePlayResponse(string response);
  protected abstract string BuildTeardownRequest();
  protected abstract bool ValidateTeardownResponse(string response);
  /// <summary>
  /// Returns false, without writing, for a null stream or a null or empty command. The command goes
  /// out as UTF-8 bytes, and write exceptions are logged and turned into false.
  /// </summary>
  public static bool Send(NetworkStream ntwStream, string command, RtspCommandType type) {
    try {
      if (ntwStream == null || string.IsNullOrEmpty(command)) {
        return false;
      }
      byte[] command_bytes = System.Text.Encoding.UTF8.GetBytes(command);
      ntwStream.Write(command_bytes, 0, command_bytes.Length);
      return true;
    } catch (Exception ex) {
      Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + command);
      return false;
    }
  }
  /// <summary>
  /// Returns null for a null stream or a Teardown type. If the first Read returns 0, the result is
  /// an empty string, not null.
  /// </summary>
  public static string Receive(NetworkStream ntwStream, byte[] stopMark, int msToWait, RtspCommandType type) {
    try {
      if (ntwStream == null || type == RtspCommandType.Teardown) {
        return null;
      }
      byte[] recv_bytes = new byte[102400];
      var readSize = 1;
      // PLAY is read one byte at a time, so reading can stop right after the header terminator.
      // Other replies are read in 5120-byte chunks.
      if (type != RtspCommandType.Play) {
        readSize = 5120;
      }
      var endOfMarkAt = -1;
      var readSum = 0;
      var readCount = 0;
      while ((readCount = ntwStream.Read(recv_bytes, readSum, readSize))>0){
        readSum += readCount;
        // Keeps room for the next read. For example, with readSum 100000 and readSize 5120, 105120
        // > 102400, so the buffer doubles to 204800.
        while (readSum + readSize > recv_bytes.Length){
          Array.Resize(ref recv_bytes, recv_bytes.Length*2);
        }
        if (type == RtspCommandType.Play) {
          // The stop mark is searched only for PLAY, over the bytes read so far. A match at index
          // 0 does not count as found.
          endOfMarkAt = ByteSearch.IndexOf2(recv_bytes, stopMark, 0, readSum);
          if (endOfMarkAt > 0) {
            break;
          }
        }
        // When no more bytes are buffered, waits msToWait once and ends the reply if still nothing
        // has arrived. A slow peer can therefore cut a reply short.
        if (!ntwStream.DataAvailable) {
          ThreadHelper.Wait(msToWait);
          if (!ntwStream.DataAvailable) {
            break;
          }
        }
      }
      return System.Text.Encoding.UTF8.GetString(recv_bytes, 0, readSum);
    } catch (Exception ex) {
      Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
      return null;
    }
  }
  public RtspClient Session {get{return SessionState;}}
  /// <summary>
  /// Accessing this while SessionState is null throws a NullReferenceException.
  /// </summary>
  public RtspStreamType StreamType {get{return SessionState.StreamType; } set{SessionState.StreamType = value; }}
  /// <summary>
  /// Every handshake step passes this value to ReadResponse.
  /// </summary>
  protected int ResponseTimeoutMs = 200; // Таймаут на выполнение операции в мс.
  protected byte[] HeaderTerminator = new byte[] {13,10,13,10}; // EOF: \r\n\r\n
  public RtspClientBase5(string username, string pwd, RtspStreamType streamType, string address, int port, string path, bool useTcpTransport, bool enableKeepAlive) {
    UserName = username;
    Password = pwd;
    Host = address;
    Port = port;
    Path = path;
    UseTcpTransport = useTcpTransport;
    EnableKeepAlive = enableKeepAlive;
  }
  // Если хотя бы кто-то не null и не Empty.
  public bool HasCredentials {get{return (!(string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password)));}}
  /// <summary>
  /// Steps run strictly in order, and the first failure returns false with the later steps skipped.
  /// StreamType is checked only after DESCRIBE, so whatever value it holds then decides which
  /// SETUPs are sent. For VideoAndAudio, video SETUP goes before audio SETUP.
  /// </summary>
  public virtual bool InitializeConnectionAndCommands() {
    if (!Connect()) {
      return false;
    }
    if (!HasReceiveData()) {
      return false;
    }
    if (StreamType == RtspStreamType.Undefined) {
      return false;
    }
    if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly) {
      if (!CreateSecondVideoCommands()) { // Видео.
        return false;
      }
    }
    if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly) {
      if (!CreateSecondAudioCommands()) { // Аудио.
        return false;
      }
    }
    if (!CreateThirdCommands()) {
      return false;
    }
    return true;
  }
  /// <summary>
  /// Exceptions thrown while sending TEARDOWN are logged and reported as false rather than
  /// propagated.
  /// </summary>
  public virtual bool CloseConnection() {
    try {
      return CreateTeardownCommands();
    } catch (Exception ex) {
      Logger.LogError2(ex, "");
      return false;
    }
  }
  /// <summary>
  /// Sends OPTIONS and returns the validator's verdict. A send or read failure returns false before
  /// validation.
  /// </summary>
  protected bool CreateFirstCommands() {
    string response_st1 = BuildOptionsRequest();
    string response_d = string.Empty;
    if (!ResponseByCommand(response_st1, out response_d, ResponseTimeoutMs, RtspCommandType.Options)) {
      return false;
    }
    return ValidateOptionsResponse(response_d);
  }
  /// <summary>
  /// Sends DESCRIBE and validates the reply. When validation fails and Authentication is not None,
  /// DESCRIBE is built again and sent once more, so any state the first validation changed shows up
  /// in the new request. The second validation's result is final.
  /// </summary>
  protected bool HasReceiveData() {
    var describeCommand = string.Empty;
    var respDescribe = string.Empty;
    describeCommand = BuildDescribeRequest();
    Logger.Log("Начинается отправление DESCRIBE." + System.Environment.NewLine + "Запрос: " + describeCommand);
    if (!ResponseByCommand(describeCommand, out respDescribe, ResponseTimeoutMs, RtspCommandType.Describe)) {
      return false;
    }
    Logger.Log("Принят ответ на запрос DESCRIBE." + System.Environment.NewLine + "Ответ: " + respDescribe);
    var result = ValidateDescribeResponse(respDescribe);
    if (!result && Authentication != AuthenticationType.None) {
      // Перепослать, вдруг сбой.
      describeCommand = BuildDescribeRequest();
      Logger.Log("Начинается отправление DESCRIBE." + System.Environment.NewLine + "Запрос: " + describeCommand);
      if (!ResponseByCommand(describeCommand, out respDescribe, ResponseTimeoutMs, RtspCommandType.Describe)) {
        return false;
      }
      Logger.Log("Принят ответ на запрос DESCRIBE." + System.Environment.NewLine + "Ответ: " + respDescribe);
      result = ValidateDescribeResponse(respDescribe);
    }
    return result;
  }
  protected bool CreateSecondVideoCommands() {
    if (!SessionState.HasContentBase) {
      SessionState.ContentBase = string.Format("rtsp://{0}{1}", Host, Path);
    }
    var setupVideoCommand = BuildSetupRequest();
    Logger.Log("Начинается отправление SETUP VIDEO." + System.Environment.NewLine + "Запрос: " + setupVideoCommand);
    var respVideo = string.Empty;
    if (!ResponseByCommand(setupVideoCommand, out respVideo, ResponseTimeoutMs, RtspCommandType.SetupVideo)) {
      return false;
    }
    Logger.Log("Принят ответ на запрос SETUP VIDEO." + System.Environment.NewLine + "Ответ: " + respVideo);
    return ValidateSetupResponse(respVideo);
  }
  protected bool CreateSecondAudioCommands() {
    // The audio SETUP uses BuildSessionSetupRequest and ValidateSessionSetupResponse, not the
    // video SETUP pair.
    var setupAudioCommand = BuildSessionSetupRequest();
    Logger.Log("Начинается отправление SETUP AUDIO." + System.Environment.NewLine + "Запрос: " + setupAudioCommand);
    var respAudio = string.Empty;
    if (!ResponseByCommand(setupAudioCommand, out respAudio, ResponseTimeoutMs, RtspCommandType.SetupAudio)) {
      return false;
    }
    Logger.Log("Принят ответ на запрос SETUP AUDIO." + System.Environment.NewLine + "Ответ: " + respAudio);
    return ValidateSessionSetupResponse(respAudio);
  }
  protected bool CreateThirdCommands() {
    // The PLAY type passed here makes Receive read byte by byte and stop at the stop mark.
    var playCommand = BuildPlayRequest();
    Logger.Log("Начинается отправление PLAY." + System.Environment.NewLine + "Запрос: " + playCommand);
    var respPlay = string.Empty;
    if (!ResponseByCommand(playCommand, out respPlay, ResponseTimeoutMs, RtspCommandType.Play)) {
      return false;
    }
    Logger.Log("Принят ответ на запрос PLAY." + System.Environment.NewLine + "Ответ: " + respPlay);
    return ValidatePlayResponse(respPlay);
  }
  protected bool CreateTeardownCommands() {
    // The TEARDOWN reply is validated only if ResponseByCommand succeeds. Receive returns null for
    // the Teardown type.
    var teardownCommand = BuildTeardownRequest();
    Logger.Log("Начинается отправление TEARDOWN." + System.Environment.NewLine + "Запрос: " + teardownCommand);
    var respTeardown = string.Empty;
    if (!ResponseByCommand(teardownCommand, out respTeardown, ResponseTimeoutMs, RtspCommandType.Teardown)) {
      return false;
    }
    Logger.Log("Принят ответ на запрос TEARDOWN." + System.Environment.NewLine + "Ответ: " + respTeardown);
    return ValidateTeardownResponse(respTeardown);
  }
  /// <summary>
  /// Sets response to empty first, so the out value is assigned on every path. Fails on a send
  /// failure, a null reply or any exception, logging each case. An empty reply string still counts
  /// as success and is left to the validator.
  /// </summary>
  protected bool ResponseByCommand(string command, out string response, int milisecondsToWait, RtspCommandType type) {
    response = string.Empty;
    try {
      if (!SendCommand(command, type)) {
        Logger.Log("Неудача при посылке сообщения " + type.ToString() + " камере по протоколу RTSP.");
        return false;
      }
      response = ReadResponse(milisecondsToWait, type);
      if (response == null) {
        Logger.Log("Неудача при приеме сообщения " + type.ToString() + " с камеры по протоколу RTSP.");
        return false;
      }
    } catch(Exception ex){
      Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
      return false;
    }
    return true;
  }
}
