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
    client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;

    // Only the IP part of the address is kept; if no IP part can be taken, the full address is
    // used instead.
    ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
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
  protected override Int32 HttpPort
  {
    // The HTTP port is taken from the address and defaults to 80 when no port is given.
    get { return ConnectionParametersExtensions.GetNetworkPortFromAddress(base.ConParams, 80); }
  }

  /// <summary>
  /// Получить путь ресурса в формате строки.
  /// </summary>
  /// <returns>Путь ресурса.</returns>
  protected override String GetMediaPath()
  {
    // Only H.264 gets the h264 path, and every other format falls through to mpeg4.
    if (base.SubParams.StreamFormat == VideoStreamFormats.H264)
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
