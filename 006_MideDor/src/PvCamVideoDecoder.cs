using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// The ProfVideo PV-IPxx camera's H.264 stream over RTSP/RTP (with its sound when the channel has sound on): the media
/// path the channel's address gives after its host and port ("/" when it gives none), on the RTSP port 554 unless the
/// channel sets the camera's port 554 to another.
/// </summary>
public class PvCamVideoDecoder : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
  public PvCamVideoDecoder(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override string GetMediaPath()
  {
    return NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.MediaPath, "/");
  }

  protected override int GetTcpPort()
  {
    return 554;
  }
}
