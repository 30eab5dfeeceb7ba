using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Bersan.Models.BDI_D110.Detection {
  /// <summary>
  /// The BSI-D110's events: the metadata track alone of the camera's RTSP stream, on the port and path its video
  /// (BersanMjpegStreamProvider) plays; the base reads the ONVIF motion events of the metadata.
  /// </summary>
  internal class Bersan_BDID110_DetectionSubStream : RtspFrameProvider {
    private readonly BersanDeviceClient _deviceClient;

    public Bersan_BDID110_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams) {
      _deviceClient = new BersanDeviceClient(conParams);
    }

    protected override int GetTcpPort() {
      return _deviceClient.GetTcpPort();
    }

    protected override string GetMediaPath() {
      return "/cam/realmonitor?channel=1&subtype=0";
    }

    protected override NetworkStreamType GetStreamType() {
      return NetworkStreamType.MetadataOnly;
    }
  }
}
