/*
 * Describes the camera's HTTP MJPEG source. The constructor splits the configured address into
 * host and port, fixes the request path, and builds the full URL from them. The inherited MJPEG
 * playback then reads frames from that URL.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;

public class HttpMjpegSubStream : MjpegSubStreamBase3
{
  public HttpMjpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
    // "80" is passed as the default port part, and int.Parse throws if the port text is not
    // numeric.
    port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    Path2 = "/stream.jpg";
    ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
    // Both getters return null, so this credential carries no user name or password.
    credentials = new NetworkCredential(GetUserName(), GetPassword());
  }

  protected string GetUserName()
  {
    return null;
  }

  protected string GetPassword()
  {
    return null;
  }

  public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
  {
    var credential = new NetworkCredential(conParams.Login, conParams.Password);

    string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);

    int cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
  }
}
