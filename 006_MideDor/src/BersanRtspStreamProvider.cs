/*
 * Opens the camera's RTSP stream on a path chosen from stream type, format and sound. The port
 * comes from the camera's network page. When motion detection or IO processing is enabled, it
 * creates helpers for them. ONVIF metadata chunks are routed by their topic to those helpers, and
 * ClearSources frees them.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

using MideDor.DevCon.Bersan.Models.BSI_S530.IO;

/// <summary>
/// RTSP stream provider for Bersan cameras
/// </summary>
internal class BersanRtspStreamProvider : RtspFrameProvider {
  private BSI_S530_DetectionHelper _detectionHelper;
  private BSI_S530_IOHelper _ioHelper;

  private readonly BersanDeviceClient _deviceClient;

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="conParams">Connection parameters</param>
  /// <param name="subParams">Substream parameters</param>
  public BersanRtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams) {
    _deviceClient = new BersanDeviceClient(conParams, null);
  }

  protected override bool OpenStream(CancellationToken cancellationToken) {
    SetServerAndPort(80);
    // Main-stream path is set only for H264; other main-stream formats keep whatever auxiliaryText already
    // holds.
    if (subParams.StreamType == Gardalor.StreamTypes.Main && subParams.StreamFormat == VideoStreamFormats.H264)
      auxiliaryText = "/video1";
    else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
      auxiliaryText = "/video1s";
    // Audio is appended to whatever path is current, even one kept from before.
    if (conParams.IsSoundOn)
      auxiliaryText += "+audio1";

    if (conParams.IsCamMDEnabled) {
      // Motion events go to the base callbacks; the helper must be initialized before metadata
      // arrives.
      _detectionHelper = new BSI_S530_DetectionHelper(conParams, new Action<Rect[]>(base.OnMotionDetected), new Action(base.OnNoMotionDetected), true);
      _detectionHelper.Initialize();
    }

    if (conParams.IsIOProcessingOn)
      _ioHelper = new BSI_S530_IOHelper(new Action<int, int>(base.OnInputSignalLevelChanged), 1);

    return base.OpenStream(cancellationToken);
  }

  protected override int GetTcpPort() {
    // Uses the network page port, not the RPC TCP port that the MJPEG provider uses.
    int port = _deviceClient.GetNetworkRtspPort();
    return port;
  }

  protected override void OnMetadataData(ByteDataChunk chunk, bool isKeyFrame, double timestamp) {
    if (chunk == null)
      return;
    if (!conParams.IsCamMDEnabled && !conParams.IsIOProcessingOn)
      return;
    string str = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
    // Greedy .* runs to the last closing Topic tag; the text after tns1: is the topic, e.g.
    // VideoSource/MotionAlarm.
    string input = Regex.Match(str, @"(?<=tns1:)(.*)(?=</wsnt:Topic)").Value;
    // Each dispatch checks the same flag that decided whether its helper was created in
    // OpenStream.
    if (conParams.IsCamMDEnabled && string.Compare(input, "VideoSource/MotionAlarm", StringComparison.InvariantCultureIgnoreCase) == 0)
      _detectionHelper.ProcessDetectionData(str);
    if (conParams.IsIOProcessingOn && string.Compare(input, "Device/Trigger/DigitalInputs", StringComparison.InvariantCultureIgnoreCase) == 0)
      _ioHelper.ProcessAlarmInData(str);
  }

  protected override void ClearSources() {
    // Each helper exists only if its feature was enabled, so it is null-checked before being
    // freed.
    if (_detectionHelper != null)
      _detectionHelper.FreeResources();
    if (_ioHelper != null)
      _ioHelper.FreeResources();
    base.ClearSources();
  }
}
