/*
 * Plays the camera's video as RTSP, getting the TCP port from the device client and a path with
 * the stream index as subtype. For the main MJPEG stream it also fetches the resolution when the
 * path is built, and copies it into the JPEG codec during channel setup.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Util;


/// <summary>
/// MJPEG stream provider for Bersan cameras
/// </summary>
public class BersanMjpegStreamProvider : RtspFrameProvider {
  /// <summary>
  /// Set only in GetMediaPath, so the codec gets sizes only when the path is built before channel
  /// setup.
  /// </summary>
  Gardalor.IpDevices.Util.Resolution _resolution;

  private readonly BersanDeviceClient _deviceClient;
  public BersanMjpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams) {
    _deviceClient = new BersanDeviceClient(conParams);
    StreamOptions4.UseKeepAlive = true;
  }

  protected override int GetTcpPort() {
    return _deviceClient.GetTcpPort();
  }

  protected override string GetMediaPath() {
    var streamIndex = StreamTypeExtensions.ApplyStreamOffset(SubParams.StreamType, 0);
    // Only main-stream MJPEG queries the device for its size.
    if (streamIndex == 0
 && SubParams.StreamFormat == VideoStreamFormats.MJPEG)
      _resolution = _deviceClient.GetResolution();

    var path = string.Format("/cam/realmonitor?channel=1&subtype={0}", streamIndex);
    return path;
  }

  protected override void ConfigureChannelHandlers(System.Collections.Generic.IEnumerable<RtpChannelDescription> channels, SdpTrackParser sdp) {
    // Non-JPEG setups come out as null and are passed on unchanged.
    var buffer = sdp.SetupState as JpegVideoCodec;

    if (buffer != null
        && _resolution != null) {
      buffer.Height = _resolution.Height;
      buffer.Width = _resolution.Width;
    }

    base.ConfigureChannelHandlers(channels, sdp);
  }
}
