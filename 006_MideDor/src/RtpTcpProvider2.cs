/*
 * Delivers a camera stream over an RtpTcpConnection only. Connect derives the stream type from the
 * sound and motion-detection settings, builds the connection and returns its StartStreaming
 * result. Once RegisterCallbacks has attached the handlers, video packets go through the shared
 * depacketizer and FrameDecoder. Audio packets become sound frames according to the format header
 * the connection reports, and are then timestamped and published.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System.Globalization;

public abstract class RtpTcpProvider2 : RealTimeFrameProvider
{
  /// <summary>
  /// Passed with the four flags below into the RtpTcpConnection constructor at Connect time, so
  /// changes take effect only at the next Connect.
  /// </summary>
  protected bool UseTunnel = false;

  protected RtpTcpConnection RtpSession = null;

  protected bool KeepAliveEnabled = true;
  protected bool ReconnectEnabled = true;
  protected bool ResyncEnabled = true;
  protected bool RetryEnabled = true;

  /// <summary>
  /// Shared by every video packet; it is reset by Connect and by empty packets.
  /// </summary>
  protected FrameDepacketizer Depacketizer = new FrameDepacketizer();
  protected G711Decoder AudioCodec = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

  public RtpTcpProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool Connect()
  {
    // For example, sound on with motion detection enabled ends as VideoaAndAudioAndMetadata, while
    // sound off with it enabled gives VideoAndMetadata.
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

    this.Depacketizer.Reset();

    // There is no fallback here: if StartStreaming returns false, Connect returns false and
    // RtpSession still holds the unstarted connection.
    this.RtpSession = new RtpTcpConnection(this.conParams.Login, this.conParams.Password, transportType, Host, Port, Path,
      this.conParams.IsNarrow, this.ReconnectEnabled, this.UseTunnel, this.KeepAliveEnabled, this.ResyncEnabled, this.RetryEnabled, this.conParams.IsIpv6Enabled);

    return this.RtpSession.StartStreaming();
  }

  protected override void Disconnect()
  {
    // If StopStreaming fails, the field is still cleared before the exception is rethrown.
    try
    {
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
      // Null or empty input publishes nothing and clears the depacketizer state.
      this.Depacketizer.Reset();

      return;
    }

    // Проверяем фрейм на битость
    byte[] bytes = this.Depacketizer.ProcessPacket(binary, rtpHeaderHasMarkerBit);

    // Only a non-null ProcessPacket result is split on H.264 start codes. Empty pieces from the
    // split are skipped, and each decode may advance FrameIndex through the ref argument.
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

    // The first four bytes of the format info give the length of the UTF-8 format name that
    // follows. Any bytes after the name are the ASCII parameter text used by the AAC and G.726
    // branches.
    int jsonstrlen = BitConverter.ToInt32(this.RtpSession.AudioFormatInfo.RawData, 0);

    string jsonstrheader = System.Text.Encoding.UTF8.GetString(this.RtpSession.AudioFormatInfo.RawData, 4, jsonstrlen).Trim();

    RawSoundFrame soundFrame = null;

    if (0 == string.Compare(jsonstrheader, Basic.Deprecated.EncodingFormats.AAC.ToString(), true))
    {
      string configstr = System.Text.Encoding.ASCII.GetString(this.RtpSession.AudioFormatInfo.RawData, 4 + jsonstrlen, this.RtpSession.AudioFormatInfo.RawData.Length - 4 - jsonstrlen);

      // config is parsed as hexadecimal, while SizeLength, IndexLength and IndexDeltaLength are
      // parsed as decimal. A bitrate entry that TryParse rejects stays 0 instead of throwing.
      int config = int.Parse(ConfigParser.ExtractValue(configstr, "config", new char[] { '=' }, new char[] { ';' }),NumberStyles.AllowHexSpecifier);
      int sizelength = int.Parse(ConfigParser.ExtractValue(configstr, "SizeLength", new char[] { '=' }, new char[] { ';' }));
      int indexlength = int.Parse(ConfigParser.ExtractValue(configstr, "IndexLength", new char[] { '=' }, new char[] { ';' }));
      int indexdeltalength = int.Parse(ConfigParser.ExtractValue(configstr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
      int bitrate = 0;
      int.TryParse(ConfigParser.ExtractValue(configstr, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

      soundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(binary), config, indexdeltalength, indexlength, sizelength, bitrate);
    }
    else if (0 == string.Compare(jsonstrheader, Basic.Deprecated.EncodingFormats.PCM711U.ToString(), true))
    {
      // Decoded G.711 data is published as a RawG711UFrame; a null result skips the packet.
      byte[] data = this.AudioCodec.Decode(binary);
      if (data == null)
      {
        return;
      }
      soundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
    }
    else if (0 == string.Compare(jsonstrheader, Basic.Deprecated.EncodingFormats.PCM726.ToString(), true))
    {
      // For G.726 the parameter text is a single integer scaled by 1000, so 16 gives 16000, and
      // the bit order is MSB.
      string bitratestr = System.Text.Encoding.ASCII.GetString(this.RtpSession.AudioFormatInfo.RawData, 4 + jsonstrlen, this.RtpSession.AudioFormatInfo.RawData.Length - 4 - jsonstrlen);

      soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(binary), int.Parse(bitratestr) * 1000, GBitOrder.MSB);
    }
    else if (0 == string.Compare(jsonstrheader, Basic.Deprecated.EncodingFormats.AMS.ToString(), true))
    {
      // AMS maps to a GSM AMR frame over the raw packet. An A-law name has no branch in this class
      // and reaches the final else.
      soundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(binary));
    }
    else
    {
      // An unhandled format name means nothing is published for this packet.
      return;
    }

    // Reached only with a frame set by one of the branches above.
    FrameProviderBase2.SetTimestamp(soundFrame);

    this.PublishFrame(soundFrame);
  }

  protected virtual void OnEventData(byte[] json, bool rtpHeaderHasMarkerBit)
  {
  }

  protected virtual void OnControlData(byte[] dataBytes)
  {
  }

  protected override void RegisterCallbacks()
  {
    // Requires RtpSession from Connect; if called before it, this dereference throws.
    this.RtpSession.StartReceiving(this.OnVideoData, this.OnAudioData, this.OnEventData, this.OnControlData);
  }
}
