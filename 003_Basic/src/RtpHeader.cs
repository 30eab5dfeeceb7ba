public class RtpHeader {
	//<summary>
	//Этот класс отображает всю структуру буфера RTP.
	//</summary>
	//<remarks>
    //<para>
    //0               1               2               3<br />
    //0 1 2 3 4 5 6 7 0 1 2 3 4 5 6 7 0 1 2 3 4 5 6 7 0 1 2 3 4 5 6 7<br />
    //---------------------------------------------------------------<br />
    //|V=2|P|X| CC |M| PT          | sequence number               |<br />
    //---------------------------------------------------------------<br />
    //| timestamp                                                     |<br />
    //---------------------------------------------------------------<br />
    //| synchronization source (SSRC) identifier                      |<br />
    //---------------------------------------------------------------<br />
    //| contributing source (CSRC) identifiers                        |<br />
    //---------------------------------------------------------------
    //</para>
    //<para>
    //V is the Version field, two bits long. It identifies the version of RTP.
    //The version defined by the specification referred to in all
    //three parts of this RFC is two (2). (The value 1 is used by the
    //first draft version of RTP and the value 0 is used by the protocol
    //initially implemented in the "vat" audio tool.)
	//</para>
    //<para>
	//P is the Padding field, 1 bit long.    If the padding bit is set, the packet contains one or more additional padding octets
	//at the end which are not part of the payload.    The last octet of the padding contains a count of how many padding
	//octets should be ignored.  Padding may be needed by some encryption algorithms with fixed block sizes or for carrying
	//several RTP packets in a lower - layer protocol data unit.
	//</para>
    //<para>
	//X is the Extension bit, 1 bit long.    If set, the fixed header must be followed by exactly one header extension, with a format
	//defined in Section 5.3.1.
	//</para>
    //<para>
	//The CSRC count (CC) field, 4 bits long, contains the number of CSRC identifiers that follow the fixed header.
	//</para>
    //<para>
	//M is the marker, 1 bit long.    The interpretation of the marker is defined by a profile.  It is intended to allow significant events
	//such as frame boundaries to be marked in the packet stream.    A profile may define additional marker bits or specify that there
	//is no marker bit by changing the number of bits in the payload type field(see Section 5.3).
	//</para>
    //<para>
	//Payload Type (PT):    7 bits
	//This field identifies the format of the RTP payload and determines its interpretation by the application.  A profile
	//specifies a default static mapping of payload type codes to payload formats.Additional payload type codes may be defined
    //dynamically through non - RTP means(see Section 3, below).A set of default mappings for audio and video is specified in
    //the companion RFC 3551[1].An RTP source may change the payload type during a session, but this field SHOULD NOT be
    //used for multiplexing separate media streams(see Section 5.2).
    //A receiver MUST ignore packets with payload types that it does not understand.
	//</para>
    //<para>
	//sequence number:    16 bits
	//The sequence number increments by one for each RTP data packet sent, and may be used by the receiver to detect packet
	//loss and to restore packet sequence.  The initial value of the sequence number SHOULD be random(unpredictable) to
	//make known - plaintext attacks on encryption more difficult, even if the source itself does not encrypt according to the section
    //"Security Considerations" in the RTP specification[RFC3550], because the packets may flow through a translator that does.
    //Techniques for choosing unpredictable numbers are discussed in[14].
	//</para>
   	//<para>
	//timestamp:    32 bits
	//The timestamp reflects the sampling instant of the first octet in the RTP data packet.
	//Y The sampling instant MUST be derived from a clock that increments monotonically and linearly in time to allow synchronization and
	//jitter calculations(see section 6.4.1).
	//Y The resolution of the clock MUST be sufficient for the desired synchronization accuracy and for measuring packet
	//arrival jitter(one tick per video frame is typically not sufficient).
	//Y The clock frequency is dependent on the format of data carried as payload and is specified statically in the profile or
	//payload format specification that defines the format, or MAY be specified dynamically for payload formats defined through
	//non - RTP means.If RTP packets are generated periodically, the nominal sampling instant as determined from the
	//sampling clock is to be used, not a reading of the system clock.As an example, for fixed - rate audio the timestamp clock would
	//likely increment by one for each sampling period.If an audio application reads blocks covering 160 sampling periods from the input device,
	//the timestamp would be increased by 160 for each such block, regardless of whether the block is transmitted in a packet or
	//dropped as silent.
	//Y The initial value of the timestamp SHOULD be random, as for the sequence number.
	//Y Several consecutive RTP packets will have equal timestamps if they are (logically) generated at once, e.g., belong to the same
    //video frame. Consecutive RTP packets MAY contain timestamps that are not monotonic if the data is not transmitted in the
	//order it was sampled, as in the case of MPEG interpolated video frames. (The sequence numbers of the packets as transmitted will still be monotonic.)
	//Y RTP timestamps from different media streams may advance at different rates and usually have independent,
	//random offsets.Therefore, although these timestamps are sufficient to reconstruct the timing of a single stream, directly comparing
	//RTP timestamps from different media is not effective for synchronization.Instead, for each medium the RTP timestamp
	//is related to the sampling instant by pairing it with a timestamp from a reference clock(wallclock) that represents the time
	//when the data corresponding to the RTP timestamp was sampled.
	//The reference clock is shared by all media to be synchronized.
	//The timestamp pairs are not transmitted in every data packet, but at a lower rate in RTCP SR packets as described in Section 6.4.
	//Y The sampling instant is chosen as the point of reference for the RTP timestamp because it is known to the transmitting endpoint and
	//has a common definition for all media, independent of encoding delays or other processing.The purpose is to allow synchronized
	//presentation of all media sampled at the same time. Applications transmitting stored data rather than data sampled in real time typically
	//use a virtual presentation timeline derived from wallclock time to determine when the next frame or other unit of each medium in the
	//stored data should be presented. In this case, the RTP timestamp would reflect the presentation time for each unit.
    //That is, the RTP timestamp for each unit would be related to the wallclock time at which the unit becomes current on the
    //virtual presentation timeline.Actual presentation occurs some time later as determined by the receiver.
	//</para>
    //<para>
	//SSRC: 32 bits
	//The SSRC field identifies the synchronization source.  This identifier SHOULD be chosen randomly, with the intent that
	//no two synchronization sources within the same RTP session will have the same SSRC identifier. An example
	//algorithm for generating a random identifier is presented in Appendix A.6.    Although the probability of multiple
	//sources choosing the same identifier is low, all RTP implementations must be prepared to detect and resolve collisions.
	//Section 8 describes the probability of collision along with a mechanism for resolving collisions and detecting RTP-level
	//forwarding loops based on the uniqueness of the SSRC identifier.  If a source changes its source transport address,
	//it must also choose a new SSRC identifier to avoid being interpreted as a looped source (see Section 8.2).
	//</para>
    //<para>
	//CSRC list:    0 to 15 items, 32 bits each
	//The CSRC list identifies the contributing sources for the payload contained in this packet.    The number of identifiers
	//is given by the CC field.If there are more than 15 contributing sources, only 15 may be identified.
	//CSRC identifiers are inserted by mixers (see Section 7.1), using the SSRC identifiers of contributing sources.For example,
	//for audio packets the SSRC identifiers of all sources that were mixed together to create a packet are listed, allowing
	//correct talker indication at the receiver.
	//</para>
	//</remarks>

    //<summary>
    //Version, two bits long. It identifies the version of RTP.
    //</summary>
    public byte Version;
    //<summary>
    //Padding, 1 bit long. If the padding bit is set, the packet contains one or more additional padding octets
    //</summary>
    public bool Padding;
    //<summary>
    //Extension bit, 1 bit long. If set, the fixed header must be followed by exactly one header extension.
    //</summary>
    public bool Extension;
    //<summary>
    //CC, 4 bits long, contains the number of CSRC identifiers that follow the fixed header.
    //</summary>
    public byte CsrcCount;
    //<summary>
    //M, 1 bit long. The interpretation of the marker is defined by a profile.
    //</summary>
    public bool Marker;
    //<summary>
    //PT, 7 bits long. Индентификатор кодировки изображения.
    //This field identifies the format of the RTP payload and determines its interpretation by the application.
    //</summary>
    public byte PayloadType;
    //<summary>
    //Sequence number, 16 bits long. The sequence number increments by one for each RTP data packet sent.
    //</summary>
    public ushort SequenceNumber;
    //<summary>
    //Timestamp, 32 bits long. The timestamp reflects the sampling instant of the first octet in the RTP data packet.
    //</summary>
    public uint Timestamp;
    //<summary>
    //SSRC, 32 bits long. The SSRC field identifies the synchronization source.
    //</summary>
    public uint Ssrc;

    //<summary>
    //Позволяет распарсить кадр.
    //</summary>
    public void Parse(
        byte[] data, 		//Байтовый массив сетевых данных
        int offset, 		//Индекс в параметре data, указывающий на начало данных сетевого кадра
        int length 		//Длина сетевого кадра
    ) {
        // Only the first 12 fixed bytes plus nothing beyond are read, so data must hold at least
        // offset + 12 bytes; the length argument is not checked here.
        Version = (byte)(data[offset] >> 6);
        // Bit 5 of the first byte; 0x20 masks it out of the version and flag bits.
        Padding = (data[offset] & 0x20) == 0x20;
        Extension = (data[offset] & 0x10) == 0x10;
        // The low four bits give 0 to 15 CSRC entries, each four bytes long.
        CsrcCount = (byte)(data[offset] & 0x0F);
        // Header length counts the CSRC list but not an extension header or padding; for CsrcCount
        // 3 it is 12 + 4 * 3 = 24.
        HeaderLength = 12 + 4 * CsrcCount;
        // The marker is the top bit of byte 1; shifting right by 7 leaves 0 or 1 because the byte
        // is promoted to int without sign extension.
        Marker = data[offset + 1] >> 7 == 1;
        PayloadType = (byte)(data[offset + 1] & 0x7F);
        // Bytes are combined in network (big-endian) order, so bytes 0x12, 0x34 give sequence
        // number 0x1234.
        SequenceNumber = (ushort)(data[offset + 2] << 8 | data[offset + 3]);
        // Each byte is cast to uint before shifting so that a high byte of 0x80 or more is not
        // shifted into the int sign bit.
        Timestamp = (uint)data[offset + 4] << 24 | (uint)data[offset + 5] << 16 | (uint)data[offset + 6] << 8 | data[offset + 7];
        Ssrc = (uint)data[offset + 8] << 24 | (uint)data[offset + 9] << 16 | (uint)data[offset + 10] << 8 | data[offset + 11];
    }
    //<summary>
    //Сериализует внутренние данные буфера.
    //</summary>
    public Gardalor.IReferencedBytes BuildPacket(
        Gardalor.IBytesMemoryManager memoryManager, 		//Менеджер памяти
        byte channel, 		//Актуальный RTSP идентификатор потока
        Gardalor.IReferencedBytes payload 		//Данные кадра видеопотока
    ) {
        // The rebuilt RTP header is always 12 bytes, with no CSRC list or extension, regardless of
        // what was parsed.
        int length = 12 + payload.Length;
        // Four extra bytes hold the interleaved framing in front of the RTP packet.
        Gardalor.IReferencedBytes packet = memoryManager.CreateReferencedBytes(4 + length);

        //Interleaved header
        packet[0] = 0x24;
        // The channel byte identifies the RTSP interleaved stream this packet belongs to.
        packet[1] = channel;
        // The length field is 16 bits, so payloads longer than 65523 bytes overflow it; with a
        // 100-byte payload it is 112, written as 0x00, 0x70.
        packet[2] = (byte)(length >> 8);
        packet[3] = (byte)length;

        //RTP header, version 2
        packet[4] = 0x80;
        // Bit 7 of byte 5 is reserved for the marker, so the payload type is masked to 7 bits
        // first.
        packet[5] = (byte)(PayloadType & 0x7F);
        if (Marker)
            packet[5] = (byte)(packet[5] | 0x80);
        // Header fields are written big-endian to mirror the layout read in Parse.
        packet[6] = (byte)(SequenceNumber >> 8);
        packet[7] = (byte)SequenceNumber;
        packet[8] = (byte)(Timestamp >> 24);
        packet[9] = (byte)(Timestamp >> 16);
        packet[10] = (byte)(Timestamp >> 8);
        packet[11] = (byte)Timestamp;
        packet[12] = (byte)(Ssrc >> 24);
        packet[13] = (byte)(Ssrc >> 16);
        packet[14] = (byte)(Ssrc >> 8);
        packet[15] = (byte)Ssrc;

        // The payload starts after 4 framing bytes plus the 12-byte RTP header, at packet offset
        // 16.
        System.Buffer.BlockCopy(payload.Buffer, payload.Offset, packet.Buffer, packet.Offset + 12 + 4, payload.Length);
        return packet;
    }
    //<summary>
    //Длина заголовка видеопотока
    //</summary>
	//<remarks>12 байт - является стандартным размером.</remarks>
    public int HeaderLength = 12;
    //<summary>
    //Размер одного пакета, который может буферизовать сетевой парсер.
    //</summary>
    public static int DefaultPayloadSize = 72;
}
