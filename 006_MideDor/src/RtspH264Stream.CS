using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using System.Net.Sockets;
using Basic.Deprecated.SharedPlace;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.Config;

public class RtspH264Stream : CameraStreamBase4 {
  H264SessionStream sessionStream;

  public RtspH264Stream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    SupportedConnectionTypes = new[] { ConnectionType.NCG721VideoAudio, ConnectionType.NGG721Video, ConnectionType.NCG711Video };
    Logger2.SetSoundDecoding(true);
    Logger2.SetSoundEncoding(true);
    Logger2.BitOrder = GBitOrder.LSB_MSB;
  }

  protected override string BuildMediaPath() {
    var stream = base.SubParams.StreamType == StreamTypes.MainStream ? 1 : 2;
    var path = subParams.StreamFormat == VideoStreamFormats.MJpeg3 ? $@"/MediaInput/stream_{stream}"
              : $@"/MediaInput/h264/stream_{stream}";
    if(TryGetChannelNum(base.ConParams, out int channelNum)) {
      var channelStr = $"/ch_{channelNum}";
      path += channelStr;
    }
    return path;
  }

  protected override bool PrepareConnection() {
    sessionStream = new H264SessionStream(base.ConParams);
    SharedPlace<Guid, string>.SafeContainer[conParams.Id] = sessionStream.FetchUid();

    if(base.ConParams.PanoramicMode != null) {
      sessionStream.ChangePanoramicMode(base.ConParams.PanoramicMode);
    }

    return base.PrepareConnection();
  }

  static bool TryGetChannelNum(ConnectionParameters connectionParameters, out int channelNum) {
    channelNum = 0;

    if(connectionParameters.IsMultiChannelServer) {
      channelNum = connectionParameters.ChannelNum;
      return true;
    }

    var panoModeByArea = connectionParameters.PanoramicMode as Gardalor.RealTimeFrameProviding.PanoramicModeAreaNumber;
    if(connectionParameters.PanoramicMode != null && panoModeByArea != null) {
      channelNum = panoModeByArea.AreaNumber;
      return true;
    }

    return false;
  }

  protected override void ReleaseResources() {
    sessionStream.StopSession();
    base.ReleaseResources();
    SharedPlace<Guid, string>.SafeContainer[conParams.Id] = null;
  }

  protected override NetworkStreamType GetNetworkStreamType() {
    return
      base.conParams.IsMultiChannelServer
      ? NetworkStreamType.TcpInterleaved
      : base.conParams.IsSoundOn
        ? NetworkStreamType.Tcp_Udp2
        : NetworkStreamType.TcpInterleaved;
  }

}
