/*
 * Opens an RTSP stream from a camera over an RTP-over-HTTP session and, when that Connect returns
 * false, over an RTP-over-TCP session built from the same arguments. BeginStreaming then gives the
 * session three callbacks: video buffers are cut at H.264 start codes and dispatched, and audio
 * buffers become raw sound frames picked by the codec name in the audio channel's format data.
 * InitializeSession must run first, since Start and the audio callback read the session field it
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using RTP = MideDor.DevCon.CNB.Basic.RTP;

public abstract class CameraProviderWithFallback : H264FrameSource
{
  protected Boolean interleavedEnabled;
  protected CameraStreamSession session;
  protected Boolean rtcpEnabled = true;
  protected Boolean keepAliveEnabled = true;
  protected Boolean tunnelEnabled = true;
  protected Boolean multicastEnabled = true;
  protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

  public CameraProviderWithFallback(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  protected override Boolean InitializeSession()
  {
    // The None value is always replaced: sound on requests video and audio, otherwise video only.
    RTP.Core.RtspStreamType vi = RTP.Core.RtspStreamType.None;
    if (conParams.IsSoundOn) vi = RTP.Core.RtspStreamType.VideoAndAudio;
    else vi = RTP.Core.RtspStreamType.VideoOnly;
    base.InitializeSession();
    Boolean rv = false;
    session = new RtpOverHttpSession(
      conParams.Login,
      conParams.Password,
      vi,
      Host,
      Port,
      Path,
      conParams.IsNarrow,
      keepAliveEnabled,
      interleavedEnabled,
      rtcpEnabled,
      multicastEnabled,
      tunnelEnabled,
      conParams.IsIpv6Enabled);
    // Only a false result triggers the fallback; an exception from Connect is not caught here and
    // leaves the method.
    rv = session.Connect();
    if (!rv)
    {
      Logger.Write("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
      session = new RtpOverTcpSession3(
      conParams.Login,
      conParams.Password,
      vi,
      Host,
      Port,
      Path,
      conParams.IsNarrow,
      keepAliveEnabled,
      interleavedEnabled,
      rtcpEnabled,
      multicastEnabled,
      tunnelEnabled,
      conParams.IsIpv6Enabled);
      rv = session.Connect();
    }
    return rv;
  }

  protected override void Disconnect()
  {
    try
    {
      if (session != null)
      {
        session.Close();
        session = null;
      }
    }
    catch (Exception)
    {
      // Clearing the field before rethrowing means a later Disconnect does not call Close again on
      // the failed session.
      session = null;
      throw;
    }
  }

  protected override void BeginStreaming()
  {
    session.Start(
            OnVideoData,//Video
            OnSoundData,//Audio
            OnControlData);
  }

  protected virtual void OnVideoData(Byte[] data, Boolean isFrameEnd)
  {
    if (data == null || data.Length == 0)
      return;

    List<Byte[]> rtp = FrameAssembler5.SplitFrames(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

    if (rtp.Count > 0)
    {
      // All pieces but the last go out with isFrameEnd false, so the session's end flag lands only
      // on the final piece: three pieces with true give false, false, true.
      for (Int32 k = 0; k < rtp.Count - 1; k++)
      {
        FrameDispatcher3.Dispatch(rtp[k], 0, rtp[k].Length, false, StreamId, ref FrameIndex);
      }

      FrameDispatcher3.Dispatch(rtp[rtp.Count - 1], 0, rtp[rtp.Count - 1].Length, isFrameEnd, StreamId, ref FrameIndex);
    }
  }

  /// <summary>
  /// Вызывается, когда от камеры приходит аудиokадр
  /// </summary>
  protected virtual void OnSoundData(Byte[] data, Boolean isFrameEnd)
  {
    if (data == null || data.Length == 0)
      return;

    // Format data holds a 4-byte length in machine byte order, then that many bytes of codec name,
    // then parameter text to the end; a length of 6 puts the name at bytes 4 to 9.
    Int32 headerSize = BitConverter.ToInt32(session.AudioChannel.FormatData, 0);
    String typ = Encoding.UTF8.GetString(session.AudioChannel.FormatData, 4, headerSize).Trim();
    RawSoundFrame raw = null;
    // Names compare case-insensitively; a name matching none of the four branches leaves raw null
    // and the packet is dropped below.
    if (String.Compare(typ, EncodingFormats.RTPAAC.ToString(), true) == 0)
    {
      String header = Encoding.ASCII.GetString(session.AudioChannel.FormatData, 4 + headerSize, session.AudioChannel.FormatData.Length - 4 - headerSize);
      // config is read as hex and the three length fields as decimal, so a missing or malformed
      // one throws out of the callback; bitrate alone is optional and stays 0 if it cannot be
      // parsed.
      Int32 config = Int32.Parse(ConfigParser.ExtractValue(header, "config", new Char[] { '=' }, new Char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
      Int32 sizeLength = Int32.Parse(ConfigParser.ExtractValue(header, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));
      Int32 indexLength = Int32.Parse(ConfigParser.ExtractValue(header, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));
      Int32 indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(header, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));
      Int32 bitrate = 0;
      Int32.TryParse(ConfigParser.ExtractValue(header, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out bitrate);
      raw = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
    }
    else if (String.Compare(typ, EncodingFormats.G711U.ToString(), true) == 0)
    {
      Byte[] pcmas = g711Decoder.Decode(data);
      if (pcmas == null)
        return;

      raw = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcmas));
    }
    else if (String.Compare(typ, EncodingFormats.G726.ToString(), true) == 0)
    {
      String header = Encoding.ASCII.GetString(session.AudioChannel.FormatData, 4 + headerSize, session.AudioChannel.FormatData.Length - 4 - headerSize);
      // The whole parameter text must be one integer, which is scaled by 1000; text of 32 gives
      // 32000.
      raw = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), Int32.Parse(header) * 1000, GBitOrder.b0);
    }
    else if (String.Compare(typ, EncodingFormats.GSM_AMR.ToString(), true) == 0)
    {
      raw = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
    }

    if (raw == null)
      return;

    FrameProviderBase2.PrepareFrame(raw);
    base.PushSoundFrame(raw);
  }

  protected virtual void OnControlData(Byte[] data)
  {
  }
}
