/*
 * Runs the plain-TCP RTSP handshake and parses each accepted response into an SdpTrackParser5
 * session state, then reads the interleaved stream with video handled as H264. The constructor
 * installs and seeds the parser, and the parse overrides fill it during DESCRIBE and both SETUP
 * steps. SetFrameCallbacks first hands the stored SpropSpsBytes and SpropPpsBytes arrays to the
 * video callback, flagged true. It then blocks reading the base tcpClient stream.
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
public class RtspTcpVideoCamera : RtspTcpCameraBase
{
  /// <summary>
  /// Конструктор.
  /// </summary>
  public RtspTcpVideoCamera(string login, string loginPassword, RtspStreamType streamType, string cameraHost, int cameraPort, string cameraUrlPath, bool useTcpClient, bool useKeepAlive)
    : base(login, loginPassword, streamType, cameraHost, cameraPort, cameraUrlPath, useTcpClient, useKeepAlive)
  {
    sessionState = new SdpTrackParser5();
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
      // The video record receives the H264 frame start bytes from FrameStartCodes, where the other
      // camera classes pass null.
      var threadVideo = new RtpFrameBuffer3(
        System.Convert.ToByte(sessionState.RtpChannelRange),
        System.Convert.ToByte(sessionState.RtcpChannelRange),
        sessionState.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264), false, dataVideoAction);
      threads.Add(threadVideo);

      // Both arrays reach the callback before any packet is read, SpropSpsBytes first. Neither
      // gets the length check that the HTTP tunnel class applies to its config, so whatever the
      // parser holds is passed on.
      dataVideoAction((sessionState as SdpTrackParser5).SpropSpsBytes, true);
      dataVideoAction((sessionState as SdpTrackParser5).SpropPpsBytes, true);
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


    // The read runs on the calling thread with CancellationToken.None, so this method does not
    // return until the reader's loop ends or throws; an empty list throws instead.
    if (threads.Count > 0)
    {
      var manager = new RtpStreamReader(tcpClient.GetStream(), threads);
      manager.ReadInterleavedFrames(System.Threading.CancellationToken.None);
    }
    else
      throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");

  }
}
