using System;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using RegExAlsSearch = ResponseParser;

/// <summary>
/// Base for MJPEG cameras over HTTP with single-stream RTSP; the audio path matches the H.264 base.
/// </summary>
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
    // Camera-side motion detection is read once here; later changes to the parameters are not
    // seen.
    _doMotionDetection = conParams.IsCamMDEnabled;
  }

  protected override bool OpenStream(CancellationToken b)
  {
    base.OpenStream(b);
    // The motion client is keyed by "host:channel", so _ch must be set before Connect.
    _motionDetector = new MotionDetectionClient(OnMotionDetected, OnNoMotionDetected, Credentials2, string.Format("{0}:{1}", (object)host, (object)_ch));
    if (conParams.IsSoundOn)
      _RTSPCon = new RtspProcHTTPSingleStreamChannel(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
    else
      _RTSPCon = new RtspProcHTTPSingleStreamChannel(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
    return _RTSPCon.StartSession();
  }
  /// <summary>
  /// If StopSession throws, the field is still cleared before rethrowing, so the next terminate
  /// does not retry a broken session.
  /// </summary>
  protected override void ClearSources()
  {
    try
    {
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
    // Video bytes go to the sink unsplit; the flag is not used on this path.
    this.Sink.ProcessData(buffer, 0, buffer.Length);
  }

  private void onRawDataAudio(byte[] buffer, bool tochange)
  {
    if (buffer == null || buffer.Length == 0)
      return;
    // AudioConfig layout read here: a 4-byte length n, then n bytes of codec name, then the format
    // parameters as ASCII.
    int num = BitConverter.ToInt32(this._RTSPCon.StreamState.AudioConfig, 0);
    string str = System.Text.Encoding.UTF8.GetString(this._RTSPCon.StreamState.AudioConfig, 4, num).Trim();
    RawSoundFrame frame = (RawSoundFrame) null;
    // An unknown codec name leaves frame null, and that null is still published.
    if (string.Compare(str, Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString(), true) == 0)
    {
      string s = System.Text.Encoding.ASCII.GetString(this._RTSPCon.StreamState.AudioConfig, 4 + num, this._RTSPCon.StreamState.AudioConfig.Length - 4 - num);
      // "config" is hex ("1290" is 4752); missing length fields throw, while the bitrate below
      // falls back to 0.
      int num1 = int.Parse(RegExAlsSearch.GetFieldValue(s, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
      int sizeLength = int.Parse(RegExAlsSearch.GetFieldValue(s, "SizeLength", new char[] { '=' }, new char[] { ';' }));
      int indexLength = int.Parse(RegExAlsSearch.GetFieldValue(s, "IndexLength", new char[] { '=' }, new char[] { ';' }));
      int deltaLength = int.Parse(RegExAlsSearch.GetFieldValue(s, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
      int result = 0;
      int.TryParse(RegExAlsSearch.GetFieldValue(s, "bitrate", new char[] { '=' }, new char[] { ';' }), out result);
      frame = (RawSoundFrame) new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), num1, deltaLength, indexLength, sizeLength, result);
    }
    else if (string.Compare(str, Basic.Deprecated.EncodingFormats.G711.ToString(), true) == 0)
    {
      // G711 is gathered into fixed-size blocks; a null return means no full block yet.
      byte[] buff_1 = this._g711AudioBuffer.Decode(buffer);
      if (buff_1 == null)
        return;
      frame = (RawSoundFrame) new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buff_1));
    }
    else if (string.Compare(str, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
    {
      string s = System.Text.Encoding.ASCII.GetString(this._RTSPCon.StreamState.AudioConfig, 4 + num, this._RTSPCon.StreamState.AudioConfig.Length - 4 - num);
      // The parameter text is in kbit/s, so "32" gives 32000.
      frame = (RawSoundFrame) new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), int.Parse(s) * 1000, GBitOrder.Msb);
    }
    else if (string.Compare(str, Basic.Deprecated.EncodingFormats.AmrNb.ToString(), true) == 0)
      frame = (RawSoundFrame) new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
    FrameProviderBase3.PublishRawFrame((RawFrame) frame);
    this.PushSoundFrame(frame);
  }
}
