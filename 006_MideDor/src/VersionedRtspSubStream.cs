using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Sdp;
using System;

/// <summary>
/// RTSP substream that chooses "/v00" for the main stream and "/v01" for any other stream, on port
/// 554.
/// </summary>
internal class VersionedRtspSubStream : RtspFrameProvider
{

  #region Конструктор класса

  /// <summary>
  /// Создает новый объект класса VersionedRtspSubStream.
  /// </summary>
  /// <param name="conParams">Параметры подключения к устройству.</param>
  /// <param name="subParams">Параметры подпотока.</param>
  public VersionedRtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {

  }

  #endregion Конструктор класса

  #region Методы

  #region Переопределённые методы


  /// <summary>
  /// Получить путь ресурса в формате строки.
  /// </summary>
  /// <returns>Путь ресурса.</returns>
  protected override String GetMediaPath()
  {
    // Every stream type other than Main shares the "/v01" path.
    if (this.subParams.StreamType != Gardalor.StreamTypes.Main)
      return "/v01";
    else
      return "/v00";
  }

  /// <summary>
  /// Получить номер порта TCP по умолчанию.
  /// </summary>
  /// <returns>Номер порта TCP по умолчанию.</returns>
  protected override Int32 GetTcpPort()
  {
    return 554;
  }


  #endregion Переопределённые методы

  #endregion Методы
}
