using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Sdp;
using System;

/// <summary>
/// RTSP substream whose resource path picks the stream index and codec; for example, a second
/// stream in MJPEG gives "/live/1/mjpeg.sdp".
/// </summary>
internal class LiveSdpSubStream : RtspFrameProvider
{

  #region Конструктор класса

  /// <summary>
  /// Создает новый объект класса LiveSdpSubStream.
  /// </summary>
  /// <param name="conParams">Параметры подключения к устройству.</param>
  /// <param name="subParams">Параметры подпотока.</param>
  public LiveSdpSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {

  }

  #endregion Конструктор класса

  #region Методы

  #region Переопределённые методы
  /// <summary>
  /// Получить путь ресурса в формате строки.
  /// </summary>
  /// <returns>Путь ресурса.</returns>
  protected override string GetMediaPath()
  {
    // Only the main stream uses index 0, so every other stream type shares index 1.
    Int32 streamIndex = this.subParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1;

    String streamFormat = "h264";

    if (this.subParams.StreamFormat != VideoStreamFormats.H264)
    {
      // MJPEG maps to "mjpeg" here, and any other format but H.264 maps to "mpeg4".
      streamFormat = this.subParams.StreamFormat == VideoStreamFormats.MJPEG ? "mjpeg" : "mpeg4";
    }

    return "/live/" + streamIndex + "/" + streamFormat + ".sdp";
  }

  /// <summary>
  /// Получить номер порта TCP по умолчанию.
  /// </summary>
  /// <returns>Номер порта TCP по умолчанию.</returns>
  protected override int GetTcpPort()
  {
    return 554;
  }


  #endregion Переопределённые методы

  #endregion Методы

}
