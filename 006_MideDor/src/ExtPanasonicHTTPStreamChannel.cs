/*
 * Base for channels that receive H.264 video and optional audio over one RTSP session. OpenStream
 * runs the base open, creates a motion detection client for host:_ch and creates an
 * RtspProcHTTPChannel for host:_httpPort and Path2, so a subclass must set those values first.
 * IsSoundOn picks video only or video and audio. PlaybackLoop hands both data callbacks and the
 * cancellation token to the channel. Video buffers are split into NAL units for Frames, audio
 * buffers become sound frames typed by the format named in AudioConfig, and ClearSources stops and
 * drops the session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using RegExAlsSearch = ResponseParser;

public abstract class ExtPanasonicHTTPStreamChannel : H264StreamProvider2
{
  protected int _ch;
  // The port the session is opened on: the driver's web port, then the RTSP port it reads off the camera (used by
  // this base and CxmFormat3Driver).
  protected int _httpPort;
  protected RtspProcHTTPChannel _RTSPCon;
  protected MotionDetectionClient _motionDetector;
  protected G711Decoder _g711AudioBuffer = new G711Decoder(RawG711UFrame.Granularity());

  public ExtPanasonicHTTPStreamChannel(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool OpenStream(CancellationToken b)
  {
    base.OpenStream(b);
    _motionDetector = new MotionDetectionClient(OnMotionDetected, OnNoMotionDetected, Credentials2, string.Format("{0}:{1}", (object)host, (object)_ch));
    if (conParams.IsSoundOn)
      _RTSPCon = new RtspProcHTTPChannel(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, _httpPort, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
    else
      _RTSPCon = new RtspProcHTTPChannel(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, _httpPort, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
    return _RTSPCon.StartSession();
  }

  /// <summary>
  /// The default has no port to report; CxmFormat3Driver overrides it to ask the camera.
  /// </summary>
  protected virtual string onDataPortQuery() => (string) null;

  protected override void ClearSources()
  {
    try
    {
      // With no session this does nothing, so a second call is a no-op. The catch only rethrows,
      // so if StopSession throws, _RTSPCon stays set.
      if (_RTSPCon == null)
        return;
      _RTSPCon.StopSession();
      _RTSPCon = (RtspProcHTTPChannel) null;
    }
    catch (Exception)
    {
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
    // Splits the buffer on the H.264 start code bytes.
    List<byte[]> parts = ChunkAccumulator.SplitOnDelimiter(buffer, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
    if (parts.Count > 0)
    {
      // Only the last part carries the caller's tochange flag. For example, 3 parts are parsed as
      // false, false, tochange. startTicks is passed by reference so parsing can update it across
      // calls.
      for (int i = 0; i < parts.Count - 1; i++)
        Frames.ParseNalUnit(parts[i], 0, parts[i].Length, false, StreamId, ref startTicks);
      Frames.ParseNalUnit(parts[parts.Count - 1], 0, parts[parts.Count - 1].Length, tochange, StreamId, ref startTicks);
    }
  }

  private void onRawDataAudio(byte[] buffer, bool tochange)
  {
    if (buffer == null || buffer.Length == 0)
      return;
    // AudioConfig is read as a 4-byte length N in machine byte order, then N bytes of UTF-8 format
    // name, then the format's parameters as ASCII text up to the end. For N = 4, the name is bytes
    // 4 to 7 and the parameters start at byte 8.
    int formatNameLength = BitConverter.ToInt32(this._RTSPCon.StreamState.AudioConfig, 0);
    string formatName = System.Text.Encoding.UTF8.GetString(this._RTSPCon.StreamState.AudioConfig, 4, formatNameLength).Trim();
    RawSoundFrame frame = null;
    // Names are compared against the EncodingFormats names, ignoring case.
    if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString(), true) == 0)
    {
      string aacParameters = System.Text.Encoding.ASCII.GetString(this._RTSPCon.StreamState.AudioConfig, 4 + formatNameLength, this._RTSPCon.StreamState.AudioConfig.Length - 4 - formatNameLength);
      // Parameters are name=value pairs separated by ';'. config is read as hex. int.Parse throws
      // if config, SizeLength, IndexLength or IndexDeltaLength is absent or not a number, while
      // bitrate falls back to 0.
      int audioConfig = int.Parse(RegExAlsSearch.GetFieldValue(aacParameters, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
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
      // On null, nothing is published for this packet.
      if (decodedSamples == null)
        return;
      frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedSamples));
    }
    else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
    {
      string g726Kbps = System.Text.Encoding.ASCII.GetString(this._RTSPCon.StreamState.AudioConfig, 4 + formatNameLength, this._RTSPCon.StreamState.AudioConfig.Length - 4 - formatNameLength);
      // The parameter text is parsed as an integer and multiplied by 1000, so "32" gives 32000.
      frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), int.Parse(g726Kbps) * 1000, GBitOrder.Msb);
    }
    else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.AmrNb.ToString(), true) == 0)
      frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
    // The frame goes both to FrameProviderBase3.PublishRawFrame and to PushSoundFrame.
    FrameProviderBase3.PublishRawFrame((RawFrame) frame);
    this.PushSoundFrame(frame);
  }
}
