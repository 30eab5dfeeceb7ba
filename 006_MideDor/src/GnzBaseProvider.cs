/*
 * MJPEG-derived provider that pulls video and optional audio from a single RTSP session. The
 * constructor copies IsCamMDEnabled into _doMotionDetection. OpenStream runs the base open,
 * creates a motion detection client for host:_ch and an RtspProcHTTPSingleStreamChannel for
 * host:port and Path2, chooses video only or video and audio by IsSoundOn, and returns whether the
 * session started. PlaybackLoop passes the two callbacks and the token to the channel. Video
 * buffers go unchanged to Sink.ProcessData, audio buffers become sound frames by the format named
 * in AudioConfig, and ClearSources ends the session.
 */
using System;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using RegExAlsSearch = ResponseParser;

public abstract class GnzBaseProvider : MjpegStreamProvider6
{
  protected RtspProcHTTPSingleStreamChannel _RTSPCon;
  protected MotionDetectionClient _motionDetector;
  protected int _ch;
  // The camera's web port, which the driver keeps before it reads the RTSP port into port (used by
  // GnzStreamProvider).
  protected int httpPort;
  protected bool _doMotionDetection;
  protected G711Decoder _g711AudioBuffer = new G711Decoder(RawG711UFrame.Granularity());

  public GnzBaseProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    _doMotionDetection = conParams.IsCamMDEnabled;
  }

  protected override bool OpenStream(CancellationToken b)
  {
    base.OpenStream(b);
    _motionDetector = new MotionDetectionClient(OnMotionDetected, OnNoMotionDetected, Credentials2, string.Format("{0}:{1}", (object)host, (object)_ch));
    if (conParams.IsSoundOn)
      _RTSPCon = new RtspProcHTTPSingleStreamChannel(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
    else
      _RTSPCon = new RtspProcHTTPSingleStreamChannel(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
    return _RTSPCon.StartSession();
  }
  protected override void ClearSources()
  {
    try
    {
      // Unlike ExtPanasonicHTTPStreamChannel, the field is cleared even when StopSession throws,
      // so a later call does not try to stop the same session again.
      if (_RTSPCon != null)
      {
        _RTSPCon.StopSession();
        _RTSPCon = null;
      }
    }
    catch (Exception)
    {
      _RTSPCon = null;
      throw;
    }
  }

  protected override void PlaybackLoop(CancellationToken b)
  {
    this._RTSPCon.StartReceiving(new Action<byte[], bool>(this.onRawDataVideo), new Action<byte[], bool>(this.onRawDataAudio), b);
  }

  private void onRawDataVideo(byte[] buffer, bool tochange)
  {
    if (buffer == null || buffer.Length == 0)
      return;
    // No start-code splitting here; the Sink receives each buffer whole.
    this.Sink.ProcessData(buffer, 0, buffer.Length);
  }

  private void onRawDataAudio(byte[] buffer, bool tochange)
  {
    if (buffer == null || buffer.Length == 0)
      return;
    // Same AudioConfig layout as the other channel: a 4-byte name length N, then N bytes of UTF-8
    // name, then parameter text to the end.
    int formatNameLength = BitConverter.ToInt32(this._RTSPCon.StreamState.AudioConfig, 0);
    string formatName = System.Text.Encoding.UTF8.GetString(this._RTSPCon.StreamState.AudioConfig, 4, formatNameLength).Trim();
    RawSoundFrame frame = null;
    if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString(), true) == 0)
    {
      string aacParameters = System.Text.Encoding.ASCII.GetString(this._RTSPCon.StreamState.AudioConfig, 4 + formatNameLength, this._RTSPCon.StreamState.AudioConfig.Length - 4 - formatNameLength);
      // config is read as hex. The three length fields are required and int.Parse throws if any is
      // missing; bitrate is optional and stays 0.
      int audioConfig = int.Parse(RegExAlsSearch.GetFieldValue(aacParameters, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
      int sizeLength = int.Parse(RegExAlsSearch.GetFieldValue(aacParameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
      int indexLength = int.Parse(RegExAlsSearch.GetFieldValue(aacParameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
      int deltaLength = int.Parse(RegExAlsSearch.GetFieldValue(aacParameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
      int bitrate = 0;
      int.TryParse(RegExAlsSearch.GetFieldValue(aacParameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
      frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), audioConfig, deltaLength, indexLength, sizeLength, bitrate);
    }
    else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G711.ToString(), true) == 0)
    {
      byte[] decodedSamples = this._g711AudioBuffer.Decode(buffer);
      // No decoded samples means no frame.
      if (decodedSamples == null)
        return;
      frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedSamples));
    }
    else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
    {
      string g726Kbps = System.Text.Encoding.ASCII.GetString(this._RTSPCon.StreamState.AudioConfig, 4 + formatNameLength, this._RTSPCon.StreamState.AudioConfig.Length - 4 - formatNameLength);
      // The rate text is multiplied by 1000, so "24" becomes 24000.
      frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), int.Parse(g726Kbps) * 1000, GBitOrder.Msb);
    }
    else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.AmrNb.ToString(), true) == 0)
      frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
    // The frame is both published and pushed to the sound path.
    FrameProviderBase3.PublishRawFrame((RawFrame) frame);
    this.PushSoundFrame(frame);
  }
}
