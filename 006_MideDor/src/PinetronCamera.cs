/*
 * Live camera source that works out the host, port and request path from the connection address
 * and leaves them in the fields that the base OpenStream joins into the stream URL and the key for
 * sharing receivers.
 */
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class PinetronCamera : PinetronVideoSourceBase
{
  public PinetronCamera(
    ConnectionParameters conParams,
    SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    this.ipAddress =
      NetworkAddressHelper.GetAddressPart(conParams.Address,
      AddressPart.Host, conParams.Address);
    // If the address has no port part, 7000 is used; int.Parse throws if the port part is not
    // numeric.
    this.port =
      int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
      AddressPart.Port,
      "7000"));
    this.auxiliaryText =
      "/monitor.cgi?";
  }

  public static void SetCameraSettings(
    ConnectionParameters conParams,
    SubStreamParameters subParams)
  {
    NetworkCredential networkCredential =
      new NetworkCredential(conParams.Login, conParams.Password);
    string s =
      NetworkAddressHelper.GetAddressPart(conParams.Address,
        AddressPart.Host, conParams.Address);
    int result =
      int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
      AddressPart.Port,
      "80"));
  }
}
