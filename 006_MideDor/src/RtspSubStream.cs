/*
 * Sets up an RTSP source for the camera's H264 stream. The constructor takes the host and port
 * from the configured address, with "554" as the default port, and sets the SDP path that the base
 * RTSP provider requests.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;

public class LiveMpeg4SdpSubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
  public LiveMpeg4SdpSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
    // int.Parse throws if the port part of the address is not numeric.
    port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
    auxiliaryText = "/live_mpeg4.sdp";
    // Both getters return null, so the credential carries no user name or password.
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
