using System;
using Gardalor;

/// <summary>
/// RTP packet, part of a packed frame
/// </summary>
public class RtpPacket : IDisposable, IReferencedData
{
    #region Constants

    public static int MaxFrameSize = 72;

    /// <summary>
    /// Length of the fixed RTP header
    /// </summary>
    public static int FixedHeaderLength = 12;

    private const int RtpHeaderPayloadDataLength = 12;

    private const int RtpHeaderDataLength = 4;

    #endregion

    #region Public methods

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="payloadType">RTP payload type</param>
    /// <param name="marker">RTP marker bit</param>
    /// <param name="sequenceNumber">RTP sequence number</param>
    /// <param name="timestamp">RTP timestamp</param>
    /// <param name="ssrc">RTP synchronization source (SSRC) identifier</param>
    /// <param name="payload">Packet payload</param>
    public RtpPacket(byte payloadType, bool marker, ushort sequenceNumber, uint timestamp, uint ssrc, IReferencedBytes payload)
    {
        PayloadType = payloadType;
        Marker = marker;
        SequenceNumber = sequenceNumber;
        Timestamp = timestamp;
        Ssrc = ssrc;
        Payload = payload.CreateReferencedBytesCopy();
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        using (Payload)
        {
        }
    }

    /// <summary>
    /// Returns a referenced copy of the packet
    /// </summary>
    /// <returns></returns>
    public IReferencedData CreateReferencedCopy()
    {
        return new RtpPacket(PayloadType, Marker, SequenceNumber, Timestamp, Ssrc, Payload) {CsrcCount = CsrcCount, PaddingFlag = PaddingFlag, ExtensionFlag = ExtensionFlag, PaddingLength = PaddingLength, HeaderSize = HeaderSize};
    }

    /// <summary>
    /// Returns referenced bytes of the packet with an interleaved header
    /// </summary>
    /// <param name="memoryManager">Memory manager</param>
    /// <param name="channel">Interleaved channel</param>
    /// <returns></returns>
    public IReferencedBytes CreateReferencedBytes(IBytesMemoryManager memoryManager, byte channel)
    {
        // Counts the 12-byte fixed header plus the payload. CSRC entries, extensions and padding
        // are not counted. For a 1000-byte payload this is 1012, written at bytes 2 and 3 as 0x03
        // 0xF4.
        int unpaddingOffset = RtpHeaderPayloadDataLength + Payload.Length;
        int maskOffset = 0;
        IReferencedBytes rtpPacketComponent = 
            memoryManager.CreateReferencedBytes(RtpHeaderDataLength + unpaddingOffset);

        rtpPacketComponent[0] = (byte)'$';
        rtpPacketComponent[1] = channel;
        rtpPacketComponent[2] = (byte)(unpaddingOffset >> 8);
        rtpPacketComponent[3] = (byte)(unpaddingOffset);
        // maskOffset is always 0 here, so this byte is always 0x80: version 2, with no padding,
        // extension or CSRC count. The CsrcCount, PaddingFlag and ExtensionFlag fields are not
        // written.
        rtpPacketComponent[4] = maskOffset == 0 ? (byte)0x80 : (byte)0xA0;
        // The payload type is cut to 7 bits so that it does not overwrite the marker bit set
        // below.
        rtpPacketComponent[5] = (byte)(PayloadType & 0x7F);

        if (Marker)
        {
            rtpPacketComponent[5] |= 0x80;
        }

        // The sequence number, timestamp and SSRC are written big-endian, in network byte order.
        rtpPacketComponent[6] = (byte)(SequenceNumber >> 8);
        rtpPacketComponent[7] = (byte)SequenceNumber;
        rtpPacketComponent[8] = (byte)(Timestamp >> 24);
        rtpPacketComponent[9] = (byte)(Timestamp >> 16);
        rtpPacketComponent[10] = (byte)(Timestamp >> 8);
        rtpPacketComponent[11] = (byte)Timestamp;
        rtpPacketComponent[12] = (byte)(Ssrc >> 24);
        rtpPacketComponent[13] = (byte)(Ssrc >> 16);
        rtpPacketComponent[14] = (byte)(Ssrc >> 8);
        rtpPacketComponent[15] = (byte)Ssrc;
                    
        // The payload starts at offset 16, just after the prefix and the fixed header.
        System.Buffer.BlockCopy(Payload.Buffer, Payload.Offset, rtpPacketComponent.Buffer, rtpPacketComponent.Offset + RtpHeaderPayloadDataLength + RtpHeaderDataLength, Payload.Length);

        if (maskOffset > 0)
        {
            rtpPacketComponent[rtpPacketComponent.Length - 1] = (byte)maskOffset;
        }
        return rtpPacketComponent;
    }
    #endregion

    #region Public fields

    /// <summary>
    /// Count of CSRC identifiers
    /// </summary>
    public byte CsrcCount;

    /// <summary>
    /// RTP padding flag
    /// </summary>
    public bool PaddingFlag;

    /// <summary>
    /// RTP extension flag
    /// </summary>
    public bool ExtensionFlag;

    /// <summary>
    /// Length of the padding
    /// </summary>
    public byte PaddingLength;

    /// <summary>
    /// RTP marker bit
    /// </summary>
    public bool Marker;

    /// <summary>
    /// RTP payload type
    /// </summary>
    public readonly byte PayloadType;

    /// <summary>
    /// Sequence number of the packet
    /// </summary>
    public readonly ushort SequenceNumber;

    /// <summary>
    /// Timestamp of the packet
    /// </summary>
    public uint Timestamp;

    /// <summary>
    /// Indentification of a media source
    /// </summary>
    public uint Ssrc;

    /// <summary>
    /// The packet payload
    /// </summary>
    public IReferencedBytes Payload;

    #endregion

    #region Internal fields

    public int HeaderSize = 12;

    #endregion
}
