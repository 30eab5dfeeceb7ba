using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// 006 QTechPlugin.cs maps it to each configured stream of the QVC-A2SBR22IPC and to its sound. The camera's H.264/MJPEG
/// stream over RTSP/RTP (with its sound when the channel has sound on). No file gives the camera's path or port: the media
/// path the channel's address gives after its host and port ("/" when it gives none), on the RTSP port 554 unless the
/// channel sets the camera's port 554 to another.
/// </summary>
public class QtechQvc_A2Sbr22Ipc_UnknownSubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
  public QtechQvc_A2Sbr22Ipc_UnknownSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
