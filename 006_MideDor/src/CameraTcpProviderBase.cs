/*
 * Streams video and audio from a camera over a single RTP-over-TCP session. InitializeSession
 * turns any exception from creating or connecting the session into a logged false result, and
 * BeginStreaming registers three callbacks that the session calls: video is cut at H.264 start
 * codes and dispatched, audio is wrapped as a raw sound frame of the codec named in the audio
 * channel's format data and pushed, and control data is ignored. InitializeSession must set the
 * session field before BeginStreaming or the audio callback run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using RTP = MideDor.DevCon.CNB.Basic.RTP;

public abstract class CameraTcpProviderBase : H264FrameSource
{
  protected Boolean interleavedEnabled;
  protected CameraStreamSession session;
  protected Boolean rtcpEnabled = true;
  protected Boolean keepAliveEnabled = true;
  protected Boolean tunnelEnabled = true;
  protected Boolean multicastEnabled = true;
  protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

  public CameraTcpProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  protected override Boolean InitializeSession()
  {
    // Sound on requests video and audio; otherwise video only, so the initial None never reaches
    // the session.
    RTP.Core.RtspStreamType vi = RTP.Core.RtspStreamType.None;
    if (conParams.IsSoundOn) vi = RTP.Core.RtspStreamType.VideoAndAudio;
    else vi = RTP.Core.RtspStreamType.VideoOnly;
    base.InitializeSession();
    try
    {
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

      return session.Connect();
    }
    catch (Exception ex)
    {
      // The exception text goes to the log and the caller sees only false.
      Logger.Write(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
      return false;
    }
  }

  protected override void Disconnect()
  {
    try
    {
      if (session != null)
      {
        // If Close throws, the exception is rethrown and the field keeps the session, unlike the
        // path where Close returns.
        session.Close();
        session = null;
      }
    }
    catch (Exception)
    {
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
      // Only the last piece carries the session's frame-end flag; earlier pieces are dispatched
      // with false, so two pieces with a true flag give false then true.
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

    // Layout read here: a 4-byte name length, the codec name, then key=value; parameter text to
    // the end of the buffer. A length field larger than the buffer makes GetString throw.
    Int32 headerSize = BitConverter.ToInt32(session.AudioChannel.FormatData, 0);
    String typ = Encoding.UTF8.GetString(session.AudioChannel.FormatData, 4, headerSize).Trim();
    RawSoundFrame raw = null;
    if (String.Compare(typ, EncodingFormats.RTPAAC.ToString(), true) == 0)
    {
      String header = Encoding.ASCII.GetString(session.AudioChannel.FormatData, 4 + headerSize, session.AudioChannel.FormatData.Length - 4 - headerSize);
      Int32 config = Int32.Parse(ConfigParser.ExtractValue(header, "config", new Char[] { '=' }, new Char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
      Int32 sizeLength = Int32.Parse(ConfigParser.ExtractValue(header, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));
      Int32 indexLength = Int32.Parse(ConfigParser.ExtractValue(header, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));
      Int32 indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(header, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));
      Int32 bitrate = 0;
      // TryParse sets bitrate to 0 on failure, so it is the one optional field; the other three
      // use Parse and throw if absent or malformed.
      Int32.TryParse(ConfigParser.ExtractValue(header, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out bitrate);
      raw = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
    }
    else if (String.Compare(typ, EncodingFormats.G711U.ToString(), true) == 0)
    {
      Byte[] pcmas = g711Decoder.Decode(data);
      // A null from the decoder drops this packet without pushing anything.
      if (pcmas == null)
        return;

      raw = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcmas));
    }
    else if (String.Compare(typ, EncodingFormats.G726.ToString(), true) == 0)
    {
      String header = Encoding.ASCII.GetString(session.AudioChannel.FormatData, 4 + headerSize, session.AudioChannel.FormatData.Length - 4 - headerSize);
      raw = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), Int32.Parse(header) * 1000, GBitOrder.b0);
    }
    else if (String.Compare(typ, EncodingFormats.GSM_AMR.ToString(), true) == 0)
    {
      raw = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
    }

    if (raw == null)
      return;

    // The frame is prepared before it is pushed to the base provider.
    FrameProviderBase2.PrepareFrame(raw);
    base.PushSoundFrame(raw);
  }

  protected virtual void OnControlData(Byte[] data)
  {
  }
}
