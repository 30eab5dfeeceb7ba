/*
 * Connects to a camera through one RtpSession2, logging any exception from construction or Connect
 * and reporting it as a false result. Video buffers go to the frame dispatcher whole, with the
 * session's frame-end flag; the sound and control handlers are empty virtual methods.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using RTP = MideDor.DevCon.CNB.Basic.RTP;

public abstract class CameraSimpleProviderBase : H264FrameSource
{
  protected RtpSession2 session;
  protected Boolean keepAliveEnabled = true;

  public CameraSimpleProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  protected override Boolean InitializeSession()
  {
    RTP.Core.RtspStreamType vi = RTP.Core.RtspStreamType.None;
    if (conParams.IsSoundOn) vi = RTP.Core.RtspStreamType.VideoAndAudio;
    else vi = RTP.Core.RtspStreamType.VideoOnly;
    base.InitializeSession();
    
    try
    {
      session = new RtpSession2(
      conParams.Login,
      conParams.Password,
      vi,
      Host,
      Port,
      Path,
      conParams.IsNarrow,
      keepAliveEnabled,
      conParams.IsIpv6Enabled);
      return session.Connect();
    }
    catch (Exception ex)
    {
      Logger.Write(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
      return false;
    }
  }

  protected override void Disconnect()
  {
    try
    {
      if (session != null)
      {
        session.Close();
        // The field is cleared only when Close returns normally; an exception is rethrown with the
        // session still set.
        session = null;
      }
    }
    catch (Exception)
    {
      throw;
    }
  }

  protected override void BeginStreaming()
  {
    session.Start(
      OnVideoData,//Video
      OnSoundData,//Audio
      OnControlData);
  }

  protected virtual void OnVideoData(Byte[] data, Boolean isFrameEnd)
  {
    if (data != null)
    {
      // A null buffer is skipped, but a zero-length one is still dispatched.
      FrameDispatcher3.Dispatch(data, 0, data.Length, isFrameEnd, StreamId, ref FrameIndex);
    }
  }

  /// <summary>
  /// Вызывается, когда от камеры приходит аудиokадр
  /// </summary>
  protected virtual void OnSoundData(Byte[] data, Boolean isFrameEnd)
  {
  }

  protected virtual void OnControlData(Byte[] data)
  {
  }
}
