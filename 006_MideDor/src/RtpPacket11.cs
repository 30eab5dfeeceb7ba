using System;
using System.Linq;

/// <summary>
/// RTP фрейм.
/// </summary>
/// <remarks>
/// RFC 3550.
/// 
/// A.1
/// 
///    The RTP header has the following format:
/// </remarks>
/// <remarks>
/// 0                   1                   2                   3
/// 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
///+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
///|V=2|P|X|  CC   |M|     PT      |       sequence number         |
///+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
///|                           timestamp                           |
///+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
///|           synchronization source (SSRC) identifier            |
///+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+
///|            contributing source (CSRC) identifiers             |
///|                             ....                              |
///+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
/// </remarks>
/// <remarks>
///   The first twelve octets are present in every RTP packet, while the
///   list of CSRC identifiers is present only when inserted by a mixer.
///   The fields have the following meaning:
/// </remarks>
public class RtpPacket11
{
    /// <summary>
    /// Version (V): 2 bits
    /// </summary>
    /// <remarks>
    ///   This field identifies the version of RTP.  The version defined by
    ///   this specification is two (2).  (The value 1 is used by the first
    ///   draft version of RTP and the value 0 is used by the protocol
    ///   initially implemented in the "vat" audio tool.)
    /// </remarks>
    public readonly byte Version = 2;

    /// <summary>
    /// Padding (P): 1 bit
    /// </summary>
    /// <remarks>
    ///   If the padding bit is set, the packet contains one or more
    ///   additional padding octets at the end which are not part of the
    ///   payload.  The last octet of the padding contains a count of how
    ///   many padding octets should be ignored, including itself.  Padding
    ///   may be needed by some encryption algorithms with fixed block sizes
    ///   or for carrying several RTP packets in a lower-layer protocol data
    ///   unit.
    /// </remarks>
    public readonly bool HasPadding;

    /// <summary>
    /// Extension (X): 1 bit
    /// </summary>
    /// <remarks>
    ///   If the extension bit is set, the fixed header MUST be followed by
    ///   exactly one header extension, with a format defined in Section
    ///   5.3.1.
    /// </remarks>
    public readonly bool HasExtension;

    /// <summary>
    /// Contain source (CC): 4 bits
    /// </summary>
    /// <remarks>
    ///   The CSRC count contains the number of CSRC identifiers that follow
    ///   the fixed header.
    /// </remarks>
    public readonly byte CsrcCount;

    /// <summary>
    /// Marker (M): 1 bit
    /// </summary>
    /// <remarks>
    ///   The interpretation of the marker is defined by a profile.  It is
    ///   intended to allow significant events such as frame boundaries to
    ///   be marked in the packet stream.  A profile MAY define additional
    ///   marker bits or specify that there is no marker bit by changing the
    ///   number of bits in the payload type field (see Section 5.3).
    /// </remarks>
    public readonly bool Marker;

    /// <summary>
    /// Payload Type (PT): 7 bits
    /// </summary>
    /// <remarks>
    ///   This field identifies the format of the RTP payload and determines
    ///   its interpretation by the application. A profile MAY specify a
    ///   default static mapping of payload type codes to payload formats.
    /// </remarks>
    public readonly byte PayloadType = 96;

    /// <summary>
    /// Sequence Number: 16 bits
    /// </summary>
    /// <remarks>
    ///   The sequence number increments by one for each RTP data packet sent,
    ///   and may be used by the receiver to detect packet loss and to
    ///   restore packet sequence.  The initial value of the sequence number
    ///   SHOULD be random (unpredictable) to make known-plaintext attacks on
    ///   encryption more difficult, even if the source itself does not
    ///   encrypt according to the method in Section 9.1, because the packets
    ///   may flow through a translator that does.  Techniques for choosing
    ///   unpredictable numbers are discussed in [17].
    /// </remarks>
    public readonly ushort SequenceNumber;

