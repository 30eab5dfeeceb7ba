using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;

/// <summary>
/// H.264 video over RTSP from "/live_mpeg4.sdp", on port 554 unless the address gives one.
/// </summary>
public class RtspSubStream : RtspFrameProvider7
{
  public RtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
    port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
    Path2 = "/live_mpeg4.sdp";
  }

  /// <summary>
  /// No credentials are supplied for the RTSP session.
  /// </summary>
  protected override string GetUserName()
  {
    return null;
  }

  protected override string GetPassword()
  {
    return null;
  }

  /// <summary>
  /// Parses the address and credentials but sends nothing; its default port is 80, not the 554 the
  /// stream uses.
  /// </summary>
  public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
  {
    var credential = new NetworkCredential(conParams.Login, conParams.Password);

    string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);

    int cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
  }
}
