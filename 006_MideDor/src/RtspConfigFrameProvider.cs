/*
 * Streams a camera through an RtspConfigStreamReceiver, which receives fewer settings than the
 * other receivers. Connect resets the audio decoder and the depacketizer, derives the stream type
 * from the sound and motion-detection settings, and starts the receiver. After RegisterCallbacks,
 * video packets are reassembled, split at H.264 start codes and decoded. Audio is always decoded
 * as G.711 and published as RawG711UFrame without consulting any format info.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

public abstract class RtspConfigFrameProvider : RealTimeFrameProvider
{
  protected RtspConfigStreamReceiver RtpSession = null;

  /// <summary>
  /// The only behaviour flag here; it goes to the receiver constructor on Connect.
  /// </summary>
  protected bool ReconnectEnabled = true;

  protected FrameDepacketizer Depacketizer = new FrameDepacketizer();
  protected G711Decoder G711Codec = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
  public RtspConfigFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool Connect()
  {
    NetworkStreamType transportType = NetworkStreamType.None;
    if (this.conParams.IsSoundOn)
    {
      transportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio;
    }
    else
    {
      transportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoOnly;
    }

    if (this.conParams.IsCamMDEnabled)
    {
      if (transportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio)
      {
        transportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata;
      }
      else
      {
        transportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata;
      }
    }

    base.Connect();

    // Both are reset before each new receiver starts, so every session begins with freshly reset
    // decoders.
    this.G711Codec.Reset();
    this.Depacketizer.Reset();

    // Only the reconnect flag and the connection parameters are passed, and StartStreaming's
    // result is returned unchanged.
    this.RtpSession = new RtspConfigStreamReceiver(this.conParams.Login, this.conParams.Password, transportType, Host, Port, Path,
      this.conParams.IsNarrow, this.ReconnectEnabled, this.conParams.IsIpv6Enabled);

    return this.RtpSession.StartStreaming();
  }

  protected override void Disconnect()
  {
    try
    {
      // Clears the field even when StopStreaming throws, then rethrows.
      if (null != this.RtpSession)
      {
        this.RtpSession.StopStreaming();

        this.RtpSession = null;
      }
    }
    catch (Exception)
    {
      this.RtpSession = null;

      throw;
    }
  }

  protected virtual void OnVideoData(byte[] binary, bool rtpHeaderHasMarkerBit)
  {
    if (null == binary || 0 == binary.Length)
    {//Если в результате преобразования имеем пустой массив, расцениваем это как ошибку процедуры.
      // Empty input resets the depacketizer and stops.
      this.Depacketizer.Reset();

      return;
    }

    // Проверяем фрейм на битость
    byte[] bytes = this.Depacketizer.ProcessPacket(binary, rtpHeaderHasMarkerBit);

    // Non-null assembled bytes are split at H.264 start codes, and each non-empty piece is
    // decoded, advancing FrameIndex by reference.
    if (null != bytes)
    {
      List<byte[]> Frames = FrameDepacketizer.SplitFrames(bytes, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
      foreach (var fr in Frames)
      {
        if (null != fr && 0 != fr.Length)
        {
          FrameDecoder.DecodeFrame(fr, 0, fr.Length, this.StreamId, ref this.FrameIndex);
        }
      }
    }
  }
  protected virtual void OnAudioData(byte[] binary, bool rtpHeaderHasMarkerBit)
  {
    if (null == binary || 0 == binary.Length)
    {//Если в результате преобразования имеем пустой массив, расцениваем это как ошибку процедуры.
      return;
    }

    // Every non-empty audio packet is treated as G.711; when Decode returns null, nothing is
    // timestamped or published.
    byte[] data = this.G711Codec.Decode(binary);
    if (data != null)
    {
      RawG711UFrame soundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(data));

      FrameProviderBase2.SetTimestamp(soundFrame);

      this.PublishFrame(soundFrame);
    }
  }

  protected virtual void OnEventData(byte[] json, bool rtpHeaderHasMarkerBit)
  {
  }

  protected virtual void OnControlData(byte[] dataBytes)
  {
  }

  protected override void RegisterCallbacks()
  {
    // Needs the receiver created by Connect.
    this.RtpSession.StartReceiving(this.OnVideoData, this.OnAudioData, this.OnEventData, this.OnControlData);
  }
}
