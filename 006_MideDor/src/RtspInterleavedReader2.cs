/*
 * Reads RTSP interleaved traffic from a TCP stream, splits it into packets made of a 0x24 byte, a
 * channel byte, a 16-bit big-endian length and a payload, and hands each RTP payload to the
 * matching TCPInterleavedSubscriber. A single local buffer is refilled in place: unconsumed bytes
 * are moved to its front before each extra Read, so a header or packet split across reads is
 * completed before use. Subscriber entries also carry state between packets, the last sequence
 * number in ChannelId and the last marker in IsActive, and these decide whether a payload is
 * passed on or replaced by null. After each outer read the loop may send a keep-alive, either an
 * RTCP byte block or a GET_PARAMETER request, and it ends by exception when a read returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class RtspInterleavedReader2
{
    /// <summary>
    /// Every Read asks for at most this many bytes even though the buffer is twice as large; a
    /// payload length is 16 bits, at most 65535, so one compacted packet always fits below this
    /// limit.
    /// </summary>
    const int _capacity = 102400;//100 кб для данных
    Stream _netStream;
    Stream _outStream;
    List<TCPInterleavedSubscriber> _channels;
    RtspParserBase5 _rtpContext;

    /// <summary>
    /// Stores the given objects as they are: reads come from netStream, RTCP keep-alives go to
    /// outStream and GET_PARAMETER requests go back to netStream.
    /// </summary>
    public RtspInterleavedReader2( Stream netStream, Stream outStream, List<TCPInterleavedSubscriber> channels, RtspParserBase5 rtpContext )
    {
        _netStream = netStream;
        _outStream = outStream;
        _channels = channels;
        _rtpContext = rtpContext;
    }

    /// <summary>
    /// Читает RTSP-Interleaved пакеты из сокета, раздаёт их подписчикам каналов и периодически посылает камере keep-alive.
    /// </summary>
    public void ReadLoop( System.Threading.CancellationToken cancellationToken )
    {
        // Holds the most recent SSRC seen on a registered channel; it is zero until the first such
        // packet and is written into the keep-alive bytes.
        uint rtcpCounter = 0;

        // The keep-alive block starts with these four bytes, the first being the same 0x24 value
        // the parser treats as a packet start, and the two report messages are appended below.
        byte[] getParameterBuffer = new byte[] { 0x24, 0x01, 0x00, 0x34 };

        DateTime nowTime = DateTime.Now;
        // Adds the current second, 0 to 59, to the constant; the block is built once per ReadLoop
        // call, so this value stays fixed while the loop runs.
        uint reserved = 0xC259CF00 + (uint)nowTime.Second;
        byte[] setStreamingHeader = ReceiverReportPacket3.BuildReportBytes( rtcpCounter, reserved, 0, 0, 0, 0, 0, 0 );
        byte[] setSenderIdMessage = RTPSetSenderIdMessage.BuildSourceDescriptionBytes( rtcpCounter, 1, 10, Dns.GetHostName() );

        getParameterBuffer = ByteArrayJoiner.Concat2( getParameterBuffer, setStreamingHeader ).ToArray();
        getParameterBuffer = ByteArrayJoiner.Concat2( getParameterBuffer, setSenderIdMessage ).ToArray();

        // Passed by ref so IntervalTimer.HasTimedOut can keep its state here across outer reads.
        int? interBuffTime = null;

        int offset = 0;//смещение в _buffer

        int packageLength = 0;//длина полезного сообщения в RTSP-Interleaved пакете.

        int count = 0;//количество фактически считанных данных

        byte[] _buffer = new byte[_capacity * 2];
        uint currentMessageTimestamp = 0;

        // Read runs before the cancellation check, so a cancel takes effect only after a Read
        // returns, and the loop then exits without the final exception as long as that Read
        // returned data.
        while ( ( count = _netStream.Read( _buffer, 0, _capacity ) ) > 0 && ( !cancellationToken.IsCancellationRequested ) )
        {
            // Each outer Read writes from index 0, and the inner loop exits only when offset
            // reaches count, so the previous block is fully consumed before it is overwritten.
            offset = 0;

            while ( offset < count )
            {
                //для того чтобы расширить буфер мы передвигаем имеющиеся данные, вычитываем их и продолжаем работу
                if ( ( count - offset ) < 4 )
                {
                    // Makes sure at least four bytes are buffered for the header checks below.
                    // With count 100 and offset 98, the two bytes move to indexes 0 and 1 and the
                    // next Read fills from index 2.
                    int remained = count - offset;
                    Buffer.BlockCopy( _buffer, offset, _buffer, 0, remained );
                    offset = 0;
                    count = remained;

                    int recv = _netStream.Read( _buffer, count, _capacity - count );
                    if ( recv <= 0 ) throw new Exception( "Ошибка чтения из сокета 1" );

                    count += recv;

                    // The same byte is examined again with more data buffered; if there are still
                    // fewer than four bytes, this step repeats.
                    continue;//продолжить работу с тем же номером байта
                }

                if ( _buffer[offset] == 0x24 )
                {
                    offset++;//Перемещаем индекс (позицию) в ERI
                    byte channel = _buffer[offset];

                    bool channelFlag = false;
                    // Only checks whether any subscriber uses this channel byte; packets on other
                    // channels are still skipped by their length below.
                    foreach ( TCPInterleavedSubscriber ri in _channels )
                    {
                        if ( ri.StreamType == channel )
                        {
                            channelFlag = true;
                            break;
                        }
                    }

                    //длина полезной нагрузки в RTSP-Interleaved пакете.
                    packageLength = ( _buffer[offset + 1] << 8 ) | _buffer[offset + 2];

                    offset += 3;//Перемещаем индекс (позицию) в ERI + 3

                    // Moves the partial packet to the front and reads until the whole payload is
                    // buffered; a read of 0 or less throws instead of leaving a short packet.
                    while ( ( count - offset ) < packageLength )
                    {
                        int remained = count - offset;
                        Buffer.BlockCopy( _buffer, offset, _buffer, 0, remained );
                        offset = 0;
                        count = remained;

                        int recv = _netStream.Read( _buffer, count, _capacity - count );
                        if ( recv <= 0 ) throw new Exception( "Ошибка чтения из сокета 2" );

                        count += recv;
                    }

                    if ( channelFlag ) //канал зарегистрирован
                    {
                        RtpPacket3 cmd = new RtpPacket3( _buffer, offset, packageLength );
                        // The SSRC of each packet on a registered channel replaces the previous
                        // one, so keep-alives carry the latest source seen.
                        rtcpCounter = cmd.Ssrc;

                        // With multicast, the first packet's timestamp is recorded. When a video
                        // packet's timestamp differs from it, that packet gets Marker set and
                        // becomes the new reference; packets of other payload types never move the
                        // reference.
                        if( _rtpContext.IsMulticast )
                        {
                            if( currentMessageTimestamp == 0 )
                            {
                                currentMessageTimestamp = cmd.Timestamp;
                            } else
                            if( currentMessageTimestamp != cmd.Timestamp && _rtpContext.VideoPayloadType2 == cmd.PayloadType )
                            {
                                cmd.Marker = true;
                                currentMessageTimestamp = cmd.Timestamp;
                            }
                        }
                        // проверяем, есть ли подписчик для этого канала и типа полезной нагрузки
                        bool isSdChannel = false;
                        // A subscriber must match both the channel byte in StreamType and the RTP
                        // payload type in BufferSize, and the first match in list order is the one
                        // every loop below uses.
                        foreach( TCPInterleavedSubscriber ri in _channels )
                        {
                            if( ri.StreamType == channel && ri.BufferSize == cmd.PayloadType )
                            {
                                isSdChannel = true;
                                break;
                            }
                        }
                        if( isSdChannel )
                        {
                            UInt16 currentPacketCounter = cmd.SequenceNumber;
                            UInt16 prevPacketCounter = 0;
                            bool prevPacketMarker = false;
                            // For the matching subscriber, ChannelId holds the previous packet's
                            // sequence number and IsActive holds whether that packet had its
                            // marker set.
                            foreach( TCPInterleavedSubscriber sch in _channels )
                            {
                                if( sch.StreamType == channel && sch.BufferSize == cmd.PayloadType )
                                {
                                    prevPacketCounter = sch.ChannelId;
                                    prevPacketMarker = sch.IsActive;
                                    break;
                                }
                            }

                            // если номер пакета следует за предыдущим или установлен признак предыдущего пакета - передаём пакет дальше, если нет - передаём null (заливку)
                            if( (UInt16)( currentPacketCounter - prevPacketCounter ) == 1 | prevPacketMarker )
                            {
                                // The 16-bit cast makes the check wrap, so previous 65535 and
                                // current 0 give 1. A packet right after a marked one passes even
                                // across a gap.
                                foreach( TCPInterleavedSubscriber sch in _channels )
                                {
                                    if( sch.StreamType == channel && sch.BufferSize == cmd.PayloadType )
                                    {
                                        byte[] buf = null;
                                        // Header is prepended only when it is present and either
                                        // the subscriber is not Ordered or the previous packet
                                        // carried the marker, so an Ordered subscriber gets it
                                        // only on the first packet after each marked one.
                                        if( sch.Header != null && ( sch.Ordered & prevPacketMarker || !sch.Ordered ) )
                                        {
                                            buf = new byte[cmd.PayloadLength + sch.Header.Length];
                                            Buffer.BlockCopy( sch.Header, 0, buf, 0, sch.Header.Length );
                                            Buffer.BlockCopy( cmd.RawData, cmd.PayloadOffset, buf, sch.Header.Length, cmd.PayloadLength );
                                        } else
                                        {
                                            buf = new byte[cmd.PayloadLength];
                                            Buffer.BlockCopy( cmd.RawData, cmd.PayloadOffset, buf, 0, cmd.PayloadLength );
                                        }

                                        if ( buf != null && buf.Length != 0 && sch.OnPacket != null )
                                            sch.OnPacket.Invoke( buf, cmd.Marker );
                                        // OnControl receives CompletedIndex only for packets with
                                        // the RTP extension flag, after OnPacket, and the search
                                        // stops at the first matching subscriber.
                                        if ( !cmd.HasExtension ) break;
                                        sch.OnControl.Invoke( cmd.CompletedIndex );
                                        break;
                                    }
                                }
                            } else
                            {
                                // When the sequence does not follow and the previous packet was
                                // not marked, the subscriber still gets a call, with null data and
                                // this packet's marker, and the payload is discarded.
                                foreach( TCPInterleavedSubscriber sch in _channels )
                                {
                                    if( sch.StreamType == channel && sch.BufferSize == cmd.PayloadType )
                                    {
                                        if ( sch.OnPacket != null )
                                            sch.OnPacket( null, cmd.Marker );
                                        if ( !cmd.HasExtension ) break;
                                        sch.OnControl.Invoke( cmd.CompletedIndex );
                                        break;
                                    }
                                }
                            }

                            // запоминаем номер пакета и признак для следующего пакета
                            foreach( TCPInterleavedSubscriber sch in _channels )
                            {
                                if (sch.StreamType == channel && sch.BufferSize == cmd.PayloadType )
                                {
                                    // After this update IsActive equals this packet's Marker,
                                    // which the next packet with the same channel and payload type
                                    // reads.
                                    sch.ChannelId = currentPacketCounter;
                                    sch.IsActive = false;
                                    if ( !cmd.Marker ) break;
                                    sch.IsActive = true;
                                    break;
                                }
                            }

                        }
                    }

                    // The payload is skipped whether or not a subscriber took it; offset cannot
                    // pass count because the loop above buffered the whole payload.
                    offset += packageLength;//Перемещаем индекс за пакет
                }
                else if ( _buffer[offset] == (byte)'R' && _buffer[offset + 1] == (byte)'T' && _buffer[offset + 2] == (byte)'S' && _buffer[offset + 3] == (byte)'P' )
                {
                    // Interleaved RTSP text is not parsed; the reader jumps to the next 0x24 byte
                    // already in the buffer.
                    int index = ByteSearch.IndexOf2( _buffer, new byte[] { 0x24 }, offset, count - offset );//Будем надеяться, что хватит одного байта

                    if ( index != -1 )
                    {
                        offset = index;
                    }
                    else
                    {
                        bool foundFlag = false;
                        //Plan B - наполняем до тех пор, пока не найдём первый байт межканального RTP-сообщения.
                        while ( count < _capacity )
                        {
                            int remained = count - offset;
                            Buffer.BlockCopy( _buffer, offset, _buffer, 0, remained );
                            offset = 0;
                            count = remained;

                            int recv = _netStream.Read( _buffer, count, _capacity - count );
                            if ( recv <= 0 ) throw new Exception( "Ошибка чтения из сокета 4" );

                            count += recv;

                            index = ByteSearch.IndexOf2( _buffer, new byte[] { 0x24 }, offset, count - offset );
                            if ( index != -1 )
                            {
                                offset = index;
                                foundFlag = true;
                                break;
                            }
                        }

                        if ( !foundFlag ) throw new Exception( "Не найден следующий RTP-пакет." ); //Буфер заполнен, а ERI так и не найден...
                    }
                }
                else
                {
                    // Any other leading byte is handled as lost sync: parsing resumes at the next
                    // buffered 0x24, and with none buffered the loop throws without reading more.
                    int index = ByteSearch.IndexOf2( _buffer, new byte[] { 0x24 }, offset, count - offset );

                    if ( index != -1 )
                    {
                        offset = index;
                    }
                    else
                    {
                        throw new Exception( "Неверный заголовок TCP-Interleaved пакета." );
                    }
                }
            }

            // Checked once per outer Read, after that block has been parsed; with TimeoutSeconds
            // 30 the interval passed to the timer is 30000 ms.
            if (_rtpContext.IsKeepAliveEnabled && IntervalTimer.HasTimedOut( ref interBuffTime, (double)( _rtpContext.TimeoutSeconds * 1000 ), false ) )
            {
                if (_rtpContext.IsAudioEnabled)
                {
                    // Writes the latest SSRC big-endian into bytes 8 to 11 and 40 to 43 of the
                    // block; for SSRC 0x11223344, byte 8 gets 0x11 and byte 11 gets 0x44.
                    getParameterBuffer[8] = (byte)( ( rtcpCounter & 0xFF000000 ) >> 24 );
                    getParameterBuffer[9] = (byte)( ( rtcpCounter & 0x00FF0000 ) >> 16 );
                    getParameterBuffer[10] = (byte)( ( rtcpCounter & 0x0000FF00 ) >> 8 );
                    getParameterBuffer[11] = (byte)( ( rtcpCounter & 0x000000FF ) );

                    getParameterBuffer[40] = (byte)( ( rtcpCounter & 0xFF000000 ) >> 24 );
                    getParameterBuffer[41] = (byte)( ( rtcpCounter & 0x00FF0000 ) >> 16 );
                    getParameterBuffer[42] = (byte)( ( rtcpCounter & 0x0000FF00 ) >> 8 );
                    getParameterBuffer[43] = (byte)( ( rtcpCounter & 0x000000FF ) );

                    // When IsSdpValid is true, the block goes to outStream as Base64 text encoded
                    // to bytes, otherwise as raw bytes; in both cases a write failure is only
                    // logged and reading continues.
                    byte[] rtcp_0 = Encoding.UTF8.GetBytes( Convert.ToBase64String( getParameterBuffer ) );
                    try
                    {
                        if ( _netStream == null ) return;
                        if ( _rtpContext.IsSdpValid )
                        {
                            _outStream.Write( rtcp_0, 0, rtcp_0.Length );
                        }
                        else
                        {
                            _outStream.Write( getParameterBuffer, 0, getParameterBuffer.Length );
                        }
                    }
                    catch ( Exception e )
                    {
                        Logger.LogError2( e, "Ошибка при посылки данных камере по протоколу RTCP: \n" );
                    }
                }
                else
                {
                    // Without audio, a GET_PARAMETER request is written to netStream; TrackIndex++
                    // supplies the CSeq and then advances it by one, so the next request carries a
                    // new value.
                    string getParameterResponse = String.Format( "GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", _rtpContext.ContentBase3, _rtpContext.TrackIndex++, _rtpContext.SessionId2, _rtpContext.Username );
                    byte[] getParameterResponseBytes = Encoding.ASCII.GetBytes( getParameterResponse );

                    try
                    {
                        if ( _netStream == null ) return;
                        _netStream.Write( getParameterResponseBytes, 0, getParameterResponseBytes.Length );
                    }
                    catch ( Exception e )
                    {
                        Logger.LogError2( e, "Ошибка при посылки данных камере по протоколу RTCP: \n" );
                    }
                }
            }
        }

        // Reached only after the outer loop ends; a final Read of 0 or less raises this, while
        // cancellation after a Read that returned data returns normally.
        if ( count <= 0 ) throw new Exception( "Ошибка чтения из сокета 3" );
    }
}
