using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
// Joined: its channel record (a hidden name) = the built PendingFrameRecord, which RtspReceiver3 hands it
// (Size = Timestamp, the payload type or extension profile matched; SequenceNumber = Sequence; IsPending = IsActive;
// Payload = Data; IsReliable = IsKeyFrame); the packet's extension bytes (a hidden name) = RtpPacket20.ExtensionData.
using InterleavedChannelEntry = PendingFrameRecord;

/// <summary>
/// Splits a TCP interleaved media stream into framed packets and passes each payload to the
/// matching entry in the channel list.
/// </summary>
public class InterleavedStreamReader2 {
  const int BufferSize = 1024 * 100;

  readonly Stream _stream;
  List<InterleavedChannelEntry> _channels;
  Action<byte[]> _dataHandler;

  public InterleavedStreamReader2(Stream stream
                              , List<InterleavedChannelEntry> channels) {
    _stream = stream;
    _channels = channels;
  }

  public void ReadFrames(CancellationToken token) {
    int sizeOfRequest = 0;
    int pos = 0;
    bool contain;
    ushort currentSeqNumber = 0;
    // The buffer is twice BufferSize, but reads only ever fill up to BufferSize, so a frame larger
    // than what is left of BufferSize after compaction cannot be fully buffered.
    byte[] recData = new byte[BufferSize * 2];
    ushort lastSeqNumber = 0;
    bool  firstPacket = true;
    int bytesRead;
    while ((bytesRead = _stream.Read(recData, 0, BufferSize)) > 0 && !token.IsCancellationRequested) {
      pos = 0;
      while (pos < bytesRead) {
        // Fewer than 4 bytes left means the frame header is split across reads; the tail moves to
        // the front and more data is appended before parsing resumes.
        if (bytesRead - pos < 4) {
          int tail = bytesRead - pos;
          Buffer.BlockCopy(recData, pos, recData, 0, tail);
          pos = 0;
          bytesRead = tail;
          int moreBytes = _stream.Read(recData, bytesRead, BufferSize - bytesRead);
          if (moreBytes <= 0) throw new Exception("Ошибка чтения из сокета 1");
          bytesRead += moreBytes;
          continue;
        }
        // Every frame must begin with 0x24; anything else means framing was lost and the method
        // throws rather than resynchronising.
        if (recData[pos] == 0x24) {
          pos++;
          byte currentChannel = recData[pos];
          contain = false;
          foreach(InterleavedChannelEntry camChannel in _channels) {
            if (camChannel.Channel == currentChannel) {
              contain = true;
              break;
            }
          }

          // Length is big-endian: bytes 0x01 0x2C give 300 payload bytes after the 4-byte header.
          sizeOfRequest = recData[pos + 1] << 8 | recData[pos + 2];
          pos += 3;

          // Keeps compacting and reading until the whole frame body is in the buffer, so the
          // packet parser always sees a complete frame.
          while (bytesRead - pos < sizeOfRequest) {
            int remaining = bytesRead - pos;
            Buffer.BlockCopy(recData, pos, recData, 0, remaining);
            pos = 0;
            bytesRead = remaining;
            int received = _stream.Read(recData, bytesRead, BufferSize - bytesRead);
            if (received <= 0) throw new Exception("Ошибка чтения из сокета 2");
            bytesRead += received;
          }
          
          // Frames on channels not in the list are skipped by the pos advance below, without being
          // parsed.
          if (contain) {
            RtpPacket20 packet = new RtpPacket20(recData, pos, sizeOfRequest);
            bool matched = false;
            foreach(InterleavedChannelEntry channel in _channels) {
              if (channel.Channel == currentChannel
                  && channel.Timestamp == packet.PayloadType) {
                matched = true;
                break;
              }
            }
            if (matched) {
              currentSeqNumber = packet.SequenceNumber;
              
              foreach(InterleavedChannelEntry channel in _channels) {
                if (channel.Channel == currentChannel
                    && channel.Timestamp == packet.PayloadType) {
                  lastSeqNumber = channel.Sequence;
                  firstPacket = channel.IsActive;
                  break;
                }
              }
              
              // The ushort cast makes the gap wrap, so 0 after 65535 still counts as the next
              // packet.
              if ((ushort)(currentSeqNumber - lastSeqNumber) == 1 || firstPacket) { // если пакет тот, который мы ожидаем и данные отправились хотя бы один раз по этому каналу (или включены дополнительные данные)
                foreach(InterleavedChannelEntry channel in _channels) {
                  if (channel.Channel == currentChannel
                      && channel.Timestamp == packet.PayloadType) { // проверка был ли зайден в нужный канал
                    byte[] cmd = null;
                    // Reliable channels get the prefix only on the first packet after a marker;
                    // other channels get it on every packet.
                    if (channel.Data != null
                        && ((channel.IsKeyFrame && firstPacket) || !channel.IsKeyFrame)) { // если включены доп данные и это первый пакет по этому каналу
                      cmd = new byte[packet.PayloadLength + channel.Data.Length];
                      Buffer.BlockCopy(channel.Data, 0, cmd, 0, channel.Data.Length);
                      Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, cmd, channel.Data.Length, packet.PayloadLength);
                    } else {
                      cmd = new byte[packet.PayloadLength];
                      Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, cmd, 0, packet.PayloadLength);
                    }

                    if (cmd != null && cmd.Length > 0 && channel.Callback != null) {
                      channel.Callback(cmd, packet.Marker);
                    }
                    break;
                  }
                }
                
                foreach(InterleavedChannelEntry allCamChannel in _channels) {
                  if (allCamChannel.Timestamp == packet.ExtensionProfile) { // проверка был ли зайден в обзорный канал
                    allCamChannel.Callback(packet.ExtensionData, packet.HasExtension);
                    break;
                  }
                }
              } else { // если пакет не тот ожидаемый
                foreach(InterleavedChannelEntry channel in _channels) {
                  if (channel.Channel == currentChannel
                      && channel.Timestamp == packet.PayloadType) { // проверка был ли зайден в нужный канал
                    if (channel.Callback != null)
                      channel.Callback(null, packet.Marker);
                    break;
                  }
                }
                
                foreach(InterleavedChannelEntry allCamChannel in _channels) {
                  if (allCamChannel.Timestamp == packet.ExtensionProfile) { // проверка был ли зайден в обзорный канал
                    allCamChannel.Callback(packet.ExtensionData, packet.HasExtension);
                    break;
                  }
                }
              }
              
              // State is saved after dispatch: a packet with the marker set makes the next packet
              // accepted regardless of its sequence number.
              foreach(InterleavedChannelEntry channel in _channels) {
                if (channel.Channel == currentChannel
                    && channel.Timestamp == packet.PayloadType) { // проверка был ли зайден в нужный канал
                  channel.Sequence = currentSeqNumber;
                  channel.IsActive = false;
                  if (packet.Marker) {
                    channel.IsActive = true;
                  }
                  break;
                }
              }
            }
          }
          
          pos += sizeOfRequest;
        }
        else throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
      }
    }
    // The loop ends when a read returns 0 or the token is cancelled; only a closed stream ends in
    // an exception.
    if (bytesRead <= 0) throw new Exception("Ошибка чтения из сокета 3");
  }
}
