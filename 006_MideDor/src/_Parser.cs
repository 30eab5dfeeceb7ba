/*
 * Receives an RTSP-interleaved byte stream over TCP and routes its RTP payloads to subscriber
 * callbacks, and also opens the camera connection and turns the delivered payloads into video and
 * sound frames. RtpInterleavedReceiver reads blocks into one buffer and walks them. Each '$'
 * record carries a channel byte and a 16-bit length. Its RTP packet is handed to the
 * ChannelSubscriber whose channel and payload type match. Text replies or stray bytes are logged
 * and skipped, and a keepalive goes out after a read batch once the interval has passed.
 * RtpStreamBase connects over HTTP and falls back to TCP, then passes its three callbacks to the
 * connection's ReadInterleavedFrames.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Facade;
using Gardalor.Facade.ConfigInteraction;
using Gardalor.Frames.Image;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Event;
using Gardalor.Net.DataServer.ClientSide;
using Gardalor.Net.DataServer.Operations.SearchFrames;
using Gardalor.Config.Devices.Responding;
using Gardalor.RealTimeFrameProviding.PTZRequesting;
using Gardalor.RealTimeFrameProviding.PTZRequesting.Params;
using Gardalor.Config.Devices.Responding.Basic.Core;
using System.Linq;

using Gardalor.Config.Devices.Responding.Basic;
using Gardalor.Config.Devices.Responding.Basic._0xBase;
using Gardalor.Frames.Sound.G726;
using Gardalor.Frames.Sound.AMRNB;
using Basic.Deprecated;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using Gardalor.Net.DataServer.Operations;
using Gardalor.ConfigInteractionNC;
using Gardalor.Config.Devices;
using Gardalor.Frames.Sound.G711;

public class RtpInterleavedReceiver
{
  /// <summary>
  /// Every Read asks for at most this many bytes minus what is already buffered, so buffered data
  /// never goes past this offset even though the array is twice as large.
  /// </summary>
  private const int MAX_SIZE_RTP_PACKET = 102400;

    /// <summary>
    /// Incoming interleaved data is read from this stream, and its null check guards the keepalive
    /// sends.
    /// </summary>
    private Stream _stream_Text_Rw;

    /// <summary>
    /// Keepalive bytes (the RTCP packet or the GET_PARAMETER request) are written to this stream.
    /// </summary>
    private Stream _stream_Text_W;

    /// <summary>
    /// Shared subscriber list; the receiver writes lastSequenceNumber and sequenceReset back into
    /// the matching entry after each routed packet.
    /// </summary>
    private List<ChannelSubscriber> possibleFrames;

    private ReceiverSettings _gParams_J2000;


    // Конструктор
    public RtpInterleavedReceiver(Stream stream_Text_Rw, Stream stream_Text_W, List<ChannelSubscriber> possibleFrames,
        ReceiverSettings gParams_J2000)
    {
        this._stream_Text_Rw = stream_Text_Rw;
        this._stream_Text_W = stream_Text_W;
        this.possibleFrames = possibleFrames;

        this._gParams_J2000 = gParams_J2000;
    }

  // Метод приёма данных
  public void ReadInterleavedFrames()
  {
    // Holds the SSRC of the most recently routed packet and stays 0 until one arrives; it is
    // patched into the keepalive packet before each send.
    UInt32 ssrc = 0;
    int ssrcBase = -1034301696;
    DateTime startTime = DateTime.Now;
    // The current second (0–59) is added to the base, so localSsrc varies by start time only
    // within a range of 60 values.
    UInt32 localSsrc = (UInt32)(ssrcBase + startTime.Second);
    byte[] vsPacketOut = { 36, 1, 0, 0x34 };
    byte[] vsArray = RtcpPacketFactory.GeneratePacketRTPHeader(ssrc, localSsrc, 0, 0, 0, 0, 0, 0);
    byte[] vsArrayTextDesc = SdesPacketFactory.DescriptionPacket(ssrc, 1, 10, Dns.GetHostName());

    // The keepalive packet is assembled once from a fixed 4-byte prefix, an RTCP header and an
    // SDES description carrying the host name, and the same array is reused for every send.
    vsPacketOut = ByteArrayConcatenator.ConcatArrays(vsPacketOut, vsArray).ToArray();
    vsPacketOut = ByteArrayConcatenator.ConcatArrays(vsPacketOut, vsArrayTextDesc).ToArray();

    int nPos = 0;
    UInt16 sequenceNumber = 0;
    int nPacketLength = 0;

    var bufInTcp = new Byte[MAX_SIZE_RTP_PACKET * 2];


    UInt32 lastTimestamp = 0;
    int count;
    int? lastSendingRTCP = null;
    // Each outer Read refills from offset 0, discarding the previous batch; the loop ends only
    // when Read returns zero or less.
    while ((count = _stream_Text_Rw.Read(bufInTcp, 0, MAX_SIZE_RTP_PACKET)) > 0)
    {
      nPos = 0;

      while (nPos < count)
      {
        // Guarantees at least 4 unread bytes so the header and the "RTSP" check can index safely.
        // Example: count 100 and nPos 98 moves the 2 leftover bytes to offset 0, sets count to 2
        // and reads more after them.
        while (count - nPos < 4)
        {
          int nCountRest = count - nPos;

          System.Buffer.BlockCopy(bufInTcp, nPos, bufInTcp, 0, nCountRest);
          nPos = 0;
          count = nCountRest;

          int nCountReaded = _stream_Text_Rw.Read(bufInTcp, count, MAX_SIZE_RTP_PACKET - count);
          if (nCountReaded <= 0)
          {
            throw new Exception("Ошибка чтения из сокета 1");
          }
          count += nCountReaded;
        }

        if (bufInTcp[nPos] == '$')
        {
          nPos++;

          byte cmd= bufInTcp[nPos];
          bool bTransfer = false;
          // Only the channel is checked here; the length is parsed either way so an unwanted
          // packet can still be skipped.
          foreach (ChannelSubscriber pcf in possibleFrames)
          {
            if (pcf.frameType == cmd)
            {
              bTransfer = true;
              break;
            }
          }

          // The length is big-endian, so the bytes 0x01 0x2C give 300.
          nPacketLength = bufInTcp[nPos + 1] << 8 | bufInTcp[nPos + 2];
          nPos += 3;

          // Compacts and reads again in the same way until the whole payload is buffered; any
          // 16-bit length fits below MAX_SIZE_RTP_PACKET.
          while (count - nPos < nPacketLength)
          {
            int nCountRest = count - nPos;

            System.Buffer.BlockCopy(bufInTcp, nPos, bufInTcp, 0, nCountRest);
            nPos = 0;
            count = nCountRest;

            int nCountReaded = _stream_Text_Rw.Read(bufInTcp, count, MAX_SIZE_RTP_PACKET - count);
            if (nCountReaded <= 0)
            {
              throw new Exception("Ошибка чтения из сокета 2");
            }
            count += nCountReaded;
          }

          if (bTransfer)
          {
            var packet = new InterleavedPacket(bufInTcp, nPos, nPacketLength);
            ssrc = packet.Ssrc;

            // When a video-type packet carries a timestamp that differs from the last recorded
            // one, it is flagged as the start of a new frame. Timestamp changes on other payload
            // types do not move lastTimestamp, and a value of 0 counts as "not yet recorded".
            if (this._gParams_J2000.trackSequence)
            {
              if (lastTimestamp == 0)
                lastTimestamp = packet.Timestamp;
              else
              {
                if (lastTimestamp != packet.Timestamp)
                {
                  if (this._gParams_J2000.videoPayloadType == packet.PayloadType)
                  {
                    packet.IsNewFrame = true;
                    lastTimestamp = packet.Timestamp;
                  }
                }
              }
            }

            bool bContainType = false;
            foreach (ChannelSubscriber pcf in possibleFrames)
            {
              if (pcf.frameType==cmd && pcf.streamID== packet.PayloadType)
              {
                bContainType = true;
                break;
              }
            }

            // Packets on a known channel whose payload type matches no subscriber are dropped
            // without touching any sequence state.
            if (bContainType)
            {
              sequenceNumber = packet.SequenceNumber;

              UInt16 lastSequenceNumber=0;
              bool sequenceReset=true;
              foreach (ChannelSubscriber pcf in possibleFrames)
              {
                if (pcf.frameType == cmd && pcf.streamID == packet.PayloadType)
                {
                  lastSequenceNumber = pcf.lastSequenceNumber;
                  sequenceReset = pcf.sequenceReset;
                  break;
                }
              }

              // The difference is taken modulo 65536, so wraparound still counts as consecutive:
              // last 65535 and current 0 give (UInt16)(-65535) = 1.
              if ((UInt16)(sequenceNumber - lastSequenceNumber)==1 || sequenceReset)
              {
                foreach (ChannelSubscriber pcf in possibleFrames)
                {
                  if (pcf.frameType == cmd && pcf.streamID == packet.PayloadType)
                  {
                    // Если нужно пакет склеить
                    byte[] vsArrayNeo = null;
                    if (pcf.prefixBytes != null)
                    {
                      // The prefix goes in front of every payload when prefixOnReset is false, and
                      // only in front of packets accepted under sequenceReset when it is true.
                      // Example: a 4-byte prefix and a 100-byte payload give a 104-byte array.
                      if (pcf.prefixOnReset && sequenceReset || !pcf.prefixOnReset)
                      {
                        vsArrayNeo = new byte[packet.PayloadLength + pcf.prefixBytes.Length];
                        System.Buffer.BlockCopy(pcf.prefixBytes, 0, vsArrayNeo, 0, pcf.prefixBytes.Length);
                        System.Buffer.BlockCopy(packet.Data, packet.PayloadOffset, vsArrayNeo, pcf.prefixBytes.Length, packet.PayloadLength);
                      }
                      else
                      {
                        vsArrayNeo = new byte[packet.PayloadLength];
                        System.Buffer.BlockCopy(packet.Data, packet.PayloadOffset, vsArrayNeo, 0, packet.PayloadLength);
                      }
                    }
                    else
                    {
                      vsArrayNeo = new byte[packet.PayloadLength];
                      System.Buffer.BlockCopy(packet.Data, packet.PayloadOffset, vsArrayNeo, 0, packet.PayloadLength);
                    }

                    // Empty payloads are not delivered, but extension data is still passed on
                    // below.
                    if (vsArrayNeo != null && vsArrayNeo.Length > 0)
                    {
                      if (pcf.onData != null)
                      {
                        pcf.onData(vsArrayNeo, packet.IsNewFrame); // отправка
                      }
                    }

                    if (packet.HasExtension)
                    {
                      if (pcf.onExtension != null)
                      {
                        pcf.onExtension(packet.ExtensionData); // отправка
                      }
                    }

                    break;
                  }
                }
              }
              else
              {
                // On a sequence gap the subscriber gets null data with the new-frame flag, so it
                // can discard what it has gathered; extension data is still forwarded.
                foreach (ChannelSubscriber pcf in possibleFrames)
                {
                  if (pcf.frameType == cmd && pcf.streamID == packet.PayloadType)
                  {
                    if (pcf.onData != null)
                    {
                      pcf.onData(null, packet.IsNewFrame); // отправка
                    }
                    if (packet.HasExtension)
                    {
                      if (pcf.onExtension != null)
                      {
                        pcf.onExtension(packet.ExtensionData); // отправка
                      }
                    }
                    break;
                  }
                }
              }

              // State is saved for every matching packet, gap or not. A packet flagged as a new
              // frame sets sequenceReset, so the next packet on that subscriber is accepted
              // whatever its number.
              foreach (ChannelSubscriber pcf in possibleFrames)
              {
                if (pcf.frameType == cmd && pcf.streamID == packet.PayloadType)
                {
                  pcf.lastSequenceNumber = sequenceNumber;
                  pcf.sequenceReset = false;
                  if (packet.IsNewFrame)
                  {
                    pcf.sequenceReset = true;
                  }
                  break;
                }
              }
            }
          }

          nPos += nPacketLength;
        }
        else if (bufInTcp[nPos] == 'R' && bufInTcp[nPos + 1] == 'T'
          && bufInTcp[nPos + 2] == 'S' && bufInTcp[nPos + 3] == 'P')
        {
          // The bytes up to the next 0x24 byte are logged as the text reply, and parsing resumes
          // at that byte.
          int nNextIndexRTP_Packet = ByteSearch.IndexOf(bufInTcp,
                  new byte[] { 0x24 }, nPos,
                  count - nPos);

          if (nNextIndexRTP_Packet != -1)
          {
            ErrorLogger.Log(
                "Принят ответ на запрос OPTIONS." + Environment.NewLine +
                "Ответ: " + Encoding.UTF8.GetString(bufInTcp, nPos, nNextIndexRTP_Packet - nPos));

            nPos = nNextIndexRTP_Packet;
          }
          else
          {
            bool bFound = false;

            // When no 0x24 byte is buffered yet, leftover bytes are compacted and more are read
            // until it appears; reaching MAX_SIZE_RTP_PACKET first ends in the exception below.
            while (count < MAX_SIZE_RTP_PACKET)
            {
              int nCountRest = count - nPos;

              System.Buffer.BlockCopy(bufInTcp, nPos, bufInTcp, 0, nCountRest);
              nPos = 0;
              count = nCountRest;

              int nCountReaded = _stream_Text_Rw.Read(bufInTcp, count, MAX_SIZE_RTP_PACKET - count);
              if (nCountReaded <= 0)
              {
                throw new Exception("Ошибка чтения из сокета 4");
              }
              count += nCountReaded;

              nNextIndexRTP_Packet = ByteSearch.IndexOf(bufInTcp,
                  new byte[] { 0x24 }, nPos,
                  count - nPos);

              if (nNextIndexRTP_Packet != -1)
              {
                ErrorLogger.Log(
                "Принят ответ на запрос OPTIONS." + Environment.NewLine +
                "Ответ: " + Encoding.UTF8.GetString(bufInTcp, nPos, nNextIndexRTP_Packet - nPos));

                nPos = nNextIndexRTP_Packet;

                bFound = true;
                break;
              }
            }


            if (!bFound)
            {
              throw new Exception("Не найден следующий RTP-пакет.");
            }
          }
        }
        else
        {
          // Unrecognised bytes before the next 0x24 byte are logged and skipped; with no 0x24 byte
          // in the buffer the stream is treated as corrupt.
          int nNextIndexRTP_Packet = ByteSearch.IndexOf(bufInTcp,
                   new byte[] { 0x24 }, nPos,
                   count - nPos);

          if (nNextIndexRTP_Packet != -1)
          {
            ErrorLogger.Log("Перед rtp-пакетом пришли данные." + Environment.NewLine +
              "Данные: " + Encoding.ASCII.GetString(bufInTcp, nPos, nNextIndexRTP_Packet - nPos));
            nPos = nNextIndexRTP_Packet;
          }
          else
          {
            throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
          }
        }
      }

      // The keepalive is checked once per outer read batch, after the batch is fully parsed, not
      // once per packet; the interval setting is multiplied by 1000 before being passed to the
      // timer.
      if (this._gParams_J2000.keepAliveEnabled && IntervalTimer.GetSecondsPassed(ref lastSendingRTCP, this._gParams_J2000.keepAliveInterval * 1000, false))
      {
        if (this._gParams_J2000.sendRtcpKeepAlive)
        {
          // sendBytes refers to the same array as vsPacketOut, so the patched bytes persist. Bytes
          // 8–11 and 40–43 are overwritten with the current ssrc, most significant byte first.
          var sendBytes = vsPacketOut;
          sendBytes[8] = (byte)(ssrc >> 24);
          sendBytes[9] = (byte)((ssrc & 0xFF0000) >> 16);
          sendBytes[10] = (byte)((ssrc & 0xFF00) >> 8);
          sendBytes[11] = (byte)(ssrc & 0xFF);

          sendBytes[40] = (byte)(ssrc >> 24);
          sendBytes[41] = (byte)((ssrc & 0xFF0000) >> 16);
          sendBytes[42] = (byte)((ssrc & 0xFF00) >> 8);
          sendBytes[43] = (byte)(ssrc & 0xFF);

          // The Base64 form is built on every send but written only when useBase64 is set;
          // otherwise the raw bytes go out.
          byte[] vsOutPacket = Encoding.UTF8.GetBytes(Convert.ToBase64String(sendBytes));
          try
          {
            if (_stream_Text_Rw == null)
              return;
            if (this._gParams_J2000.useBase64)                
              _stream_Text_W.Write(vsOutPacket, 0, vsOutPacket.Length);
            else
              _stream_Text_W.Write(sendBytes, 0, sendBytes.Length);
          }
          catch (Exception exp)
          {
            ErrorLogger.LogException(exp, "Ошибка при посылки данных камере по протоколу RTCP: \n");
          }
        }
        else
        {
          // cSeq is post-incremented on the shared settings object, so each request uses the next
          // sequence number.
          string sGetParameter = String.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                   this._gParams_J2000.url,
                   this._gParams_J2000.cSeq++,
                   this._gParams_J2000.sessionId,
                   this._gParams_J2000.authorization);

          byte[] vsOutPacket = this._gParams_J2000.useBase64
            ? Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.ASCII.GetBytes(sGetParameter)))
            : Encoding.ASCII.GetBytes(sGetParameter);
          try
          {
            if (_stream_Text_Rw == null)
              return;
            // Only the part before the Authorization header is logged, so the credentials stay out
            // of the log.
            ErrorLogger.Log("Начинается отправление GET_PARAMETER." + Environment.NewLine + "Запрос: " +
              sGetParameter.Substring(0, sGetParameter.IndexOf("\r\nAuthorization:", StringComparison.Ordinal)));
            _stream_Text_W.Write(vsOutPacket, 0, vsOutPacket.Length);
          }
          catch (Exception exp)
          {
            ErrorLogger.LogException(exp, "Ошибка при посылки данных камере по протоколу RTCP: \n");
          }
        }
      }
    }

    // Control reaches here only after Read returned zero or less, so ending the stream always
    // surfaces as this exception; the null-stream checks above are the only plain returns.
    if (count <= 0)
    {
      throw new Exception("Ошибка чтения из сокета 3");
    }
  }

}  


/// <summary>
/// Converts interleaved RTP into frames for the StreamSourceBase pipeline; the protected flags are
/// handed to both connection types when they are built.
/// </summary>
public abstract class RtpStreamBase : StreamSourceBase
{

  protected bool trackSequence = false;
  protected RtspConnection activeConnection;
  protected bool sendRtcpKeepAlive= true;
  protected bool keepAliveEnabled= true;
  protected bool retainSession= true;

  /// <summary>
  /// Built with the G711U frame granularity and used only for PCMU audio.
  /// </summary>
  protected AudioFrameDecoder audioConverter = new AudioFrameDecoder(RawG711UFrame.Granularity());

  public RtpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }
  /// <summary>
  /// Sound on selects a video-and-audio session, otherwise video only. HTTP tunnelling is tried
  /// first, and only a false result from Connect falls back to plain TCP with the same parameters.
  /// </summary>
  protected override bool OpenConnection()
  {
    RtspStreamType streamType= RtspStreamType.None;

    if (this.conParams.IsSoundOn)
    {
      streamType = RtspStreamType.VideoAndAudio;
    }
    else
    {
      streamType = RtspStreamType.VideoOnly;
    }

    base.OpenConnection();

    bool bRet = false;

    this.activeConnection = new RtpOverHttpConnection(this.conParams.Login, this.conParams.Password, streamType,
          this.deviceHost, this.devicePort,
          this.streamUrl, this.conParams.IsNarrow, this.keepAliveEnabled, this.trackSequence, this.sendRtcpKeepAlive, this.retainSession,
          this.conParams.IsIpv6Enabled);
    bRet = this.activeConnection
          .Connect();

    if (!bRet)
    {
      ErrorLogger.Log("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");

      this.activeConnection = new RtpOverTcpConnection(this.conParams.Login, this.conParams.Password, streamType,
          this.deviceHost, this.devicePort,
          this.streamUrl, this.conParams.IsNarrow, this.keepAliveEnabled, this.trackSequence, this.sendRtcpKeepAlive, this.retainSession,
          this.conParams.IsIpv6Enabled);
      bRet = this.activeConnection
            .Connect();
    }

    return bRet;
  }
  /// <summary>
  /// The connection reference is cleared even when Disconnect throws, so a later open starts fresh,
  /// and the exception is then rethrown.
  /// </summary>
  protected override void CloseConnection()
  {
    try
    {

      if (this.activeConnection != null)
      {
        this.activeConnection.Disconnect();
        this.activeConnection = null;
      }

    }
    catch (Exception)
    {
      this.activeConnection = null;
      throw;
    }
  }
  /// <summary>
  /// Must run after a successful OpenConnection, since activeConnection is dereferenced without a
  /// null check.
  /// </summary>
  protected override void SubscribeFrames()
  {
    this.activeConnection.ReadInterleavedFrames(this.OnVideoData, this.OnAudioData, this.OnMetadataReceived);
  }

  protected virtual void OnVideoData(byte[] vsFrameData, bool toFlush)
  {
    if (vsFrameData == null || vsFrameData.Length == 0)
      return;


    // The payload is split on the H.264 frame start bytes. Every piece but the last is appended
    // without flushing, and only the last carries toFlush, so a frame is completed only after all
    // its pieces are in.
    List<byte[]> frameParts = FrameSplitter.Split(vsFrameData, StartCodeProvider.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
    if (frameParts.Count > 0)
    {
      for (int x = 0; x < frameParts.Count - 1; x++)
      {
        this.frameAssembler.AppendData(frameParts[x], 0, frameParts[x].Length, false,
            this.videoFormat,
            ref this.frameState);
      }

      this.frameAssembler.AppendData(frameParts[frameParts.Count - 1], 0,
          frameParts[frameParts.Count - 1].Length, toFlush,
          this.videoFormat,
           ref this.frameState
          );
    }
  }

  protected virtual void OnAudioData(byte[] vsFrameData, bool toFlush)
  {
    if (vsFrameData == null || vsFrameData.Length == 0)
      return;

    // FormatInfo starts with a 4-byte length read with BitConverter in machine byte order. The
    // codec name of that many UTF-8 bytes follows, and any remaining bytes hold codec parameters.
    int nNameLength = BitConverter.ToInt32(this.activeConnection
                        .AudioTrack.FormatInfo, 0);
    string sFormat = Encoding.UTF8.GetString(this.activeConnection
                        .AudioTrack.FormatInfo, 4, nNameLength).Trim();

    RawSoundFrame _rsf = null;

    if (String.Compare(sFormat, EncodingFormats.AAC.ToString(), true) == 0)
    {
      string sFmtp = Encoding.ASCII.GetString(this.activeConnection
                              .AudioTrack.FormatInfo, 4 + nNameLength
                              , this.activeConnection
                              .AudioTrack.FormatInfo.Length - 4 - nNameLength);


      // config is parsed as hex, so "config=1210" gives 0x1210 = 4624. SizeLength, IndexLength and
      // IndexDeltaLength use Int32.Parse and throw on non-numeric text, while bitrate uses
      // TryParse and falls back to 0.
      int nConfig = Int32.Parse(FmtpParser.GetValue(sFmtp, 
            "config", new char[] { '=' },
            new char[] { ';' }), NumberStyles.AllowHexSpecifier);
    int nSizeLength = Int32.Parse(FmtpParser.GetValue(sFmtp,
            "SizeLength", new char[] { '=' },
            new char[] { ';' }));
    int nIndexLength = Int32.Parse(FmtpParser.GetValue(sFmtp,
            "IndexLength", new char[] { '=' },
            new char[] { ';' }));
    int nIndexDeltaLength = Int32.Parse(FmtpParser.GetValue(sFmtp,
            "IndexDeltaLength", new char[] { '=' },
            new char[] { ';' }));

    int nBitrate = 0;
    Int32.TryParse(FmtpParser.GetValue(sFmtp,
            "bitrate", new char[] { '=' },
            new char[] { ';' }), out nBitrate);


    _rsf = new RawRTPAACFrame(
      ReferencedBytesFactory.CreateReferencedBytesFrom(vsFrameData),
      nConfig,
      nIndexDeltaLength,
      nIndexLength, nSizeLength,
      nBitrate);
    }
    else if (String.Compare(sFormat, EncodingFormats.PCMU.ToString(), true) == 0)
    {
      // A null result from the decoder drops this chunk without producing a frame.
      byte[] vsDecoded = this.audioConverter
        .Decode(vsFrameData);
      if (vsDecoded == null)
        return;
      _rsf = new RawG711UFrame(
  ReferencedBytesFactory.CreateReferencedBytesFrom(vsDecoded)
        );
    }
    else if (String.Compare(sFormat, EncodingFormats.G726.ToString(), true) == 0)
    {
      // For G726 the parameter bytes are read as a whole number that is multiplied by 1000, so
      // "32" gives a rate of 32000.
      string sSpeed = Encoding.ASCII.GetString(this.activeConnection
                              .AudioTrack.FormatInfo, 4 + nNameLength
                              , this.activeConnection
                              .AudioTrack.FormatInfo.Length - 4 - nNameLength);

      _rsf = new RawG726Frame(
        ReferencedBytesFactory.CreateReferencedBytesFrom(vsFrameData),
        Int32.Parse(sSpeed) * 1000, GBitOrder.Default);        
    }
    else if (String.Compare(sFormat, EncodingFormats.AMR.ToString(), true) == 0)
    {
      _rsf = new RawGSMAMRFrame(
        ReferencedBytesFactory.CreateReferencedBytesFrom(vsFrameData));
    }

    // The same frame object is added to AudioFrameSink and then passed to OnSoundFrame.
    AudioFrameSink.Add(_rsf);

    base.OnSoundFrame(_rsf);
  }
  protected virtual void OnMetadataReceived(byte[] vsDemandResponse)
  {
  }
}