    /// <summary>
    /// Timestamp: 32 bits
    /// </summary>
    /// <remarks>
    ///   The timestamp reflects the sampling instant of the first octet in
    ///   the RTP data packet.  The sampling instant MUST be derived from a
    ///   clock that increments monotonically and linearly in time to allow
    ///   synchronization and jitter calculations (see Section 6.3.1).  The
    ///   resolution of the clock MUST be sufficient for the desired
    ///   synchronization accuracy and for measuring packet arrival jitter
    ///   (one tick per video frame is typically not sufficient).  The clock
    ///   frequency is dependent on the format of data carried as payload and
    ///   is specified statically in the profile or payload format
    ///   specification that defines the format, or MAY be specified
    ///   dynamically for payload formats defined through non-RTP means.  If
    ///   RTP packets are generated periodically, the nominal sampling
    ///   instant as determined from the sampling clock is to be used, not a
    ///   reading of the system clock.  As an example, for fixed-rate audio
    ///   the timestamp clock would likely increment by one for each sampling
    ///   period.  If an audio application reads blocks covering 160 sampling
    ///   periods from the input device, the timestamp would be increased by
    ///   160 for each such block, regardless of whether the block is
    ///   transmitted in a packet or dropped as silent.
    /// </remarks>
    public readonly uint Timestamp;

    /// <summary>
    /// SSRC: 32 bits
    /// </summary>
    /// <remarks>
    ///   The SSRC field identifies the synchronization source.  This
    ///   identifier SHOULD be chosen randomly, with the intent that no two
    ///   synchronization sources within the same RTP session will have the
    ///   same SSRC identifier.  An example algorithm for generating a random
    ///   identifier is presented in Appendix A.6.  Although the probability
    ///   of multiple sources choosing the same identifier is low, all RTP
    ///   implementations must be prepared to detect and resolve collisions.
    ///   Section 8 describes the probability of collision along with a
    ///   mechanism for resolving collisions and detecting RTP-level
    ///   forwarding loops based on the uniqueness of the SSRC identifier.  If
    ///   a source changes its source transport address, it must also choose a
    ///   new SSRC identifier to avoid being interpreted as a looped source
    ///   (see Section 8.2).
    /// </remarks>
    public readonly uint Ssrc;

    /// <summary>
    /// Padding length: the last octet of the packet when padding is set.
    /// </summary>
    public readonly byte PaddingLength;

    public readonly byte[] RawData;

    public readonly int PayloadOffset;
    public readonly int PayloadLength;
    public readonly int ExtensionProfile;
    public readonly int ExtensionLength;
    public readonly byte[] ExtensionData;

    public readonly int HeaderLength = 12;

    /// <summary>
    /// Дополнительные параметры.
    /// </summary>
    public bool IsConsumed;

    public RtpPacket11(byte[] buffer, int offset, int length)
    {
    	RawData = buffer;
    
    	if (RawData == null ||
    		length < 12)
    	{
    		throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
    	}
    
    	Version = (byte)(RawData[offset] >> 6);
    
    	if ((RawData[offset] & 32) == 32) { HasPadding = true; }
    	if (true == HasPadding)
    	{ PaddingLength = RawData[offset + length - 1]; }
    
    	if ((RawData[offset] & 16) == 16) { HasExtension = true; }
    
    	CsrcCount = (byte)(RawData[offset] & 15);
    	HeaderLength = 12 + 4 * CsrcCount;
    
    	if (true == HasExtension)
    	{
    		if (HeaderLength + 4 > length)
    		{ throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
    		ExtensionProfile = RawData[offset + (HeaderLength)] << 8
    										| RawData[offset + (HeaderLength + 1)];
    		ExtensionLength = 4 * (RawData[offset + (HeaderLength + 2)] << 8 |
    										   RawData[offset + (HeaderLength + 3)]);
    
    		if (HeaderLength + 4 + ExtensionLength > length)
    		{ throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
    		ExtensionData = new byte[ExtensionLength];
    		Buffer.BlockCopy(RawData, offset + (HeaderLength) + 2 + 2,
    						 ExtensionData, 0, ExtensionLength);
    
    		HeaderLength += 4 + ExtensionLength;
    	}
    
    	if (RawData[offset + 1] >> 7 == 1)
    	{ Marker = true; }
    	PayloadType = (byte)(RawData[offset + 1] & 127);
    	SequenceNumber = (UInt16)(RawData[offset + 2] << 8 | RawData[offset + 3]);
    	Timestamp = (UInt32)RawData[offset + 4] << 24 |
    								   (UInt32)RawData[offset + 5] << 16 |
    								   (UInt32)RawData[offset + 6] << 8 |
    								   RawData[offset + 7];
    	Ssrc = (UInt32)RawData[offset + 8] << 24 |
    								   (UInt32)RawData[offset + 9] << 16 |
    								   (UInt32)RawData[offset + 10] << 8 |
    								   RawData[offset + 11];
    
    	PayloadOffset = offset + HeaderLength;
    	PayloadLength = length - HeaderLength - PaddingLength;
    	if (PayloadLength < 0)
    	{ throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
    
    	IsConsumed = false;
    }
}
