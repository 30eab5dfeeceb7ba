/*
 * Reads '$'-framed interleaved packets from a stream in a blocking loop, parses each packet on a
 * subscribed channel as an RtpPacket, and routes its payload to the matching ChannelSubscription
 * callback. The subscription list is both the routing table and the per-stream state: each entry
 * keeps its last sequence number, a buffer that can be prepended to payloads, and a flag set after
 * a boundary packet. One buffer is refilled and compacted in place, so every header and payload is
 * contiguous before it is used. The method ends only by throwing, either on a bad header or when
 * the stream stops returning data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;

public class MelnonexIntellectualStreamThread
{
    /// <summary>
    /// Reads never ask for more than this many bytes, even though buf is twice as large.
    /// </summary>
    const int _bufferSize = 102400;

    private Stream _sck;
    private List<ChannelSubscription> _listChannels;
    private PayloadTypes _rtspResp;

    public MelnonexIntellectualStreamThread(Stream s, List<ChannelSubscription> listChannels, PayloadTypes rtspResp)
    {
        _sck = s;
        _listChannels = listChannels;
        _rtspResp = rtspResp;
    }

    public void ReadFrames()
    {
        int length = 0;
        int shift = 0;
        // These two are scratch copies of the matching subscription's state and are refreshed for
        // each packet.
        ushort lastPacketNumber = 0;
        UInt16 curpacketnumber;
        bool bNeedCustomHeader = false;
        // Stays 0 until the first info packet arrives, so the counting below is off until then.
        int packetwitoutsps = 0;
        UInt32 currenttimestamp = 0;
        // A one-byte array whose only element is zero, sent as the payload of the periodic info
        // notification.
        Byte[] data = new Byte[1];
        // 0 means no packet has been seen yet; the first packet's timestamp is adopted as is.
        UInt32 curtimestamp = 0;
        int readed;

        byte[] buf = new byte[_bufferSize * 2];//200 Kb буфер для сборки пакета
        // A new chunk may overwrite the buffer from offset 0 because the inner loop exits only
        // when shift has reached readed.
        while ((readed = _sck.Read(buf, 0, _bufferSize)) > 0)
        {
            shift = 0;
            while (shift < readed)
            {
                // Runs only when 1 to 7 bytes are left. It moves that tail to the front and
                // appends stream data until a whole 8-byte header is present; e.g. with readed 100
                // and shift 95, five bytes go to offsets 0 to 4 and the next read fills from
                // offset 5.
                while (readed - shift < 8)
                {
                    int oldReaded = readed - shift;
                    System.Buffer.BlockCopy(buf, shift, buf, 0, oldReaded);
                    shift = 0;

                    readed = oldReaded;
                    int readedSock = _sck.Read(buf, readed, _bufferSize - readed);

                    if (readedSock <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }

                    readed += readedSock;
                }

                if (buf[shift] == '$')
                {
                    shift++; // Канал
                    byte channel = buf[shift];
                    bool bIsVideo = false;
                    // The channel counts as wanted when any subscription lists it, whatever its
                    // payload type.
                    foreach (ChannelSubscription chaTemp in _listChannels)
                    {
                        if (chaTemp.InterleavedVideo == channel)
                        {
                            bIsVideo = true;
                            break;
                        }
                    }
                    // The header is 8 bytes: '$', the channel, four bytes not read here, then a
                    // big-endian 16-bit length. For example, 0x05 and 0xDC give 1500. After shift
                    // += 7, shift points at the payload.
                    length = buf[shift + 5] << 8 | buf[shift + 6]; // Длина данных
                    shift += 7;

                    //Нам нужно, чтобы в буфере byteBuffer целиком поместился пакет.
                    //Если в буфере есть пакет целиком - начинаем работать с ним.
                    //Иначе сдвигаем пакет к началу буфера и дочитываем данные из сокета.
                    while (readed - shift < length)
                    {
                        int oldReaded = readed - shift;
                        System.Buffer.BlockCopy(buf, shift, buf, 0, oldReaded);
                        shift = 0;

                        readed = oldReaded;
                        int readedSock = _sck.Read(buf, readed, _bufferSize - readed);

                        if (readedSock <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }

                        readed += readedSock;
                    }

                    // Packets on channels with no subscription are still consumed by the shift +=
                    // length below.
                    if (bIsVideo)
                    {
                        RtpPacket dataPacketHeader = new RtpPacket(buf, shift, length);

                        // Counts packets since the last info packet: each info packet restarts the
                        // count, and each new video timestamp adds one once counting has started.
                        if (dataPacketHeader.payloadType == _rtspResp.infoPayloadType)
                        {
                            packetwitoutsps = 1;
                        }
                        else if (dataPacketHeader.payloadType == _rtspResp.videoPayloadType && packetwitoutsps > 0 && currenttimestamp != dataPacketHeader.timestamp)
                        {
                            currenttimestamp = dataPacketHeader.timestamp;
                            packetwitoutsps++;
                        }

                        // Marks the first video packet whose timestamp differs from the previous
                        // one as bLast, so the flag sits on the packet that starts a new
                        // timestamp.
                        if (curtimestamp == 0)
                        {
                            curtimestamp = dataPacketHeader.timestamp;
                        }
                        else if (curtimestamp != dataPacketHeader.timestamp && _rtspResp.videoPayloadType == dataPacketHeader.payloadType)
                        {
                            dataPacketHeader.bLast = true;
                            curtimestamp = dataPacketHeader.timestamp;
                        }

                        // Needs a subscription that matches both channel and payload type;
                        // otherwise the packet is dropped unseen.
                        Boolean bFound = false;
                        foreach (ChannelSubscription cha in _listChannels)
                        {
                            if (cha.InterleavedVideo == channel && cha.payloadType == dataPacketHeader.payloadType)
                            {
                                bFound = true;
                                break;
                            }
                        }


                        if (bFound)
                        {

                            curpacketnumber = dataPacketHeader.packetNumber;

                            foreach (ChannelSubscription cha in _listChannels)
                            {
                                if (cha.InterleavedVideo == channel && cha.payloadType == dataPacketHeader.payloadType)
                                {
                                    // Only the first matching entry supplies state, and the same
                                    // first match is the one delivered to and updated below.
                                    lastPacketNumber = cha.lastPacketNumber;
                                    bNeedCustomHeader = cha.bSendCustomSizeHeader;
                                    break;
                                }
                            }

                            // Accepts the next sequence number, including wraparound (last 65535,
                            // current 0 gives (ushort)1), any info packet, or any packet after a
                            // boundary packet; everything else is treated as a gap.
                            if ((ushort)(curpacketnumber - lastPacketNumber) == 1 || dataPacketHeader.payloadType == _rtspResp.infoPayloadType || bNeedCustomHeader)
                            {
                                // After more than 10 new video timestamps without an info packet,
                                // every info subscription gets the one-byte array flagged last.
                                // The count drops to 0, so this fires again only after a new info
                                // packet restarts counting.
                                if (packetwitoutsps > 10)
                                {
                                    foreach (ChannelSubscription chaTemp in _listChannels)
                                    {
                                        if (chaTemp.payloadType == _rtspResp.infoPayloadType)
                                        {
                                            chaTemp.dataReceived(data, true);
                                            packetwitoutsps = 0;
                                        }
                                    }
                                }
                                foreach (ChannelSubscription cha in _listChannels)
                                {
                                    if (cha.InterleavedVideo == channel && cha.payloadType == dataPacketHeader.payloadType)
                                    {
                                        Byte[] SavedData = null;
                                        if (cha.lastPacketData != null)
                                        {
                                            // Stored bytes go in front of the payload unless the
                                            // channel splits NALs and no boundary packet came just
                                            // before, in which case the payload alone is sent.
                                            if (cha.bNeedSplitNal == true && bNeedCustomHeader || cha.bNeedSplitNal == false)
                                            {
                                                SavedData = new byte[dataPacketHeader.packetLenInt + cha.lastPacketData.Length];
                                                System.Buffer.BlockCopy(cha.lastPacketData, 0, SavedData, 0, cha.lastPacketData.Length);
                                                System.Buffer.BlockCopy(dataPacketHeader.data, dataPacketHeader.dataStartPos, SavedData, cha.lastPacketData.Length, dataPacketHeader.packetLenInt);
                                            }
                                            else
                                            {
                                                SavedData = new byte[dataPacketHeader.packetLenInt];
                                                System.Buffer.BlockCopy(dataPacketHeader.data, dataPacketHeader.dataStartPos, SavedData, 0, dataPacketHeader.packetLenInt);
                                            }
                                        }
                                        else
                                        {
                                            SavedData = new byte[dataPacketHeader.packetLenInt];
                                            System.Buffer.BlockCopy(dataPacketHeader.data, dataPacketHeader.dataStartPos, SavedData, 0, dataPacketHeader.packetLenInt);
                                        }

                                        // Nothing is sent when the payload is empty or no callback
                                        // is set.
                                        if (SavedData == null || SavedData.Length == 0 || cha.dataReceived == null)
                                            break;



                                        cha.dataReceived(SavedData, dataPacketHeader.bLast);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // On a gap the matching subscriber gets null data with the
                                // packet's boundary flag.
                                foreach (ChannelSubscription cha in _listChannels)
                                {
                                    if (cha.InterleavedVideo == channel && cha.payloadType == dataPacketHeader.payloadType)
                                    {
                                        cha.dataReceived(null, dataPacketHeader.bLast);
                                        break;
                                    }
                                }
                            }

                            // Records this packet's sequence number even after a gap, so the next
                            // consecutive packet is accepted again. The boundary flag is kept only
                            // when this packet was bLast.
                            foreach (ChannelSubscription cha in _listChannels)
                            {
                                if (cha.InterleavedVideo == channel && cha.payloadType == dataPacketHeader.payloadType)
                                {
                                    cha.lastPacketNumber = curpacketnumber;

                                    cha.bSendCustomSizeHeader = false;
                                    if (dataPacketHeader.bLast)
                                        cha.bSendCustomSizeHeader = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Skips the payload for every '$' packet, whether delivered, dropped or on an
                    // unsubscribed channel.
                    shift += length;
                }
                else
                {
                    // Any other byte where a header should start means the framing is lost, and no
                    // resync is tried.
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }
        }

        // The outer loop exits only when Read returns 0 or less, so this always throws once the
        // stream ends.
        if (readed <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
