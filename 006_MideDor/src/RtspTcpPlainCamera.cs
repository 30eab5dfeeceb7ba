/*
 * Runs the plain-TCP RTSP handshake from its base class and parses each accepted response into an
 * SdpTrackPortParser session state, then reads the interleaved media stream from the base
 * tcpClient. The constructor installs and seeds the parser. The three parse overrides fill it
 * during DESCRIBE and both SETUP steps, always passing false. SetFrameCallbacks turns the detected
 * stream type and channel numbers into one record per media and blocks in the read loop.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
// The channel record and the interleaved reader (stream + channel list, one read loop) are the built PendingFrameRecord/InterleavedPacketReader3.
using RtpFrameBuffer3 = PendingFrameRecord;
using RtpStreamReader = InterleavedPacketReader3;

/// <summary>
/// Класс убирает систему дополнительными интерфейсами и не поддержанной на 
/// данный момент логикой.
/// </summary>
public class RtspTcpPlainCamera : RtspTcpCameraBase
{
  /// <summary>
  /// Конструктор.
  /// </summary>
  public RtspTcpPlainCamera(string login, string loginPassword, RtspStreamType streamType, string cameraHost, int cameraPort, string cameraUrlPath, bool useTcpClient, bool useKeepAlive)
    : base(login, loginPassword, streamType, cameraHost, cameraPort, cameraUrlPath, useTcpClient, useKeepAlive)
  {
    sessionState = new SdpTrackPortParser();
    sessionState.RequestedStreamType = streamType;
    sessionState.ControlUrl = string.Format("rtsp://{0}:{1}{2}", cameraHost, cameraPort, cameraUrlPath);
  }

  protected override bool ParseDescribeResponse(string response)
  {
    if (!base.ParseDescribeResponse(response))
      return false;

    return sessionState.ParseMediaDescription(response, false);
  }

  protected override bool ParseSetupVideoResponse(string response)
  {
    if (!base.ParseSetupVideoResponse(response))
      return false;

    return sessionState.ParseSessionResponse(response, false);
  }

  protected override bool ParseSetupAudioResponse(string response)
  {
    if (!base.ParseSetupAudioResponse(response))
      return false;

    return sessionState.ParseTransportHeader(response, false);
  }

  public override void SetFrameCallbacks(System.Action<byte[], bool> dataVideoAction, System.Action<byte[], bool> dataAudioAction)
  {
    //RTSP

    System.Collections.Generic.List<RtpFrameBuffer3> threads = new System.Collections.Generic.List<RtpFrameBuffer3>();

    if (sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio ||
      sessionState.DetectedStreamType == RtspStreamType.VideoOnly)
    {
      // Each record pairs an RTP and an RTCP channel number with a payload type and a callback,
      // and Convert.ToByte throws if a channel value is outside 0 to 255. No start bytes are
      // given, and no codec config is sent to the callback before reading.
      var threadVideo = new RtpFrameBuffer3(
        System.Convert.ToByte(sessionState.RtpChannelRange),
        System.Convert.ToByte(sessionState.RtcpChannelRange),
        sessionState.VideoPayloadType, null, false, dataVideoAction);
      threads.Add(threadVideo);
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

    // An empty list means the detected type was neither video nor audio, and that is reported by
    // throwing rather than returning.
    if (threads.Count > 0)
    {
      var manager = new RtpStreamReader(tcpClient.GetStream(), threads);
      manager.ReadInterleavedFrames(System.Threading.CancellationToken.None);
    }
    else
      throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");

  }
}
