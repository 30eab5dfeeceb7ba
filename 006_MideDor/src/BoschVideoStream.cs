using System;
using System.Collections.Generic;
using System.Net;
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
// The RTSP base it names is 003's RtspFrameProvider (the hooks under its names: DoConnect = OpenStream, OnStopping =
// ClearSources, GetNetworkStreamType = GetStreamType, OnDataReceived = OnMetadataData, GetDefaultPort = GetTcpPort).
using RtspStreamBase = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;


/// <summary>
/// Builds the RTSP path and query. For example, a plain connection on multichannel server channel
/// 2, with H264, the Main stream, sound on and one analyst enabled, gives
/// "/?line=2&amp;h26x=4&amp;inst=1&amp;enableaudio=1&amp;vcd=2".
/// </summary>
static class BoschMediaPathBuilder {
  public static string CreateMediaPath(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters) {
    var cameraMediaPath = connectionParameters.IsSecureConnectionEnabled() ? "/rtsp_tunnel?" : "/?";
    if (connectionParameters.IsMultiChannelServer)
      cameraMediaPath += $"line={connectionParameters.ChannelNum}&";

    switch (subStreamParameters.StreamFormat)
    {
      case Gardalor.Config.VideoStreamFormats.MP4:
        // MP4 carries no inst parameter, so the sub-stream's type is not encoded for it.
        cameraMediaPath += "h26x=0";
        break;
      case Gardalor.Config.VideoStreamFormats.H264:
      case Gardalor.Config.VideoStreamFormats.H265:
        cameraMediaPath += subStreamParameters.StreamFormat == Gardalor.Config.VideoStreamFormats.H264 ? "h26x=4" : "h26x=5";
        var cameraStreamTypeParameter = GetCameraStreamTypeParameter(subStreamParameters);
        cameraMediaPath += cameraStreamTypeParameter;
        break;

      default:
        throw new NotSupportedException($"Bosch: The wrong type of format is specified when connecting the Bosch device: {subStreamParameters.StreamFormat}");
    }

    if (connectionParameters.IsSoundOn)
      cameraMediaPath += "&enableaudio=1";

    var isCameraBuiltAnalystEnabled = connectionParameters.IsAnyCameraBuiltAnalystEnabled();

    // vcd=2 is requested on every stream whenever any built-in analyst is enabled.
    // GetNetworkStreamType still treats only the Main stream as carrying events.
    if (isCameraBuiltAnalystEnabled)
      cameraMediaPath += "&vcd=2";

    return cameraMediaPath;
  }

  private static string GetCameraStreamTypeParameter(Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters)
  {
    switch (subStreamParameters.StreamType)
    {
      case Gardalor.StreamTypes.Main:
        return "&inst=1";
      case Gardalor.StreamTypes.Secondary:
        return "&inst=2";
      default:
        throw new NotSupportedException($"Bosch: The wrong stream type is set when the Bosch device is connected: {subStreamParameters.StreamType}");
    }
  }
}

class BoschVideoStream : RtspStreamBase {
  private readonly MetadataStreamHandler _videoMetadataParser;

  public BoschVideoStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    // PlayerRegistry.SetDiscontinuitySignalSupported(true): 003's RTP channels hand every hook the sequence-gap flag.
    // RTSP transport is limited to TCP for this stream.
    StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    _videoMetadataParser = new MetadataStreamHandler(ConParams);
  }

  protected override bool OpenStream(System.Threading.CancellationToken stopSignal) {
    // The analyst INI is parsed and the handler attached before the base connect starts data
    // flowing, so early metadata is interpreted with the current settings. Each connect adds one
    // subscription and each stop removes one.
    _videoMetadataParser.SetNewState();
    _videoMetadataParser.AnalystEventReceived += SendCameraBuiltInAnalystEvent;
    return base.OpenStream(stopSignal);
  }

  protected override void ClearSources() {
    _videoMetadataParser.AnalystEventReceived -= SendCameraBuiltInAnalystEvent;
    base.ClearSources();
  }

  protected override NetworkStreamType GetStreamType() {
    var networkStreamType = base.GetStreamType();
    var isAnyCameraBuiltAnalystEnabled = ConParams.IsAnyCameraBuiltAnalystEnabled();
    // Events are taken only from the Main stream with an analyst enabled. An audio stream becomes
    // AudioWithEvent, and any other type becomes EventOnly.
    if (SubParams.StreamType != Gardalor.StreamTypes.Main || !isAnyCameraBuiltAnalystEnabled)
      return networkStreamType;
    return networkStreamType == NetworkStreamType.VideoAndAudio || networkStreamType == NetworkStreamType.VideoAndAudioAndMetadata ? NetworkStreamType.VideoAndAudioAndMetadata : NetworkStreamType.VideoAndMetadata;
  }

  protected override void OnMetadataData(ByteDataChunk mediaSignalData, bool dataLost, double mediaPresantationCurrentTime) {
    if (mediaSignalData is null)
      return;

    try {
      var metadataAsUtf8String = System.Text.Encoding.UTF8.GetString(mediaSignalData.Buffer, mediaSignalData.BeginOffset, mediaSignalData.Length);
      _videoMetadataParser.OnDataReceived(metadataAsUtf8String);
    }
    catch (Exception ex) {
      // A failure re-reads the analyst INI and is logged but not rethrown, so one bad chunk does
      // not stop the stream.
      _videoMetadataParser.SetNewState();
      Logger.Error(ex, "Failed to process alarm data");
    }
  }

  protected override string GetMediaPath() {
    return BoschMediaPathBuilder.CreateMediaPath(ConParams, SubParams);
  }

  protected override int GetTcpPort() {
    // 554 is the standard RTSP port.
    return 554;
  }
}
