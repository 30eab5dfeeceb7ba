/// <summary>
/// Parses one packet: a big-endian 16-bit total length that includes the five-byte header, a
/// big-endian 16-bit sequence number, and a byte whose high nibble is the channel and low nibble
/// the kind. It copies length minus five bytes as Payload and throws InvalidDataException on a
/// short header or an impossible length.
/// </summary>
public class VvtkPacket
    {
        public static readonly int HeaderSize = 5;
        public readonly int PacketLength;
        public readonly int SequenceNumber;
        public readonly byte ChannelId;
        public readonly byte PacketKind;
        public readonly byte[] Payload;

        public VvtkPacket(byte[] buf, int offset, int end)
        {
            if (offset < 0 || buf.Length - offset < HeaderSize)
            {
                throw new System.IO.InvalidDataException("Packet header is incomplete");
            }
            PacketLength = (buf[offset] << 8 & 0x0000FF00) | (buf[offset + 1] & 0x000000FF);
            // Length must be at least the header size and fit in the buffer from offset; bytes
            // 0x00,0x05 give an empty payload.
            if (PacketLength < HeaderSize || PacketLength > buf.Length - offset)
            {
                throw new System.IO.InvalidDataException("Packet length is out of range");
            }
            SequenceNumber = (buf[offset + 2] << 8 & 0x0000FF00) | (buf[offset + 3] & 0x000000FF);
            // For example, byte 0x32 gives channel 3 and kind 2.
            ChannelId = (byte)((buf[offset + 4] >> 4) & 0x0F);
            PacketKind = (byte)((buf[offset + 4]) & 0x0F);
            Payload = new byte[PacketLength - 5];
            System.Buffer.BlockCopy(buf, offset + 5, Payload, 0, Payload.Length);
        }
    }
