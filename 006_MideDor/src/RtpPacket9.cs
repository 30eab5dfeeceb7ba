/// <summary>
/// Parses an RTP packet that sits in a slice of a larger buffer, keeping a reference to that buffer
/// instead of copying the payload. It reads the fixed 12-byte header, any CSRC list and the
/// optional header extension, then uses the padding count to find where the payload ends. Any
/// length that does not fit inside the slice throws, so a constructed instance always has a payload
/// range that lies inside the slice.
/// </summary>
public class RtpPacket9 {
    public readonly bool HasPadding;
    public readonly bool HasExtension;
    public readonly byte CsrcCount;
    public readonly bool Marker;
    public readonly ushort SequenceNumber;
    public readonly uint Timestamp;
    public readonly uint Ssrc;
    public readonly uint[] Csrcs;
    public readonly byte PaddingLength;
    public readonly byte[] PacketBytes;
    public readonly int PayloadOffset;
    public readonly int PayloadLength;
    public readonly int ExtensionProfile;
    public readonly int ExtensionLength;
    public readonly byte[] ExtensionData;
    public bool IsSent;
    /// <summary>
    /// These initializers run before the constructor body, which then overwrites Version,
    /// PayloadType and HeaderLength from the buffer.
    /// </summary>
    public readonly byte Version = 2;
    public readonly byte PayloadType = 96;
    public readonly int HeaderLength = 12;

    public RtpPacket9(byte[] buffer, int offset, int length) {
        PacketBytes = buffer;
        // Rejects a null buffer, a slice shorter than the 12 fixed header bytes, and a slice that
        // does not fit inside the buffer.
        if (PacketBytes == null || length < 12 || offset < 0 || offset > PacketBytes.Length - length) {
            throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        Version = (byte)(PacketBytes[offset] >> 6);
        if ((PacketBytes[offset] & 32) == 32) {
            HasPadding = true;
        }
        if (HasPadding) {
            // The padding count is the last byte of the slice. It is checked against the space
            // left after the header only once the full header length is known.
            PaddingLength = PacketBytes[offset + length - 1];
        }
        if ((PacketBytes[offset] & 16) == 16) {
            HasExtension = true;
        }
        CsrcCount = (byte)(PacketBytes[offset] & 15);
        // Each CSRC adds 4 bytes, so a count of 2 gives a 20-byte header.
        HeaderLength = 12 + 4 * (int)CsrcCount;
        if (HeaderLength > length) {
            throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        if (HasExtension) {
            if (HeaderLength + 4 > length) {
                throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            // The extension header is a 16-bit profile followed by a 16-bit length in 32-bit
            // words, so a length field of 3 means 12 data bytes.
            ExtensionProfile = (int)PacketBytes[offset + HeaderLength] << 8 | (int)PacketBytes[offset + HeaderLength + 1];
            ExtensionLength = 4 * ((int)PacketBytes[offset + HeaderLength + 2] << 8 | (int)PacketBytes[offset + HeaderLength + 3]);
            if (ExtensionLength > length - HeaderLength - 4) {
                throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            ExtensionData = new byte[ExtensionLength];
            // Copies the extension body that follows its 4-byte header; HeaderLength then grows by
            // those 4 bytes plus the body.
            System.Buffer.BlockCopy(PacketBytes, offset + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
            HeaderLength += 4 + ExtensionLength;
        }
        if (PacketBytes[offset + 1] >> 7 == 1) {
            Marker = true;
        }
        // Bit 7 of the second byte is the marker, and the low 7 bits are the payload type.
        PayloadType = (byte)(PacketBytes[offset + 1] & 127);
        SequenceNumber = (ushort)((int)PacketBytes[offset + 2] << 8 | (int)PacketBytes[offset + 3]);
        Timestamp = (uint)PacketBytes[offset + 4] << 24 | (uint)PacketBytes[offset + 5] << 16 | (uint)PacketBytes[offset + 6] << 8 | (uint)PacketBytes[offset + 7];
        Ssrc = (uint)PacketBytes[offset + 8] << 24 | (uint)PacketBytes[offset + 9] << 16 | (uint)PacketBytes[offset + 10] << 8 | (uint)PacketBytes[offset + 11];
        Csrcs = new uint[(int)CsrcCount];
        for (int i = 0; i < (int)CsrcCount; i++) {
            int csrcOffset = offset + 12 + 4 * i;
            Csrcs[i] = (uint)PacketBytes[csrcOffset] << 24 | (uint)PacketBytes[csrcOffset + 1] << 16 | (uint)PacketBytes[csrcOffset + 2] << 8 | (uint)PacketBytes[csrcOffset + 3];
        }
        // The padding must fit after the header: with length 100, header 20 and padding 8,
        // PayloadLength is 72.
        if ((int)PaddingLength > length - HeaderLength) {
            throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        // PayloadOffset is an absolute index into PacketBytes, not an index relative to offset.
        PayloadOffset = offset + HeaderLength;
        PayloadLength = length - HeaderLength - (int)PaddingLength;
        IsSent = false;
    }
}
