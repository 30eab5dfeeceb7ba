/*
 * Reads RTSP-interleaved RTP packets from one stream, splits them by channel and hands their
 * payloads to the callbacks held in a list of StreamSettings. ReceiveLoop keeps one byte buffer
 * and a read offset. When a header or body is cut off, it moves the unread tail to the front and
 * reads more. Each accepted packet is matched to a StreamSettings entry by payload type, checked
 * for sequence continuity, optionally given a header prefix, and delivered. Per-stream sequence
 * and frame-start state lives in those same entries. Between reads it periodically sends either an
 * RTCP receiver report or a GET_PARAMETER request, depending on session flags.
 */
using MideDor.DevCon.GallaDor.Basic.RTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
public class InterleavedRtpReceiver
{
  /// <summary>
  /// Upper bound for every read into the buffer. Compaction reads ask for at most MAX_BUFFER_SIZE
  /// minus the bytes already held, so buffered data never exceeds this. Because the two-byte length
  /// field caps a packet at 65535 bytes, a whole packet always fits once compacted.
  /// </summary>
  private const int MAX_BUFFER_SIZE = 102400;
  private Stream connectionStream;
  /// <summary>
  /// Written to only on the UDP branch of the periodic RTCP send. The GET_PARAMETER branch writes
  /// to connectionStream instead.
  /// </summary>
  private Stream rtcpStream;
  /// <summary>
  /// Shared with the caller: ReceiveLoop reads and updates SequenceOffset and IsEnabled on these
  /// entries, so their state persists across packets.
  /// </summary>
  private List<StreamSettings> streams;
  private RtspSessionState session;
  public InterleavedRtpReceiver(Stream connectionStream, Stream rtcpStream, List<StreamSettings> streams, RtspSessionState session)
  {
    this.connectionStream = connectionStream;
    this.rtcpStream = rtcpStream;
    this.streams = streams;
    this.session = session;
  }
  /// <summary>
  /// Blocks until the stream ends or a read fails, both of which throw. It returns normally only
  /// from the RTCP send path, when connectionStream is null.
  /// </summary>
  public void ReceiveLoop()
  {
    // Stays 0 until the first valid RTP packet arrives, so the prebuilt report carries 0 here. The
    // real SSRC is patched into the packet later, before each send.
    uint ssrc = 0u;
    // The reporter SSRC is a fixed constant plus the current second (0–59), so it differs between
    // runs started in different seconds.
    uint reporterSsrc = (uint)(-1034301696 + DateTime.Now.Second);
    // Four-byte prefix in the same layout the loop parses at the marker check: marker byte,
    // channel 1, then a big-endian length (0 << 8 | 52 = 52). The receiver report and SDES packet
    // are appended after it.
    byte[] rtcpPacket = new byte[]
    {
      36,
      1,
      0,
      52
    };
    byte[] receiverReport = ReceiverReport.BuildReceiverReport(reporterSsrc, ssrc, 0, 0, 0u, 0u, 0u, 0u);
    byte[] sdes = SdesPacket.BuildSdesPacket(reporterSsrc, 1, 10, System.Net.Dns.GetHostName());
    rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, receiverReport).ToArray<byte>();
    rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, sdes).ToArray<byte>();
    int? lastRtcpTime = null;
    int packetLength = 0;
    int offset = 0;
    ushort lastSequence = 0;
    // Allocated at twice MAX_BUFFER_SIZE, but reads never fill past MAX_BUFFER_SIZE.
    byte[] buffer = new byte[204800];
    ushort sequenceNumber = 0;
    bool isFirstPacket = true;
    uint lastTimestamp = 0u;
    int bytesRead;
    // A read returning 0 or less ends this loop, which leads to the throw after it.
    while ((bytesRead = this.connectionStream.Read(buffer, 0, MAX_BUFFER_SIZE)) > 0)
    {
      offset = 0;
      while (offset < bytesRead)
      {
        // Four bytes are needed both for an interleaved header (marker, channel, two length bytes)
        // and for the four-byte RTSP check. A shorter tail is moved to index 0 and topped up from
        // the stream.
        if (bytesRead - offset < 4)
        {
          int remaining = bytesRead - offset;
          Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
          offset = 0;
          bytesRead = remaining;
          int received = this.connectionStream.Read(buffer, bytesRead, MAX_BUFFER_SIZE - bytesRead);
          if (received <= 0)
          {
            throw new Exception("Ошибка чтения из сокета 1");
          }
          bytesRead += received;
          continue;
        }
        // The '$' byte marks an interleaved frame. The channel byte is looked up among the
        // configured streams, but the packet body is still consumed when no channel matches.
        if (buffer[offset] == 36)
        {
          offset++;
          byte pkgChanel = buffer[offset];
          bool channelKnown = false;
          foreach (StreamSettings settings in this.streams)
          {
            if (settings.ChannelId == pkgChanel)
            {
              channelKnown = true;
              break;
            }
          }
          // Big-endian 16-bit length. For example, bytes 0x01 and 0x2C give 256 + 44 = 300.
          packetLength = (int)buffer[offset + 1] << 8 | (int)buffer[offset + 2];
          offset += 3;
          // Keeps compacting and reading until the whole body is buffered. After compaction the
          // body starts at index 0, so offset is reset along with the data.
          while (bytesRead - offset < packetLength)
          {
            int remaining = bytesRead - offset;
            Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
            offset = 0;
            bytesRead = remaining;
            int received = this.connectionStream.Read(buffer, bytesRead, MAX_BUFFER_SIZE - bytesRead);
            if (received <= 0)
            {
              throw new Exception("Ошибка чтения из сокета 2");
            }
            bytesRead += received;
          }
          // Twelve bytes is the fixed RTP header size. Shorter packets and packets on unknown
          // channels are skipped by the offset advance below without touching any stream state.
          if (channelKnown && packetLength >= 12)
          {
            RtpPacket21 packet = new RtpPacket21(buffer, offset, packetLength);
            // Drops packets whose parsed payload would fall outside the bytes just framed, so the
            // copies below stay inside this packet.
            if (packet.PayloadLength < 0 || packet.PayloadOffset < offset || packet.PayloadOffset + packet.PayloadLength > offset + packetLength)
            {
              offset += packetLength;
              continue;
            }
            // Remembered for the RTCP report, so the report always names the most recent valid
            // packet's source.
            ssrc = packet.Ssrc;
            // In real-time mode the first packet carrying a new timestamp on the video payload
            // type gets its Marker forced on. A lastTimestamp of 0 counts as unset, so a packet
            // stamped 0 leaves it unset.
            if (this.session.IsRealTimeMode)
            {
              if (lastTimestamp == 0u)
              {
                lastTimestamp = packet.Timestamp;
              }
              else if (lastTimestamp != packet.Timestamp && this.session.VideoPayloadType == packet.PayloadType)
              {
                packet.Marker = true;
                lastTimestamp = packet.Timestamp;
              }
            }
            // Packets whose payload type matches no configured stream are dropped here, and no
            // sequence state is updated for them.
            bool payloadKnown = false;
            foreach (StreamSettings settings in this.streams)
            {
              if (settings.ExpectedPayloadType == packet.PayloadType)
              {
                payloadKnown = true;
                break;
              }
            }
            if (payloadKnown)
            {
              // The sequence baseline and frame-start flag come from the first entry with this
              // payload type, regardless of channel.
              sequenceNumber = packet.SequenceNumber;
              foreach (StreamSettings settings in this.streams)
              {
                if (settings.ExpectedPayloadType == packet.PayloadType)
                {
                  lastSequence = settings.SequenceOffset;
                  // IsEnabled is set only after a packet with Marker, so it means the previous
                  // packet on this stream ended a frame.
                  isFirstPacket = settings.IsEnabled;
                  break;
                }
              }
              // The ushort cast makes wraparound count as consecutive: last 65535 and new 0 gives
              // (ushort)(0 − 65535) = 1. A packet that starts a frame is accepted even after a
              // gap.
              if ((ushort)(sequenceNumber - lastSequence) == 1 || isFirstPacket)
              {
                foreach (StreamSettings settings in this.streams)
                {
                  if (settings.ExpectedPayloadType == packet.PayloadType)
                  {
                    byte[] frame = null;
                    // The prefix goes on every packet when PrependHeaderOnFirst is false, and only
                    // on frame-start packets when it is true.
                    if (settings.HeaderPrefix != null && ((settings.PrependHeaderOnFirst && isFirstPacket) || !settings.PrependHeaderOnFirst))
                    {
                      frame = new byte[packet.PayloadLength + settings.HeaderPrefix.Length];
                      Buffer.BlockCopy(settings.HeaderPrefix, 0, frame, 0, settings.HeaderPrefix.Length);
                      Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, frame, settings.HeaderPrefix.Length, packet.PayloadLength);
                    }
                    else
                    {
                      frame = new byte[packet.PayloadLength];
                      Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, frame, 0, packet.PayloadLength);
                    }
                    // The handler receives the payload together with the packet's Marker, which
                    // may have been forced on in real-time mode.
                    if (frame != null && frame.Length > 0 && settings.FrameReceived != null)
                    {
                      settings.FrameReceived(frame, packet.Marker);
                    }
                    if (packet.HasExtension)
                    {
                      // Extension data is passed on with no null check on RawDataReceived.
                      settings.RawDataReceived(packet.ExtensionData);
                    }
                    break;
                  }
                }
              }
              else
              {
                // On a sequence gap in mid-frame, the handler gets a null frame with the Marker
                // flag instead of data. Here the match needs both channel and payload type.
                foreach (StreamSettings settings in this.streams)
                {
                  if (settings.ChannelId == pkgChanel && settings.ExpectedPayloadType == packet.PayloadType)
                  {
                    if (settings.FrameReceived != null)
                    {
                      settings.FrameReceived(null, packet.Marker);
                    }
                    if (packet.HasExtension)
                    {
                      settings.RawDataReceived(packet.ExtensionData);
                    }
                    break;
                  }
                }
              }
              // Records this packet as the new baseline for the entry matching both channel and
              // payload type. Its flag is re-armed only when this packet carries Marker, so the
              // next packet is treated as a frame start.
              foreach (StreamSettings settings in this.streams)
              {
                if (settings.ChannelId == pkgChanel && settings.ExpectedPayloadType == packet.PayloadType)
                {
                  settings.SequenceOffset = sequenceNumber;
                  settings.IsEnabled = false;
                  if (packet.Marker)
                  {
                    settings.IsEnabled = true;
                  }
                  break;
                }
              }
            }
          }
          offset += packetLength;
        }
        else if (buffer[offset] == 82 && buffer[offset + 1] == 84 && buffer[offset + 2] == 83 && buffer[offset + 3] == 80)
        {
          int nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, offset, bytesRead - offset);
          if (nextPacket != -1)
          {
            offset = nextPacket;
          }
          else
          {
            // With remaining fixed at 0 the copy moves nothing, so the buffered bytes are dropped.
            // Each read refills from index 0 until a '$' byte appears. The loop leaves only by
            // break or by throwing on a failed read.
            bool found = false;
            while (true)
            {
              int remaining = 0;
              Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
              offset = 0;
              bytesRead = remaining;
              int received = this.connectionStream.Read(buffer, bytesRead, MAX_BUFFER_SIZE - bytesRead);
              if (received <= 0)
              {
                throw new Exception("Ошибка чтения из сокета 4");
              }
              bytesRead += received;
              nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, offset, bytesRead - offset);
              if (nextPacket != -1)
              {
                offset = nextPacket;
                found = true;
                break;
              }
            }
            if (!found)
            {
              throw new Exception("Ответ RTSP пришёл. Не найден следующий RTP-пакет.");
            }
          }
        }
        else
        {
          // Any other leading byte is treated as lost framing, and the scan skips ahead to the
          // next '$' byte in the same way.
          int nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, offset, bytesRead - offset);
          if (nextPacket != -1)
          {
            offset = nextPacket;
          }
          else
          {
            bool found = false;
            while (true)
            {
              int remaining = 0;
              Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
              offset = 0;
              bytesRead = remaining;
              int received = this.connectionStream.Read(buffer, bytesRead, MAX_BUFFER_SIZE - bytesRead);
              if (received <= 0)
              {
                throw new Exception("Ошибка чтения из сокета 5");
              }
              bytesRead += received;
              nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, offset, bytesRead - offset);
              if (nextPacket != -1)
              {
                offset = nextPacket;
                found = true;
                break;
              }
            }
            if (!found)
            {
              throw new Exception("Не найден следующий RTP-пакет.");
            }
          }
        }
      }
      // Checked only after the current read is fully parsed, so sends happen between reads. The
      // interval passed is ChannelIndex × 1000; for example, ChannelIndex 5 gives 5000.
      if (this.session.UseRtcp && IntervalTimer.HasTimedOut(ref lastRtcpTime, (double)(this.session.ChannelIndex * 1000), false))
      {
        // Patches the SSRC big-endian into bytes 8–11 and 40–43 of the prebuilt packet before
        // sending. For example, 0x11223344 becomes 0x11, 0x22, 0x33, 0x44.
        if (this.session.UseUdp)
        {
          rtcpPacket[8] = (byte)(ssrc >> 24);
          rtcpPacket[9] = (byte)((ssrc & 16711680u) >> 16);
          rtcpPacket[10] = (byte)((ssrc & 65280u) >> 8);
          rtcpPacket[11] = (byte)(ssrc & 255u);
          rtcpPacket[40] = (byte)(ssrc >> 24);
          rtcpPacket[41] = (byte)((ssrc & 16711680u) >> 16);
          rtcpPacket[42] = (byte)((ssrc & 65280u) >> 8);
          rtcpPacket[43] = (byte)(ssrc & 255u);
          // An authenticated session sends the packet as UTF-8 Base64 text; otherwise the raw
          // bytes are written.
          byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpPacket));
          try
          {
            if (this.connectionStream == null)
            {
              return;
            }
            if (this.session.IsAuthenticated)
            {
              this.rtcpStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
              this.rtcpStream.Write(rtcpPacket, 0, rtcpPacket.Length);
            }
          }
          catch (Exception ex)
          {
            // Send failures are logged and swallowed, so reception continues after a failed
            // report.
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
          }
        }
        else
        {
          // The arguments fill the placeholders in order. StreamIndex is post-incremented, so this
          // request uses the current value and the next one gets the following number.
          string s = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", new object[]
          {
            this.session.ServerVersion,
            this.session.StreamIndex++,
            this.session.CameraModel,
            this.session.SessionId
          });
          byte[] bytes2 = System.Text.Encoding.ASCII.GetBytes(s);
          try
          {
            if (this.connectionStream == null)
            {
              return;
            }
            this.connectionStream.Write(bytes2, 0, bytes2.Length);
          }
          catch (Exception ex2)
          {
            Logger.WriteExceptionInfo(ex2, "Ошибка при посылки данных камере по протоколу RTCP: \n");
          }
        }
      }
    }
    // The loop above exits only when a read returns 0 or less, so reaching this point always
    // throws.
    if (bytesRead <= 0)
    {
      throw new Exception("Ошибка чтения из сокета 3");
    }
  }
}
