using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// Поток RTSP-MPEG4.
/// </summary>
public class Mp4RtspSubStream : RtspFrameProvider
{
  #region Конструктор

  /// <summary>
  /// Создает новый объект класса Mp4RtspSubStream.
  /// </summary>
  /// <param name="conParams">Параметры подключения к устройству.</param>
  /// <param name="subParams">Параметры подпотока.</param>
  public Mp4RtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  #endregion Конструктор

  #region Методы

  /// <summary>
  /// Получить номер порта для RTSP-соединения по умолчанию из конфигурационного файла.
  /// </summary>
  /// <returns>Номер порта для RTSP-соединения по умолчанию.</returns>
  protected override Int32 GetTcpPort()
  {
    // The RTSP port is looked up from the camera's parameter list each time the port is requested.
    CgiWebClient executor = new CgiWebClient(false);
    // The list groups include General.Network.RTSP, which holds the R0.Port value parsed below.
    CgiRequest2 builder = new CgiRequest2(base.ConParams, "/cgi-bin/operator/param?action=list&group=Layout&group=Input&group=Output&group=General.System&group=General.Network.eth0.IPAddress&group=General.Network.UPnP&group=General.Network.RTSP");

    WebRequest request = WebRequestFactory.CreateWebRequest(builder);
    String response = executor.DownloadString(request);

    // When the response is empty, the standard RTSP port 554 is used.
    if (String.IsNullOrEmpty(response))
    {
      return 554;
    }

    // The lookbehind returns only the digits; for example,
    // "root.General.Network.RTSP.R0.Port=8554" gives 8554.
    Match m = Regex.Match(response, @"(?<=root.General.Network.RTSP.R0.Port\s*=\s*)\d+");

    if (!m.Success)
    {
      return 554;
    }

    return Int32.Parse(m.Value);
  }

  /// <summary>
  /// Получить вид RTSP-потока.
  /// </summary>
  /// <returns>Вид RTSP-потока.</returns>
  protected override NetworkStreamType GetStreamType()
  {
    return NetworkStreamType.VideoOnly;
  }

  /// <summary>
  /// Получить ресурс для RTSP-потока.
  /// </summary>
  /// <returns>Ресурс для RTSP-потока.</returns>
  protected override String GetMediaPath()
  {
    return "/video.mp4";
  }

  #endregion Методы
}
