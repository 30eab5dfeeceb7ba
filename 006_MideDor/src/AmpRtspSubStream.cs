using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils.Network;
using System;
using System.Net.Sockets;

/// <summary>
/// Поток RTSP с ресурсами media.amp.
/// </summary>
public class AmpRtspSubStream : RtspFrameProvider
{
  #region Конструктор

  /// <summary>
  /// Создает новый объект класса AmpRtspSubStream.
  /// </summary>
  /// <param name="conParams">Параметры подключения к устройству.</param>
  /// <param name="subParams">Параметры подпотока.</param>
  public AmpRtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    // The connection order is set in the constructor, before any connection is made.
    StreamOptions4.SetConnectionOrder(RtspProtocolConnectionOrder.TcpServer);

    // Only the IP part of the address is kept; if no IP part can be taken, the full address is
    // used instead.
    ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpPart, conParams.Address);
  }

  #endregion Конструктор

  /// <summary>
  /// Получить номер порта по умолчанию.
  /// </summary>
  /// <returns>Номер порта по умолчанию.</returns>
  protected override Int32 GetTcpPort()
  {
    return 554;
  }

  #region Internal

  /// <summary>
  /// Получить номер порта http.
  /// </summary>
  /// <returns>Номер порта http.</returns>
  protected override Int32 GetHttpPort()
  {
    // The HTTP port is taken from the address and defaults to 80 when no port is given.
    return ConnectionParametersExtensions.GetPortPart(base.ConParams.Address, 80);
  }

  /// <summary>
  /// Получить путь ресурса в формате строки.
  /// </summary>
  /// <returns>Путь ресурса.</returns>
  protected override String GetMediaPath()
  {
    // Only plain RTSP gets the h264 path, and every other format falls through to mpeg4.
    if (base.SubParams.StreamFormat == VideoStreamFormats.RTSP)
    {
      return "/h264/media.amp";
    }
    else
    {
      return "/mpeg4/media.amp";
    }
  }
  #endregion Internal
}
