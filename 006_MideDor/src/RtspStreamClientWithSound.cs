using OutgoingPacket3 = OutgoingPacket;
#region Using Directives
using System;
using System.Net.Sockets;
using System.Web;

using System.Collections.Generic;

using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;

using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

using Basic;

using Gardalor.Frames.Sound;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
#endregion

/// <summary>
/// RTSP-клиент, передающий в поток видео параметры SPS/PPS.
/// </summary>
public class RtspStreamClientWithSound : TcpRtspConnection
{
  #region Поля

  /// <summary>
  /// Отправка звука на камеру.
  /// </summary>
  private DuplexAudioSender _RtspCommunicator;
  
  /// <summary>
  /// Объект синхронизации отправки данных.
  /// </summary>
  private Object _SendLock = new Object();
    
  #endregion // Поля

  #region Конструкторы
  
  /// <summary>
  /// Конструктор.
  /// </summary>
  public RtspStreamClientWithSound(
    string login, 
    string password, 
    RtspStreamType rtspStreamType, 
    string address,
    int port, 
    string rtspUrl, 
    bool isNarrow, 
    bool isPlaybackModeEnabled,
    bool isIpv6Enabled
    ) : base(login, password, rtspStreamType, address, port, rtspUrl, isNarrow, isIpv6Enabled)
  {
    // The session description is created before any request, so the OPTIONS, DESCRIBE and SETUP
    // checks below always have a SessionState to fill in.
    SessionState = new SessionDescription();
    SessionState.HasSupport = false;
    SessionState.AuthorizationHeader = login;
    SessionState.UserAgent = password;
    SessionState.IsInitialized = isPlaybackModeEnabled;
    SessionState.RequestedStreamType = rtspStreamType;
    SessionState.ContentBase  = string.Format( "rtsp://{0}:{1}{2}", address, port, Password );
  }

  #endregion // Конструкторы

  #region Переопределяемые методы
  
  /// <summary>
  /// Проверка ответа RTSP-сервера.
  /// </summary>
  /// <param name="response">Ответ RTSP-сервера.</param>
  /// <returns>Успех проверки.</returns>
  protected override bool ValidateOptionsResponse( string response )
  {
    if( !base.ValidateOptionsResponse( response ) )
      return false;

    return true;
  }
  
  /// <summary>
  /// Проверка ответа RTSP-сервера и разбор его параметров.
  /// </summary>
  /// <param name="response">Ответ RTSP-сервера.</param>
  /// <returns>Успех проверки.</returns>
  protected override bool ValidateDescribeResponse(string response)
  {
    // The base check runs first; parsing is skipped if the response is already rejected.
    if( base.ValidateDescribeResponse(response) == false )
      return false;

    // The DESCRIBE parse fills SpropSps and SpropPps. StartReceiving later pushes these into the
    // video stream.
    return this.SessionState.ParseDescribe(response, false);
  }

  /// <summary>
  /// Проверка ответа RTSP-сервера и разбор его параметров.
  /// </summary>
  /// <param name="response">Ответ RTSP-сервера.</param>
  /// <returns>Успех проверки.</returns>
  protected override bool ValidateSetupResponse(string response)
  {
    if( base.ValidateSetupResponse(response) == false )
      return false;

    // Session headers from SETUP are stored here so later requests can carry them.
    return this.SessionState.ParseSessionHeaders(response, false);
  }

  /// <summary>
  /// Проверка ответа RTSP-сервера и разбор его параметров.
  /// </summary>
  /// <param name="response">Ответ RTSP-сервера.</param>
  /// <returns>Успех проверки.</returns>
  protected override bool ValidateSessionSetupResponse(string response)
  {
    if( base.ValidateSessionSetupResponse(response) == false )
      return false;

    // The transport parse sets the interleaved channel numbers that StartReceiving uses to route
    // packets.
    return this.SessionState.ParseTransport(response, false);
  }
    
