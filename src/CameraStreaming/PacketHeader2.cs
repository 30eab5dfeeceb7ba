/*
 * Reads a 6-byte little-endian header holding a 16-bit identifier, a channel, a 16-bit payload
 * size and a message type. The channel and message-type bytes each keep a 1-bit flag in their top
 * bit, so a channel byte of 0x85 gives Channel 5 with IsLast 1.
 */
namespace CameraStreaming
{
    public class PacketHeader2
    {
        public readonly int Identifier;
        public readonly byte Channel;
        public readonly byte IsLast;
        public readonly int PayloadSize;
        public readonly byte MessageType;
        public readonly byte ExtensionFlag;

        public PacketHeader2(byte[] d, int pos, int len)
        {
            Identifier = d[pos + 1] << 8 | d[pos];
            Channel = (byte)(d[pos + 2] & 0x7F);
            IsLast = (byte)((d[pos + 2] & 0x80) >> 7);
            PayloadSize = d[pos + 4] << 8 | d[pos + 3];
            MessageType = (byte)(d[pos + 5] & 0x7F);
            ExtensionFlag = (byte)((d[pos + 5] & 0x80) >> 7);
        }
    }
}
