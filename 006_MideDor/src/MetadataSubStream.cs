using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The BSI-S530's metadata stream: the metadata track alone of the camera's main RTSP stream (/video1 on the RTSP port
/// its network page gives, as BersanRtspStreamProvider plays it); the base reads the ONVIF motion events of the
/// metadata.
/// </summary>
internal class MetadataSubStream : RtspFrameProvider {
  private readonly BersanDeviceClient _deviceClient;

  public MetadataSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams) {
    _deviceClient = new BersanDeviceClient(conParams);
  }

  protected override int GetTcpPort() {
    return _deviceClient.GetNetworkRtspPort();
  }

  protected override string GetMediaPath() {
    return "/video1";
  }

  protected override NetworkStreamType GetStreamType() {
    return NetworkStreamType.MetadataOnly;
  }
}