  /// <summary>
  /// Запуск приема данных по RTSP.
  /// 
  /// Если не удалось подготовить ни одного канала данных, выбрасывается исключение.
  /// </summary>
  /// <param name="callbackVideoData">Обработчик данных видео.</param>
  /// <param name="callbackAudioData">Обработчик данных звука.</param>
  /// <param name="callbackMetaData">Обработчик прочих данных.</param>
  /// <param name="cancellationToken">Токен отмены приема.</param>
  public override void StartReceiving(
    Action<byte[], bool> callbackVideoData,
    Action<byte[], bool> callbackAudioData,
    Action<byte[]> callbackMetaData,
    CancellationToken cancellationToken 
    )
  {
    var wClientCommands = new List<OutgoingPacket3>();

    // Video uses the RtpChannelRange and RtcpChannelRange pair. Convert.ToByte throws
    // OverflowException for any channel number above 255.
    if( (SessionState.StreamType == RtspStreamType.VideoAndAudio) || 
        (SessionState.StreamType == RtspStreamType.VideoOnly) )
    {
        var wCommand = new OutgoingPacket3(
        Convert.ToByte( SessionState.RtpChannelRange ), 
        Convert.ToByte( SessionState.RtcpChannelRange ), 
        SessionState.VideoPayloadType, 
        FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264Rtsp),
        false, 
        callbackVideoData,
        callbackMetaData
        );
      
      wClientCommands.Add( wCommand );
      
      // SPS and then PPS go to the video handler before the receive loop starts, so the stream
      // begins with its decoding parameters. Both calls pass true as the end-of-frame flag.
      callbackVideoData((SessionState as SessionDescription).SpropSps, true);
      callbackVideoData((SessionState as SessionDescription).SpropPps, true);
    }

    // Audio uses the TransportInterleaved pair, not the video pair. It is a separate channel on
    // the same TCP connection.
    if( (SessionState.StreamType == RtspStreamType.VideoAndAudio) || 
        (SessionState.StreamType == RtspStreamType.AudioOnly) )
    {
        var wCommand = new OutgoingPacket3(
        Convert.ToByte( SessionState.TransportInterleaved ), 
        Convert.ToByte( SessionState.TransportRtcpInterleaved ), 
        SessionState.AudioPayloadType, 
        null,
        false, 
        callbackAudioData,
        callbackMetaData
        );
        
      wClientCommands.Add( wCommand );
    }

    // If the stream type is neither video nor audio, no channel is prepared and the method throws
    // instead of reading from the socket.
    if ((wClientCommands.Count > 0))
    {
        var wTcpStream = Connection.GetStream();

        // A new lock is created on each start. The sender and the reader get the same instance, so
        // their writes to the shared TCP stream do not interleave.
        _SendLock = new Object();
        _RtspCommunicator = new DuplexAudioSender(wTcpStream, _SendLock);
        
        _RtspCommunicator.Start();

        var wServerVideoData =
        new RtpInterleavedReader(wClientCommands, SessionState, wTcpStream, wTcpStream, _SendLock);

        // The reader and the sender both use the one stream taken from Connection.
        wServerVideoData.RunReceiveLoop(cancellationToken);
    }
    else
    {
      throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
  }
  /// <summary>
  /// Остановка работы RTSP-клиента.
  /// </summary>
  /// <returns>Всегда <c>true</c>.</returns>
  public override bool CloseConnections()
  {
    // The connection is closed under the send lock, so it is not torn down in the middle of a
    // write that holds the lock.
    lock (_SendLock)
    {
      base.CloseConnections();
    }
    
    // The sender is stopped after the connection is closed. Setting the field to null makes a
    // repeated close skip this step.
    if (_RtspCommunicator != null)
    {
        _RtspCommunicator.Stop();
        _RtspCommunicator = null;
    }
    return true;
  }

  #endregion // Переопределяемые методы

  /// <summary>
  /// StartReceiving must have run first, because the sender is created only there.
  /// </summary>
  public void PushSoundFrame(RawSoundFrame soundFrame)
  {
    _RtspCommunicator.SendAudioFrame(soundFrame);     
  }

}
