/*
 * Parses one RTP packet from a slice of a byte array inside the constructor, filling read-only
 * header fields and locating the payload. The fixed 12-byte header is read first. The CSRC list
 * and the optional extension then enlarge HeaderLength, and the trailing padding byte shrinks the
 * payload. Any length that does not fit the slice throws an Exception. Payload bytes are not
 * copied: PayloadOffset and PayloadLength point into RawBytes, which is the caller's array.
 */
using System;
using System.Text;

public class RtpPacket22
{
    public readonly Byte Version = 2;            // 2 bits 
    public readonly Boolean HasPadding = false;      // 1 bit 
    public readonly Byte PaddingLength = 0;            // 1 byte offset
    public readonly Boolean HasExtension = false;      // 1 bit extension
    public readonly Byte CsrcCount = 0;             // 4 bits 
    public readonly Boolean Marker = false;     // 1 bit markerbit
    public readonly Byte PayloadType = 96;           // 7 bits
    public readonly UInt16 SequenceNumber = 0;           // 16 bits
    public readonly UInt32 Timestamp = 0;           // 32 bits
    public readonly UInt32 Ssrc = 0;           // 32 bits srcSsrc
    /// <summary>
    /// Starts at 12 and grows by 4 per CSRC and by the whole extension block; it is the payload
    /// start measured from offset.
    /// </summary>
    public readonly Int32 HeaderLength = 12;           // shows start of data offset
    public readonly Int32 ExtensionProfile;          // extension profile
    public readonly Int32 ExtensionLength = 0;            // extension length
    public readonly Byte[] ExtensionData = null;       // extension data
    public readonly Byte[] RawBytes = new Byte[1460];
    /// <summary>
    /// Absolute index into RawBytes, unlike HeaderLength, because offset is added to it.
    /// </summary>
    public readonly Int32 PayloadOffset = 12;       // 32 bits payload start 
    public readonly Int32 PayloadLength = 1460;     // 32 bits payload length 
    public Boolean IsCorrupt;        

    public RtpPacket22(Byte[] data, Int32 offset, Int32 length)
    {
        this.RawBytes = data;

        // The last test keeps offset + length inside the array, so every index read below offset +
        // length is in range once the header-length checks pass.
        if ((this.RawBytes == null) || (length < 12) || (offset < 0) || (offset > this.RawBytes.Length - length))
        {
            Exception ex = new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            throw ex;
        }

        this.Version = BitConverter.GetBytes(this.RawBytes[offset] >> 6)[0];

        if ((this.RawBytes[offset] & 0x20) == 0x20)
        {
            this.HasPadding = true;
        }

        if (this.HasPadding)
        {
            // The packet's last byte holds the padding count; for example, a 200-byte packet
            // ending in 4 carries 4 padding bytes.
            this.PaddingLength = this.RawBytes[offset + length - 1];
        }

        if ((this.RawBytes[offset] & 0x10) == 0x10)
        {
            this.HasExtension = true;
        }

        this.CsrcCount = BitConverter.GetBytes(this.RawBytes[offset] & 0x0F)[0];

        // Example: a CsrcCount of 2 gives 12 + 8 = 20 bytes.
        this.HeaderLength = 12 + (this.CsrcCount * 4);

        if (this.HeaderLength > length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        if (this.HasExtension)
        {
            if (this.HeaderLength + 4 > length)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            this.ExtensionProfile =
                (256 * this.RawBytes[offset + this.HeaderLength]) + this.RawBytes[offset + this.HeaderLength + 1];

            // The 16-bit length counts 32-bit words, so a value of 3 becomes 12 bytes.
            this.ExtensionLength =
                4 * ((256 * this.RawBytes[offset + this.HeaderLength + 2]) + this.RawBytes[offset + this.HeaderLength + 3]);

            if (this.HeaderLength + 4 + this.ExtensionLength > length)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }

            this.ExtensionData = new Byte[this.ExtensionLength];

            Buffer.BlockCopy(this.RawBytes, offset + this.HeaderLength + 2 + 2, this.ExtensionData, 0, this.ExtensionLength);

            // With a 20-byte CSRC header and 12 extension bytes, the header becomes 20 + 4 + 12 =
            // 36.
            this.HeaderLength = this.HeaderLength + 4 + this.ExtensionLength;
        }

        if (this.RawBytes[offset + 1] >> 7 == 1)
        {
            this.Marker = true;
        }

        this.PayloadType = BitConverter.GetBytes(this.RawBytes[offset + 1] & 0x7F)[0];

        // The two big-endian network bytes are reversed before BitConverter reads them, which
        // matches on a little-endian machine; bytes 0x12 0x34 give 0x1234 = 4660.
        this.SequenceNumber = (UInt16)
            (BitConverter.ToUInt16(new Byte[] { this.RawBytes[offset + 3], this.RawBytes[offset + 2] }, 0));

        this.Timestamp = (UInt32)
            (BitConverter.ToUInt32(new Byte[] { this.RawBytes[offset + 7], this.RawBytes[offset + 6], this.RawBytes[offset + 5], this.RawBytes[offset + 4] }, 0));

        this.Ssrc = (UInt32)
            (BitConverter.ToUInt32(new Byte[] { this.RawBytes[offset + 11], this.RawBytes[offset + 10], this.RawBytes[offset + 9], this.RawBytes[offset + 8] }, 0));

        // This check keeps PayloadLength from going negative.
        if (this.HeaderLength + this.PaddingLength > length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        this.PayloadOffset = offset + this.HeaderLength;

        // Example: length 200, header 12 and padding 4 give 184 payload bytes starting at offset +
        // 12.
        this.PayloadLength = length - this.HeaderLength - this.PaddingLength;
        
        this.IsCorrupt = false;
    }
}
