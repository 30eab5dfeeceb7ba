/*
 * Opens a camera's H.264 RTSP stream after asking the camera's HTTP CGI which RTSP port to use.
 * OpenStream splits conParams.Address into host and web port (80 when none is given) and copies
 * the web port into _ch. It then calls onDataPortQuery, which sets Path2 to the main stream path
 * and runs getRTSPPort against the web port. Only after that is _httpPort replaced with the
 * returned RTSP port and the base OpenStream called, so these steps must keep their order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class CxmFormat3Driver : ExtPanasonicHTTPStreamChannel
{
  public CxmFormat3Driver(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }
  protected override bool OpenStream(CancellationToken b)
  {
    this.host = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Address, this.conParams.Address);
    this._httpPort = Int32.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Port, "80"));
    // _ch keeps the web port because _httpPort is overwritten below, and the base builds the
    // motion detection address from _ch.
    this._ch = this._httpPort;

    string dataPort = this.onDataPortQuery();
    // A reply without an rtspport key gives null here, and the stream is not opened.
    if (String.IsNullOrEmpty(dataPort))
      return false;
    this._httpPort = Int32.Parse(dataPort);
    return base.OpenStream(b);
  }

  protected override string onDataPortQuery()
  {
    this.Path2 = "/gnz_media/main";
    return getRTSPPort();
  }

  protected string onLowResolutionStreamPortQuery()
  {
    this.Path2 = "/gnz_media/second";
    return getRTSPPort();
  }

  private string getRTSPPort()
  {
    Dictionary<string, string> dictionary = CameraHttpClient3.GetKeyValues(this.Credentials2, string.Format("http://{0}:{1}{2}", (object) this.host, (object) this._httpPort, (object) "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service"));
    Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}{2}", (object)host, (object)_httpPort, (object)"/cgi-bin/action.fcgi?gnz_api=get_setup.network.service") + Environment.NewLine + "Ответ: " + dictionary.Count.ToString());
    if (dictionary.ContainsKey("rtspport"))
      return dictionary["rtspport"];
    return (string) null;
  }

  public static void SetCameraSettings(
    ConnectionParameters conParams,
    SubStreamParameters subParams)
  {
    NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
    string host1 = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
    int port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
  }
}
