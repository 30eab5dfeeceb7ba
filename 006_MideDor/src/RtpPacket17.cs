/// <summary>
/// Parses one RTP packet from a slice of a byte array, given the array, the slice start and the
/// slice length. It reads the header fields from the first bytes of the slice, then the CSRC list
/// and any extension, and works out where the payload lies after removing trailing padding. The
/// constructor throws whenever the header, extension or padding would run past the slice.
/// </summary>
public class RtpPacket17
{
    public readonly bool HasPadding;
    public readonly bool HasExtension;
    public readonly byte CsrcCount;
    public bool Marker;

    public readonly ushort SequenceNumber;
    public readonly uint Timestamp;
    public readonly uint Ssrc;
    public readonly uint[] Csrcs;

    public readonly byte PaddingLength;
    /// <summary>
    /// The constructor always replaces this initial value with the top two bits of the first byte,
    /// as it does for PayloadType and HeaderLength.
    /// </summary>
    public readonly byte Version = 2;

    public readonly byte PayloadType = 96;

    public readonly byte[] PacketBytes;
    /// <summary>
    /// An absolute index into PacketBytes, so it already includes the slice start.
    /// </summary>
    public readonly int PayloadOffset;
    public readonly int PayloadLength;
    public readonly int ExtensionProfile;
    /// <summary>
    /// Counted in bytes: four times the word count that the packet gives.
    /// </summary>
    public readonly int ExtensionLength;
    public readonly byte[] ExtensionData;
    public bool HasErrors;
    public readonly int HeaderLength = 12;

    public RtpPacket17(byte[] b, int c, int e)
    {
        // Only the array reference is kept, so later changes to the caller's array show through
        // PacketBytes.
        this.PacketBytes = b;
        // The slice must hold at least the 12-byte fixed header and must lie entirely inside the
        // array.
        if (this.PacketBytes == null || e < 12 || c < 0 || c > this.PacketBytes.Length || e > this.PacketBytes.Length - c)
        {
            throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        this.Version = (byte)(this.PacketBytes[c] >> 6);
        if ((this.PacketBytes[c] & 32) == 32)
        {
            this.HasPadding = true;
        }

        if (this.HasPadding)
        {
            this.PaddingLength = this.PacketBytes[c + e - 1];
        }

        if ((this.PacketBytes[c] & 16) == 16)
        {
            this.HasExtension = true;
        }

        this.CsrcCount = (byte)(this.PacketBytes[c] & 15);
        // Each CSRC takes four bytes after the fixed header; for example, a count of 2 gives 12 +
        // 8 = 20.
        this.HeaderLength = 12 + 4 * this.CsrcCount;
        if (this.HeaderLength > e)
        {
            throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        if (this.HasExtension)
        {
            if (this.HeaderLength + 4 > e)
            {
                throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }

            this.ExtensionProfile = (int)(this.PacketBytes[c + this.HeaderLength] << 8 | this.PacketBytes[c + this.HeaderLength + 1]);
            // Example: a word count of 3 gives 12 bytes of extension data, which must fit after
            // the 4-byte extension header.
            this.ExtensionLength = 4 * (int)(this.PacketBytes[c + this.HeaderLength + 2] << 8 | this.PacketBytes[c + this.HeaderLength + 3]);
            if (this.ExtensionLength > e - this.HeaderLength - 4)
            {
                throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }

            this.ExtensionData = new byte[this.ExtensionLength];
            System.Buffer.BlockCopy(this.PacketBytes, c + this.HeaderLength + 2 + 2, this.ExtensionData, 0, this.ExtensionLength);
            // Continuing the example: 20 + 4 + 12 = 36 bytes of header before the payload.
            this.HeaderLength += 4 + this.ExtensionLength;
        }

        if (this.PacketBytes[c + 1] >> 7 == 1)
        {
            this.Marker = true;
        }

        // The marker takes the high bit of the second byte, so the payload type is the low 7 bits.
        this.PayloadType = (byte)(this.PacketBytes[c + 1] & 127);
        this.SequenceNumber = (ushort)(this.PacketBytes[c + 2] << 8 | this.PacketBytes[c + 3]);
        this.Timestamp = (uint)this.PacketBytes[c + 4] << 24 | (uint)this.PacketBytes[c + 5] << 16 | (uint)this.PacketBytes[c + 6] << 8 | this.PacketBytes[c + 7];
        this.Ssrc = (uint)this.PacketBytes[c + 8] << 24 | (uint)this.PacketBytes[c + 9] << 16 | (uint)this.PacketBytes[c + 10] << 8 | this.PacketBytes[c + 11];
        this.Csrcs = new uint[(int)this.CsrcCount];
        for (int f = 0; f < (int)this.CsrcCount; f++)
        {
            this.Csrcs[f] = (uint)this.PacketBytes[c + 12 + 4 * f] << 24 | (uint)this.PacketBytes[c + 13 + 4 * f] << 16 | (uint)this.PacketBytes[c + 14 + 4 * f] << 8 | this.PacketBytes[c + 15 + 4 * f];
        }

        // The padding may take up all of the space after the header, but no more.
        if ((int)this.PaddingLength > e - this.HeaderLength)
        {
            throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        this.PayloadOffset = c + this.HeaderLength;
        // Example: a 100-byte slice with a 36-byte header and 4 bytes of padding gives 60 payload
        // bytes starting at c + 36.
        this.PayloadLength = e - this.HeaderLength - (int)this.PaddingLength;
        this.HasErrors = false;
    }
}
