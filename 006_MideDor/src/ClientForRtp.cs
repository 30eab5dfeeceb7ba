/*
 * Turns an RTSP session's RTP callbacks into published video and sound frames, and reads and
 * builds raw RTP and RTCP byte layouts. RtspAudioVideoProvider2.Connect first runs
 * RtspVideoProvider.Connect, which resets the MPEG-4 frame assembler and issues fresh stream ids.
 * It then builds an RtspParameterSetSession, and the result of its Init decides success.
 * StartReceiving needs that session, since it hands it the video, audio and control callbacks.
 * Video chunks pass through ChunkAssembler, are split into MJPEG frames and pushed into the shared
 * frame assembler, and audio packets are wrapped in a frame type chosen from the session's codec
 * description. The other classes read big-endian fields at fixed offsets from a start index, build
 * 32-byte and 20-byte RTCP packets, and add the four-byte interleaved prefix for RTP carried
 * inside the RTSP connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;

/// <summary>
/// Adds audio, MJPEG depacketizing and the RTSP session lifetime on top of RtspVideoProvider; the
/// Use* flags are read only when Connect builds the session, so changing them affects the next
/// connection, not the current one.
/// </summary>
public abstract class RtspAudioVideoProvider2 : RtspVideoProvider
{
    protected bool UseTcp;
    /// <summary>
    /// Created in Connect and cleared in Disconnect; OnAudioData and StartReceiving dereference it,
    /// so both need a connected provider.
    /// </summary>
    protected RtspParameterSetSession Session;

    protected bool UseKeepAlive = true;
    protected bool UseRtcp = true;
    protected bool UseMulticast = true;
    protected bool UseRtpOverRtsp = true;

    /// <summary>
    /// Collects incoming video chunks across callbacks; it is reset on every Connect and whenever
    /// an empty video callback arrives, so partial data does not carry over into a new session.
    /// </summary>
    protected ChunkAssembler Depacketizer = new ChunkAssembler();
    
    /// <summary>
    /// One decoder instance is shared by every G.711 µ-law packet of this provider, sized with the
    /// granularity of RawG711UFrame.
    /// </summary>
    protected G711Decoder AudioCodec = new G711Decoder(RawG711UFrame.Granularity());

    public RtspAudioVideoProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        // Audio is requested only when sound is on in the connection parameters; otherwise the
        // session is asked for video alone.
        RtspStreamType streamAudio = RtspStreamType.None;

        if (conParams.IsSoundOn)
        {
            streamAudio = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streamAudio = RtspStreamType.VideoOnly;
        }
        
        // Base Connect must run first: it resets the frame assembler, assigns new stream ids and
        // zeroes the timestamps that the callbacks later use. The result of this Connect comes
        // from Session.Init.
        base.Connect(cancellationToken);

        Depacketizer.Reset();

        // host, port and Path2 come from the base classes; the flags passed here fix transport,
        // keep-alive, RTCP, multicast and interleaving for the whole life of this session.
        Session = new RtspParameterSetSession(conParams.Login, conParams.Password, streamAudio,
            host, port,
            Path2, conParams.IsNarrow, UseRtcp,
            UseTcp, UseKeepAlive, UseMulticast, UseRtpOverRtsp, conParams.IsIpv6Enabled);

        return Session.Init();
    }


    protected override void Disconnect()
    {
        try
        {
            if (Session != null)
            {
                Session.Disconnect();
                Session = null;
            }
        }
        catch (Exception)
        {
            // The reference is dropped even when Disconnect throws, so a later call never reuses
            // the failed session, and the exception still reaches the caller.
            Session = null;
            throw;
        }
    }

    protected virtual void OnVideoData(byte[] frame, bool isSavedFromSource)
    {
        if (frame == null || frame.Length == 0)
        {
            // An empty or null chunk clears any partly assembled buffer, so the next chunk starts
            // a new one.
            Depacketizer.Reset();
            return;
        }
        
        // Only a non-null result from AppendChunk is processed; a null result leaves nothing to
        // split for this chunk.
        byte[] anotherJpegBuffer = Depacketizer.AppendChunk(frame, isSavedFromSource);

        if (anotherJpegBuffer != null)
        {
            //нарезать кадры
                List<byte[]> cuttedFrames = ChunkAssembler.SplitAtDelimiterWithMarker(anotherJpegBuffer, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MJPEG));
            // The assembled buffer is cut at the MJPEG frame start bytes, and each non-empty piece
            // is pushed whole. FrameTimestamp is passed by ref, so the assembler can change the
            // provider's shared timestamp between pieces.
            foreach (byte[] singleFrame in cuttedFrames)
            {
                if (singleFrame != null && singleFrame.Length > 0)
                {
                    _frameAssembler.PushData(singleFrame, 0, singleFrame.Length, StreamId, ref FrameTimestamp);
                }
            }
        }
    }

    /// <summary>
    /// Interprets each packet from Session.Session.CodecInfo, which holds a four-byte length, then
    /// a UTF-8 codec name of that length, then an ASCII parameter string filling the rest of the
    /// array.
    /// </summary>
    protected virtual void OnAudioData(byte[] frame, bool isSavedFromSource)
    {
        if (frame == null || frame.Length == 0)
        {
            return;
        }

        // BitConverter reads the length in the machine's byte order; with a length of 4, the name
        // is bytes 4 to 7 and the parameters start at byte 8.
        int coderHLength = BitConverter.ToInt32(Session.Session.CodecInfo, 0);
        String sCodec = Encoding.UTF8.GetString(Session.Session.CodecInfo, 4, coderHLength).Trim();

        RawSoundFrame sound = null;

        // Names are compared case-insensitively against the EncodingFormats values; when none
        // matches, sound stays null and that null is what gets published and processed below.
        if (String.Compare(sCodec, EncodingFormats.ENCODING_ACC.ToString(), true) == 0)
        {
            String coderBufferString = Encoding.ASCII.GetString(Session.Session.CodecInfo, 4 + coderHLength, Session.Session.CodecInfo.Length - 4 - coderHLength);

            // config is read as hexadecimal, while SizeLength, IndexDeltaLength and IndexLength
            // are read as decimal; a value Int32.Parse cannot read makes it throw, which ends this
            // callback.
            int samples_per_second = Int32.Parse(StringParseHelper.GetFieldValue(coderBufferString, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int SizeLength = Int32.Parse(StringParseHelper.GetFieldValue(coderBufferString, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int IndexDeltaLength = Int32.Parse(StringParseHelper.GetFieldValue(coderBufferString, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int IndexLength = Int32.Parse(StringParseHelper.GetFieldValue(coderBufferString, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int bitRateInt = 0;
            // bitrate is optional: TryParse leaves bitRateInt at 0 when the field cannot be
            // parsed.
            Int32.TryParse(StringParseHelper.GetFieldValue(coderBufferString, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitRateInt);

            sound = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(frame), samples_per_second, IndexDeltaLength, IndexLength, SizeLength, bitRateInt);
        }
        else if (String.Compare(sCodec, EncodingFormats.ENCODING_G711U.ToString(), true) == 0)
        {

            // G.711 µ-law payloads are decoded first; a null result drops this packet without
            // publishing anything.
            byte[] _frame = AudioCodec.Decode(frame);
            if (_frame == null)
            {
                return;
            }

            sound = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(_frame));
        }
        else if (String.Compare(sCodec, EncodingFormats.ENCODING_G726.ToString(), true) == 0)
        {
            String coderBufferString = Encoding.ASCII.GetString(Session.Session.CodecInfo, 4 + coderHLength, Session.Session.CodecInfo.Length - 4 - coderHLength);
            // The whole parameter string is taken as a number scaled by 1000, so "32" gives 32000,
            // and the frame is built with least-significant-bit-first order.
            sound = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(frame), Int32.Parse(coderBufferString) * 1000, GBitOrder.LSB_FIRST);
        }
        else if (String.Compare(sCodec, EncodingFormats.ENCODING_AMRNB.ToString(), true) == 0)
        {
            // AMR-NB payloads are wrapped as received, and no parameters are read for them.
            sound = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(frame));
        }

        // The frame goes to the static FrameProviderBase3 hook before the provider's own sound
        // processing, in the same order OnMpeg4Frame uses for video.
        FrameProviderBase3.PublishRawFrame(sound);
        base.ProcessSoundFrame(sound);
    }


    protected virtual void OnControlData(byte[] b)
    {
        if (b != null && b.Length > 0)
        {

        }
    }


    protected override void StartReceiving(CancellationToken cancellationToken)
    {
        // Session must already exist from a successful Connect; the three instance methods become
        // the session's callbacks, and cancellationToken is passed along with them.
        Session.StartReceiving(this.OnVideoData, this.OnAudioData, this.OnControlData, cancellationToken);
    }

}


/// <summary>
/// Holds the MPEG-4 frame assembler and the stream identity used by the video path; every finished
/// frame leaves through OnMpeg4Frame.
/// </summary>
public abstract class RtspVideoProvider : FrameProviderBase3
{
    protected Mpeg4FrameAssembler4 _frameAssembler = new Mpeg4FrameAssembler4();

    public RtspVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Wired once in the constructor; Connect only resets the assembler and does not set this
        // callback again.
        _frameAssembler.FrameReceived = OnMpeg4Frame;
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {           
        _frameAssembler.Reset();
        // Each connection gets new stream and metadata ids, with timestamps back at 0, so frames
        // of a new connection are not numbered on from the previous one.
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    protected void OnMpeg4Frame(RawMPEG4Frame rawFrame)
    {
        // Frames go to the static publish hook first and then to the base video processing.
        FrameProviderBase3.PublishRawFrame(rawFrame);
        base.ProcessVideoFrame(rawFrame);
    }
}

///https://habr.com/ru/articles/274513/
/// https://ru.wikipedia.org/wiki/Real-time_Transport_Control_Protocol

//0                   1                   2                   3                        
// 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|V=2|P|  SC  |       PT      |             length            |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+\
public abstract class RtpHeader
{
    /// <summary>
    /// Counts the four bytes the constructor decodes: one byte holding version, padding and count,
    /// one byte of packet type, and two bytes of length.
    /// </summary>
    public static int HeaderSize = 4;
    /// <summary>
    ///При помощи этого двухбитного поля указывается версия протокола. 
    ///Состояние RTP-версии соответствует РТП версии 2. 
    ///Другие версии указываются под этим идентификатором
    /// </summary>
    //0
    public byte Version;
    public byte Padding;

    //0-4
    public byte Kind;
    //1 type
    public byte Code;
    //2-3
    public int Length;

    //size
    //0x80, 0xc8 == SR
    //0x80, 0xc9 == RR
    //0x80, 0xca == SDES
    //0x80, 0xcc == APP
    //0x80, 0xcd == BYE
    public RtpHeader(byte[] b, int topIndex, int len)
    {
        // Worked example: the bytes 0x81, 0xC9, 0x00, 0x07 give Version 2 (0x81 >> 6), Padding 0,
        // Kind 1 (the low five bits), Code 201 and Length 7. Length is the stored big-endian
        // 16-bit value, not a byte count.
        Version = (byte)(b[topIndex] >> 6);
        Padding = (byte)((b[topIndex] & 0x20) >> 5);
        Kind = (byte)(b[topIndex] & 0x1F); 
        Code = b[topIndex + 1];
        Length = (int)(b[topIndex + 2] << 8 | b[topIndex + 3]);
    }
}


//RTCP пакет о получателе , кадр приемков
//0                   1                   2                   3                        
// 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|            SSRC_1 (идентификатор источника) 32            (I)|
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//| доля потерянных RTP-пакетов за последний интервал                  | доля 8                 (J)|
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|         Количество потерянных пакетов с момента начала             | число 24              (J)|             
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|                максимальный полученный sequence-номер пакета      | расширенный sequence-номер 32        |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|                интарвал изменения jitter                          | интервал изменения цвета в RTP блоке 32        |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|                     последний полученый timestamp                 | время 32(LSR)      (K)          |sequence-номер пакета|
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|         Время ожидания от SR                                      | задержка 32(DLSR)         (L)    |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
public class RtpChunkEntry
{
    //0
    public int Timestamp;//|            SSRC_1 (идентификатор источника) 32            (I)|

    //0
    public byte Flags;//| доля потерянных RTP-пакетов за последний интервал                  | доля 8                 (J)|
    public int Size;//|         Количество потерянных пакетов с момента начала             | число 24              (J)|           

    //10
    public int Sequence;//|                максимальный полученный sequence-номер пакета      | расширенный sequence-номер 32        |

    //12
    public int Ssrc;//|                интарвал изменения jitter                          | интервал изменения цвета в RTP блоке 32        |

    //16
    public int Reserved;//|                     последний полученый timestamp                 | время 32(LSR)      (K)          |sequence-номер пакета|

    //20
    public int Digest;//|         Время ожидания от SR                                      | задержка 32(DLSR)         (L)    |
    /// <summary>
    /// Reads one 24-byte block from topIndex, all big-endian: bytes 0-3 into Timestamp, byte 4 into
    /// Flags, bytes 5-7 as a 24-bit Size, bytes 10-11 into Sequence, and 32-bit words at 12, 16 and
    /// 20. Bytes 8 and 9 are not read, and the caller must ensure 24 bytes are available.
    /// </summary>
    public RtpChunkEntry(byte[] b, int topIndex)
    {
        // The int cast keeps all 32 bits, so a first byte of 0x80 or above yields a negative
        // value; the same holds for Ssrc, Reserved and Digest.
        Timestamp = (int)(b[topIndex + 0] << 24 | b[topIndex + 1]<< 16 | b[topIndex + 2] <<8 |  b[topIndex + 3]); 

        Flags = (byte)(b[topIndex + 4]);
        Size = (int)(b[topIndex + 5] << 16 | b[topIndex + 6]<< 8 | b[topIndex + 7]); 

        Sequence = (int)(b[topIndex + 10]<<8 | b[topIndex + 11]); 

        Ssrc = (int)(b[topIndex + 12]<<24 | b[topIndex + 13]<<16 |  b[topIndex + 14]<<8 | b[topIndex + 15]); 

        Reserved = (int)(b[topIndex + 16]<<24 | b[topIndex + 17]<<16 |  b[topIndex + 18]<<8 | b[topIndex + 19]); 

        Digest = (int)(b[topIndex + 20]<< 24 | b[topIndex + 21]<<16 |  b[topIndex + 22]<<8 | b[topIndex + 23]); 
    }
}


/// <summary>
/// Reads one named item: a 32-bit big-endian Id, a one-byte Tag, a one-byte length, and then that
/// many UTF-8 bytes of Name, so the record spans 6 + NameLength bytes from topIndex.
/// </summary>
public class RtpNamedRecord
{
    public int Id;//4
    public byte Tag;  //4
    public byte NameLength;  //5
    public string Name;//6-(5)+6 = 11
           
    public RtpNamedRecord(byte[] b, int topIndex)
    {
        Id = (int)(b[topIndex]<< 24 | b[topIndex + 1]<<16 | b[topIndex + 2] <<8 | b[topIndex + 3]); 
        Tag = (byte)(b[topIndex + 4]);
        NameLength = (byte)(b[topIndex + 5]);
        // NameLength counts bytes, not characters, so multi-byte characters give a shorter string;
        // a length of 0 gives an empty Name.
        Name = Encoding.UTF8.GetString(b, topIndex + 6, NameLength);
    }
}


//0                   1                   2                   3                        
// 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|V=2|P|  SC  |       201      |             length            |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|                   SSRC источника                              |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+

//первый блок о получателе
public class RtpIndexPacket : RtpHeader
{
    /// <summary>
    /// Bytes 4-7 of the packet, read big-endian.
    /// </summary>
    public int Offset;

    //если пустой???? то блоков может и не быть!
    public RtpChunkEntry[] Entries;

    public long Timestamp;
    public int FirstIndex;
    public int LastIndex;
    public int TotalLength;

    public RtpIndexPacket(byte[] b, int topIndex, int len)
        : base(b, topIndex, len)
    {
        // Code is overwritten with 0xC8 (200) after the base constructor has read it from byte 1,
        // so it does not reflect the input.
        Code = 0xc8;//200	

        Offset = (int)(b[topIndex + 4]<< 24 | b[topIndex + 5]<<16 | b[topIndex + 6] <<8 | b[topIndex + 7]); 

        // One slot for each report counted in the low five bits of the first byte.
        Entries = new RtpChunkEntry[Kind];
    }
}

 //первый блок об источнике
public class RtpTablePacket : RtpHeader
{
    public int Offset;

    //если пустой???? то блоков может и не быть!
    public RtpChunkEntry[] Entries;

    /// <summary>
    /// Reads the 32-bit word at bytes 4-7 into Offset and then Kind blocks of 24 bytes each; with
    /// Kind 2 the blocks start at offsets 8 and 32, so the buffer must hold 56 bytes from topIndex.
    /// </summary>
    public RtpTablePacket(byte[] b, int topIndex, int len) : base(b, topIndex, len)
    {
        // Code is set to IndexCode whatever byte 1 held.
        Code = IndexCode;//201	
        
        Offset = (int)(b[topIndex + 4]<< 24 | b[topIndex + 5]<<16 | b[topIndex + 6] <<8 | b[topIndex + 7]); 

        Entries = new RtpChunkEntry[Kind];

        int startReportBlock = 8;
        for (int i = 0; i < Kind; i++)
        {
            Entries[i] = new RtpChunkEntry(b, topIndex + startReportBlock);
            startReportBlock += 24;
        }
    }
    /// <summary>
    /// Packet type 201, used both by the constructor and by BuildIndexPacket. It is a mutable
    /// static, so changing it affects every packet built or parsed afterwards.
    /// </summary>
    public static byte IndexCode = 201;


    /// <summary>
    /// Builds a 32-byte report with exactly one block and every multi-byte field big-endian. The
    /// length field is 7 because it counts the 32-bit words after the first: (7 + 1) × 4 = 32.
    /// </summary>
    public static byte[] BuildIndexPacket(UInt32 ssrc, UInt32 sourceSsrc, byte fractionLost,
        int packetsLost, UInt32 highestSequence, UInt32 jitter, UInt32 lastReport, UInt32 delaySinceLastReport)
    {
        byte version = 2;//по стандарту всегда 2
        byte padding = 0;//всегда 0
        byte count = 1;
        int length = 7;//по стандарту всегда 7
        byte[] packet = new byte[length * 4 + 4];//32

        //0
        packet[0] = (byte)((version << 6) | padding << 5 | (count & 0x1F)); 
        packet[1] = IndexCode;

        packet[2] = (byte)((length & 0xFF00) >> 8);     //length
        packet[3] = (byte)(length & 0xFF);  //7

        //4
        packet[4] = (byte)(ssrc >> 24); 
        packet[5] = (byte)((ssrc &0xFF0000) >> 16);
        packet[6] = (byte)((ssrc & 0xFF00) >> 8); 
        packet[7] = (byte)(ssrc & 0xFF);

        packet[8] = (byte)(sourceSsrc >> 24);
        packet[9] = (byte)((sourceSsrc & 0xFF0000) >> 16);
        packet[10] = (byte)((sourceSsrc & 0xFF00) >> 8);
        packet[11] = (byte)(sourceSsrc & 0xFF);

        packet[12] = fractionLost;

        // Only the low 24 bits of packetsLost are written; for example, 70000 (0x011170) becomes
        // 0x01, 0x11, 0x70.
        packet[13] = (byte)((packetsLost & 0xFF0000) >> 16); 
        packet[14] = (byte)((packetsLost & 0xFF00) >> 8); 
        packet[15] = (byte)(packetsLost & 0xFF);

        packet[16] = (byte)(highestSequence >> 24);
        packet[17] = (byte)((highestSequence & 0xFF0000) >> 16); 
        packet[18] = (byte)((highestSequence & 0xFF00) >> 8); 
        packet[19] = (byte)(highestSequence & 0xFF);

        packet[20] = (byte)(jitter >> 24); 
        packet[21] = (byte)((jitter & 0xFF0000) >> 16); 
        packet[22] = (byte)((jitter & 0xFF00) >> 8); 
        packet[23] = (byte)(jitter & 0xFF);

        packet[24] = (byte)(lastReport >> 24); 
        packet[25] = (byte)((lastReport & 0xFF0000) >> 16); 
        packet[26] = (byte)((lastReport & 0xFF00) >> 8); 
        packet[27] = (byte)(lastReport & 0xFF);


        packet[28] = (byte)(delaySinceLastReport >> 24); 
        packet[29] = (byte)((delaySinceLastReport & 0xFF0000) >> 16); 
        packet[30] = (byte)((delaySinceLastReport & 0xFF00) >> 8); 
        packet[31] = (byte)(delaySinceLastReport & 0xFF);
        
        return packet;
    }
}


//0                   1                   2                   3                        
// 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|V=2|P|  SC  |       202      |             length            |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
//|                   SSRC источника                              |
//+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
public class RtpNamePacket : RtpHeader
{
    /// <summary>
    /// Packet type 202, used both by the constructor and by BuildNamePacket.
    /// </summary>
    public static byte NameCode = 202;
   
    public RtpNamedRecord Record;

    public RtpNamePacket(byte[] b, int topIndex, int len)
        : base(b, topIndex, len)
    {
        // Replaces the code parsed from byte 1.
        Code = NameCode;//0xCA
    }

    /// <summary>
    /// Builds a fixed 20-byte packet, with count 1 and length 4, since (4 + 1) × 4 = 20. The SSRC
    /// goes at bytes 4-7, tag at 8, nameLength at 9 and name bytes from 10, and bytes not written
    /// stay zero.
    /// </summary>
    public static byte[] BuildNamePacket(UInt32 ssrc, byte tag, byte nameLength, string name)
    {
        byte version = 2;//по стандарту всегда 2
        byte padding = 0;//всегда 0
        byte count = 1;
        int length = 4;
        byte[] packet = new byte[length * 4 + 4];//20
        packet[0] = (byte)((version << 6) | padding << 5 | (count & 0x1F)); 
        packet[1] = NameCode;//0xCA;
        packet[2] = (byte)((length & 0xFF00) >> 8);     //length
        packet[3] = (byte)(length & 0xFF);
        packet[4] = (byte)(ssrc >> 24); 
        packet[5] = (byte)((ssrc & 0xFF0000) >> 16);
        packet[6] = (byte)((ssrc & 0xFF00) >> 8); 
        packet[7] = (byte)(ssrc & 0xFF);
        packet[8] = tag; 
        packet[9] = nameLength; 

        byte[] nameBytes = Encoding.UTF8.GetBytes(name.ToCharArray(), 0, name.Length);

        // The copy count is the smaller of nameLength and the character count of name; name "cam"
        // with nameLength 3 fills bytes 10 to 12.
        int copyLength = Math.Min(nameLength, name.Length);
        int position = 10;
        for (int i = 0; i < copyLength; i++)
        {
            packet[position] = nameBytes[i]; 
            position++;
        }

        return packet;
    }

}


/// <summary>
/// Carries one received payload together with its channel, kind, timestamp, key-frame flag and the
/// frame and control callbacks; the constructor does not set Sequence, so it stays 0 unless
/// assigned.
/// </summary>
public class RtpSendRequest
{
    public ushort Sequence;   // sequence number              
    public byte Channel;

    public byte Kind;
    public int Timestamp;
           

    public byte[] Payload;            // the actual data            

    public bool IsKeyFrame;

    /// <summary>
    /// Starts true for every new request.
    /// </summary>
    public bool IsActive = true;
    public System.Action<byte[], bool> OnFrame;

    public System.Action<byte[]> OnControl;

    public RtpSendRequest(byte channel, byte kind,
        int timestamp,
        byte[] payload,             // the actual data
        bool isKeyFrame, System.Action<byte[], bool> onFrame,
        System.Action<byte[]> onControl) 

    {
        this.Channel = channel;
        this.Kind = kind;
        this.Timestamp = timestamp;
        this.Payload = payload;             // the actual data
        this.IsKeyFrame = isKeyFrame;
        this.OnFrame = onFrame;
        OnControl = onControl;
    }
}


/// <summary>
/// Decodes an RTP fixed header, its CSRC list, an optional header extension and padding from a
/// slice of a buffer. It keeps a reference to that buffer rather than a copy of the payload, so the
/// buffer must not be reused while PayloadOffset and PayloadLength are in use.
/// </summary>
public class RtpPacket4
{
    /// <summary>
    /// Initial values such as Version 2, PayloadType 96 and HeaderLength 12 are replaced by values
    /// the constructor reads once the first checks pass.
    /// </summary>
    public readonly byte Version = 2;
    public readonly bool HasPadding;
    public readonly bool HasExtension;
    public readonly byte CsrcCount;
    public bool Marker;
    public readonly byte PayloadType = 96;
    public readonly ushort SequenceNumber;
    public readonly uint Timestamp;
    public readonly uint Ssrc;

    public readonly uint[] Csrcs;

    public readonly int HeaderLength = 12;
    public readonly byte PaddingSize;
    public readonly byte[] Buffer;

    public readonly int PayloadOffset;
    public readonly int PayloadLength;
    public readonly int ExtensionProfile;
    public readonly int ExtensionLength;
    public readonly byte[] ExtensionData;

    /// <summary>
    /// The constructor sets it to false, and nothing in this class sets it to true.
    /// </summary>
    public bool IsProcessed;

    public RtpPacket4(byte[] b, int topIndex, int len)
    {
        Buffer = b;
        // Rejects a null buffer, fewer than 12 bytes, or a slice running past the end of the
        // buffer, before any byte is read.
        if (Buffer == null || len < 12 || topIndex < 0 || topIndex > Buffer.Length - len)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        this.Version = (byte)((int)this.Buffer[topIndex] >> 6);
        if (((int)this.Buffer[topIndex] & 32) == 32)
        {
            this.HasPadding = true;
        }
        if (this.HasPadding)
        {
            // When the padding bit (0x20) of the first byte is set, the padding count is taken
            // from the last byte of the slice.
            this.PaddingSize = this.Buffer[topIndex + len - 1];
        }
        if (((int)this.Buffer[topIndex] & 16) == 16)
        {
            this.HasExtension = true;
        }
        this.CsrcCount = (byte)((int)this.Buffer[topIndex] & 15);
        // Each CSRC adds four bytes, so a CsrcCount of 2 gives a HeaderLength of 20.
        this.HeaderLength = 12 + 4 * (int)this.CsrcCount;
        if (this.HeaderLength > len)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        if (this.HasExtension)
        {
            if (this.HeaderLength + 4 > len)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            this.ExtensionProfile = (int)this.Buffer[topIndex + this.HeaderLength] << 8 | (int)this.Buffer[topIndex + this.HeaderLength + 1];
            // The extension length field counts 32-bit words, so 3 means 12 bytes; the checks
            // ensure that the four-byte extension header and its data both fit in len.
            this.ExtensionLength = 4 * ((int)this.Buffer[topIndex + this.HeaderLength + 2] << 8 | (int)this.Buffer[topIndex + this.HeaderLength + 3]);
            if (this.ExtensionLength > len - this.HeaderLength - 4)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            this.ExtensionData = new byte[this.ExtensionLength];
            System.Buffer.BlockCopy(this.Buffer, topIndex + this.HeaderLength + 2 + 2, this.ExtensionData, 0, this.ExtensionLength);
            // Worked example: a CsrcCount of 2 and an extension length of 3 give 12 + 8 + 4 + 12 =
            // 36 header bytes.
            this.HeaderLength += 4 + this.ExtensionLength;
            
        }
        

        //разбор 1-го байта рцп заголовката
        if ((int)this.Buffer[topIndex + 1] >> 7 == 1)
        {
            this.Marker = true;
        }
        // The marker is the top bit of byte 1 and the payload type is its low seven bits; 0xE0
        // gives Marker true and PayloadType 96.
        this.PayloadType = (byte)((int)this.Buffer[topIndex + 1] & 127);

        //разбор 2-го и  3-го байта рцп заголовката
        this.SequenceNumber = (ushort)((int)this.Buffer[topIndex + 2] << 8 | (int)this.Buffer[topIndex + 3]);

        //разбор 4-го,5-го,6-го,7-го байта рцп заголовката (timestamp)
        this.Timestamp = (uint)this.Buffer[topIndex + 4] << 24 | (uint)this.Buffer[topIndex + 5] << 16 | (uint)this.Buffer[topIndex + 6] << 8 | (uint)this.Buffer[topIndex + 7];

        //разбор 8,9,10,11 байта рцп заголовката
        this.Ssrc = (uint)this.Buffer[topIndex + 8] << 24 | (uint)this.Buffer[topIndex + 9] << 16 | (uint)this.Buffer[topIndex + 10] << 8 | (uint)this.Buffer[topIndex + 11];

        //contributing source csrc identifiers
        //https://en.wikipedia.org/wiki/Real-time_Transport_Protocol
        this.Csrcs = new uint[this.CsrcCount];
        // CSRC words follow the 12-byte fixed header, each read big-endian.
        for (int i = 0; i < (int)this.CsrcCount; i++)
        {
            this.Csrcs[i] = (uint)this.Buffer[topIndex + 12 + 4 * i] << 24 | (uint)this.Buffer[topIndex + 13 + 4 * i] << 16 | (uint)this.Buffer[topIndex + 14 + 4 * i] << 8 | (uint)this.Buffer[topIndex + 15 + 4 * i];

        }

        // Padding longer than what follows the header is rejected.
        if (this.PaddingSize > len - this.HeaderLength)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        this.PayloadOffset = topIndex + this.HeaderLength;//указатель на начало блоков NALU

        // Continuing the example with len 100 and padding 4, PayloadOffset is topIndex + 36 and
        // PayloadLength is 100 - 36 - 4 = 60.
        this.PayloadLength = len - this.HeaderLength - this.PaddingSize;

        this.IsProcessed = false;
    }
}

//-------------------------------------------------------------------
//-------------------------------------------------------------------

public class InterleavedFrameWrapper
{
    /// <summary>
    /// Prefixes the data with the four-byte interleaved header: '$' (36), channel 1, and the length
    /// as two big-endian bytes. A 300-byte input gives 0x24, 0x01, 0x01, 0x2C, followed by the
    /// data. An empty array is returned as it is.
    /// </summary>
    public static byte[] Wrap(byte[] b)
    {
        if (b.Length < 1)
        {
            return b;
        }

        byte[] output = new byte[b.Length + 4];
        output[0] = 36;
        output[1] = 1;
        output[2] = (byte)(b.Length >> 8);
        output[3] = (byte)b.Length;
        Buffer.BlockCopy(b, 0, output, 4, b.Length);

        return output;

    }

}
