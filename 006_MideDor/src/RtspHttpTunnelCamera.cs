/*
 * Extends the HTTP-tunnelled RTSP client so that each handshake response the base class accepts is
 * also parsed into an SdpTrackParser2 session state, which is then used to read the media stream.
 * The constructor installs and seeds that state. The three parse overrides fill it during DESCRIBE
 * and the two SETUP steps. SetFrameCallbacks turns the detected stream type and channel numbers
 * into one record per media and then blocks in the read loop on the _gettcpClient stream, so it
 * needs the handshake to have finished first.
 */
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
// The channel record and the interleaved reader (stream + channel list, one read loop) are the built PendingFrameRecord/InterleavedPacketReader3.
using RtpFrameBuffer3 = PendingFrameRecord;
using RtpStreamReader = InterleavedPacketReader3;

/// <summary>
/// Команды получения потока RTSP.
/// </summary>
public class RtspHttpTunnelCamera : RtspHttpTunnelClient2
{
  /// <summary>
  /// Конструктор.
  /// </summary>
  public RtspHttpTunnelCamera(string login, string loginPassword, RtspStreamType streamType, string cameraHost, int cameraPort, string cameraUrlPath, bool useTcpClient, bool useKeepAlive)
    : base(login, loginPassword, streamType, cameraHost, cameraPort, cameraUrlPath, useTcpClient, useKeepAlive)
  {
    // The shared sessionState field gets an SdpTrackParser2, which the parse overrides fill and
    // SetFrameCallbacks casts back to read VideoConfig.
    sessionState = new SdpTrackParser2();
    sessionState.RequestedStreamType = streamType;
    sessionState.ControlUrl = string.Format("rtsp://{0}:{1}{2}", cameraHost, cameraPort, cameraUrlPath);
  }

  protected override bool ParseDescribeResponse(string response)
  {
    // The base status check runs first, so a rejected response skips the session parse; every
    // parser call in this class passes true.
    if (!base.ParseDescribeResponse(response))
      return false;

    return sessionState.ParseMediaDescription(response, true);
  }

  protected override bool ParseSetupVideoResponse(string response)
  {
    if (!base.ParseSetupVideoResponse(response))
      return false;

    return sessionState.ParseSessionResponse(response, true);
  }

  protected override bool ParseSetupAudioResponse(string response)
  {
    if (!base.ParseSetupAudioResponse(response))
      return false;

    return sessionState.ParseTransportHeader(response, true);
  }

  /// <summary>
  /// Получить данные в реальном времени.
  /// </summary>
  /// <param name="dataVideoAction">Действие над данными видео потока</param>
  /// <param name="dataAudioAction">Действие над данными аудио потока</param>
  public override void SetFrameCallbacks(System.Action<byte[], bool> dataVideoAction, System.Action<byte[], bool> dataAudioAction)
  {
    System.Collections.Generic.List<RtpFrameBuffer3> threads = new System.Collections.Generic.List<RtpFrameBuffer3>();

    if (sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio ||
      sessionState.DetectedStreamType == RtspStreamType.VideoOnly)
    {
      var threadVideo = new RtpFrameBuffer3(
        System.Convert.ToByte(sessionState.RtpChannelRange),
        System.Convert.ToByte(sessionState.RtcpChannelRange),
        sessionState.VideoPayloadType, null, false, dataVideoAction);
      threads.Add(threadVideo);

      // The stored config goes to the video callback, flagged true, before any stream data is
      // read. This happens only when the config holds more than four bytes; a null or shorter
      // array is skipped.
      if((sessionState as SdpTrackParser2).VideoConfig != null
        && (sessionState as SdpTrackParser2).VideoConfig.Length > 4)
      {
        dataVideoAction((sessionState as SdpTrackParser2).VideoConfig, true);
      }
    }

    if (sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio ||
      sessionState.DetectedStreamType == RtspStreamType.AudioOnly)
    {
      var threadAudio = new RtpFrameBuffer3(
        System.Convert.ToByte(sessionState.SecondaryRtpChannelRange),
        System.Convert.ToByte(sessionState.SecondaryRtcpChannelRange),
        sessionState.AudioPayloadType, null, false, dataAudioAction);
      threads.Add(threadAudio);
    }

    if (threads.Count > 0)
    {
      var manager = new RtpStreamReader(_gettcpClient.GetStream(), threads);
      // With CancellationToken.None there is no way to cancel from here, so this method returns
      // only when the reader's loop ends or throws.
      manager.ReadInterleavedFrames(System.Threading.CancellationToken.None);
    }
    else
      throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
  }
}
