/*
 * Abstract camera stream that receives a combined media stream and feeds its video to a frame
 * decoder. OpenStream optionally enables camera motion detection, then connects a receiver asking
 * for video only or video with audio, depending on the sound flag. PlaybackLoop needs the receiver
 * OpenStream created. It builds a decoder whose frames go to PushFrame and starts receiving,
 * passing video chunks to the decoder with the NAL validator and motion chunks to the motion mask.
 * Audio and extra chunks are ignored.
 */
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Vidigi.Basic.Video;
using System;
using System.Threading;
using System.Windows;

public abstract class VideoStreamSessionBase : CameraStreamBase {
  private readonly VideoCodec2 NalValidator;
  private VideoStreamDecoder FrameSource;
  protected VdgStreamReceiver MediaStream;
  protected MotionDetector2 MotionDetection;
  private bool IsMotionDetectionReady;
  public VideoStreamSessionBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    // The "usenalunitvalidation" additional parameter defaults to false and sets how the H264
    // codec validates NAL units.
    bool useNalValidation = GetAdditionalParam("usenalunitvalidation", false);
    NalValidator = new H264VideoCodec(useNalValidation);
  }
  protected override bool OpenStream(CancellationToken token) {
    if (conParams.IsCamMDEnabled) {
      MotionDetection = new MotionDetector2(Credentials, ipAddress, 
        port, new Action<Rect[]>(OnMotionDetected), new Action(OnNoMotionDetected));
      // Records whether enabling succeeded, and OnMotionData drops motion chunks when it did not.
      IsMotionDetectionReady = MotionDetection.EnableMotionDetection();
    }
    if (conParams.IsSoundOn) {
      MediaStream = new VdgStreamReceiver(Credentials, ipAddress,
        port, auxiliaryLabel, conParams.IsNarrow, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoAndAudio, new byte[] { 1, 3, 2 });
    } else {
      MediaStream = new VdgStreamReceiver(Credentials, ipAddress,
        port, auxiliaryLabel, conParams.IsNarrow, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
    }
    return MediaStream.Connect();
  }
  /// <summary>
  /// The receiver reference is cleared whether or not Cancel throws, and any exception is rethrown
  /// to the caller.
  /// </summary>
  protected override void ClearSources() {
    try {
      if (MediaStream != null) {
        MediaStream.Cancel();
        MediaStream = null;
      }
    } catch (Exception) {
      MediaStream = null;
      throw;
    }
  }
  protected override void PlaybackLoop(CancellationToken token) {
    // A fresh decoder is made on each playback run, and PushFrame is attached to that new
    // instance.
    FrameSource = new VideoStreamDecoder(memoryManager);
    FrameSource.FrameReceived += PushFrame;
    MediaStream.StartReceiving(OnVideoData, OnAudioData, OnExtraData, OnMotionData, token);
  }
  private void OnVideoData(byte[] chunk) {
    FrameSource.Submit(chunk, true, NalValidator);
  }
  private void OnAudioData(byte[] chunk) {
  }
  private void OnExtraData(byte[] chunk) {
  }
  private void OnMotionData(byte[] chunk) {
    // MotionDetection exists only if IsCamMDEnabled was true when OpenStream ran, and that
    // condition is checked again here before it is used.
    if (!conParams.IsCamMDEnabled || !IsMotionDetectionReady)
      return;
    MotionDetection.ApplyMotionMask(new ShortHeader(chunk, 0, chunk.Length));
  }
}
