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
  /// <summary>
  /// The NAL validation setting is read once at construction. Changing it takes effect only for a
  /// new session.
  /// </summary>
  public VideoStreamSessionBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    bool useNalValidation = GetBoolSetting("usenalunitvalidation", false);
    NalValidator = new NalUnitValidator(useNalValidation);
  }
  protected override bool OpenStream(CancellationToken token) {
    // Motion detection starts before the video stream. If Start fails, IsMotionDetectionReady
    // stays false and motion data is ignored.
    if (conParams.IsCamMDEnabled) {
      MotionDetection = new MotionDetector2(Credentials, ServerAddress, 
        Port, new Action<Rect[]>(OnMotionDetected), new Action(OnMotionStopped));
      IsMotionDetectionReady = MotionDetection.Start();
    }
    if (conParams.IsSoundOn) {
      MediaStream = new VdgStreamReceiver(Credentials, ServerAddress,
        Port, StreamUrl, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] { 1, 3, 2 });
    } else {
      MediaStream = new VdgStreamReceiver(Credentials, ServerAddress,
        Port, StreamUrl, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
    }
    // The sound flag only picks the stream type. The connect result alone decides whether startup
    // succeeded.
    return MediaStream.Connect();
  }
  protected override void ClearSources() {
    try {
      if (MediaStream != null) {
        MediaStream.Disconnect();
        MediaStream = null;
      }
    } catch (Exception) {
      // The reference is dropped even if Disconnect fails, so a later stop does not try the same
      // receiver again.
      MediaStream = null;
      throw;
    }
  }
  protected override void PlaybackLoop(CancellationToken token) {
    // The frame source must exist before StartReceiving, because video callbacks call it.
    FrameSource = new VideoStreamDecoder(MemoryManager);
    FrameSource.FrameReceived += new Action<RawVideoFrame>(OnVideoFrame);
    MediaStream.StartReceiving(OnVideoData, OnAudioData, OnExtraData, OnMotionData, token);
  }
  private void OnVideoData(ByteDataChunk chunk) {
    FrameSource.Submit(chunk, true, NalValidator);
  }
  private void OnAudioData(ByteDataChunk chunk) {
  }
  private void OnExtraData(ByteDataChunk chunk) {
  }
  private void OnMotionData(ByteDataChunk chunk) {
    // Motion chunks are dropped when camera motion detection is off or its start failed.
    if (!conParams.IsCamMDEnabled || !IsMotionDetectionReady)
      return;
    MotionDetection.ApplyMotionMask(new ShortHeader(chunk.Buffer, chunk.BeginOffset, chunk.Length));
  }
}
