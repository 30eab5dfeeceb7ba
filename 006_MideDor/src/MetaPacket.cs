/// <summary>
/// Parses a metadata box: a big-endian 32-bit length at bytes 0–3, a four-character ASCII box type
/// at 4–7, a type taken from the high nibble of byte 8 and an entry count from byte 19. It then
/// skips that many four-byte entries after the 20-byte header and copies the rest as Payload. It
/// throws InvalidDataException when the header is shorter than 20 bytes or the computed payload
/// falls outside the buffer.
/// </summary>
public class MetaPacket
    {
        public readonly uint Length;
        public readonly string BoxType;
        public readonly byte Type;
        public readonly byte EntryCount;
        public readonly byte[] Payload;

        public MetaPacket(byte[] buf, int offset, int end)
        {
            if (offset < 0 || buf.Length - offset < 20)
            {
                throw new System.IO.InvalidDataException("Metadata box header is incomplete");
            }
            Length = ((uint)buf[offset] << 24) | ((uint)buf[offset + 1] << 16) | ((uint)buf[offset + 2] << 8) | (uint)buf[offset + 3];
            BoxType = System.Text.Encoding.ASCII.GetString(buf, offset + 4, 4);
            Type = (byte)((buf[offset+8] >> 4) & 0x0F);
            EntryCount = buf[offset + 19];
            // Payload size is Length − 16 − 4·EntryCount. For example, Length 60 with 2 entries
            // gives 36 bytes copied from offset+28, which requires offset+64 ≤ buf.Length.
            long payloadLength = (long)Length - 16L - 4L * this.EntryCount;
            if (payloadLength < 0 || offset + 20L + 4L * this.EntryCount + payloadLength > buf.Length)
            {
                throw new System.IO.InvalidDataException("Metadata box length is out of range");
            }
            Payload = new byte[payloadLength];
            System.Buffer.BlockCopy(buf, offset + 20 + 4 * this.EntryCount, Payload, 0, Payload.Length);
        }
    }
