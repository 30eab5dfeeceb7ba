/*
 * Builds the RTSP media path from the substream's format and type, and gets the TCP port from a
 * live stream client built on the same connection parameters.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class SnlLiveFrameProvider : RtspFrameProvider {
  private readonly LiveStreamClient _liveClient;

  public SnlLiveFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base( conParams, subParams ) {
    _liveClient = new LiveStreamClient( conParams );
  }

  protected override string GetMediaPath() {
    if( subParams.StreamFormat == Config.VideoStreamFormats.MjpegVBrHigh ) {
      // Full stream type ends the path in 1, any other type in 2, e.g. "/snl/live/1/2".
      return string.Format( "/snl/live/{0}/{1}", 1, subParams.StreamType == Gardalor.StreamTypes.Full ? 1 : 2 );
    } else if( subParams.StreamFormat == Config.VideoStreamFormats.Mpeg4 ) {
      return string.Format( "/snl/live/{0}/{1}", 1, 3 );
    } else {
      // Any other format throws when the path is requested.
      throw new Basic.Exceptions.UnsupportedException( "Задан неподдерживаемый кодек" );
    }
  }

  protected override int GetTcpPort() {
    return _liveClient._4PDSGSGaxgcMQyfFTaJwIQ9rpiU();
  }
}
