/*
 * Parses one RTCP packet from a seekable stream and holds the common header fields. Read decodes
 * the header and creates the subclass for the packet type. It sets Count before ReadBody, so the
 * subclass can size its storage, and then lets the subclass read its body.
 */
using System.IO;


public abstract class RtcpPacket
{
    public int Padding;

    protected int _packetType;

    public abstract int Count { get; set; }

    public int PacketType { get { return _packetType; } }

    public virtual int Size { get { return 4; } }

    public int Version = 2;

    public static RtcpPacket Read(Stream stream)
    {
        RtcpReader reader = new RtcpReader(ReferencedBytesFactory.Instance, stream);
        long beginPosition = stream.Position;

        byte headerByte = reader.ReadByte();
        int version = headerByte >> 6;
        int padding = (headerByte >> 5) & 0b1;
        // The header byte holds the version in the top two bits, the padding flag in bit 5 and the
        // report count in the low five bits.
        int recvCount = (headerByte & 0b11111);

        int type = reader.ReadByte();
        int recordLength = reader.ReadUInt16();

        RtcpPacket item;
        switch (type)
        {
            case 0xc8:
                item = new RtcpSenderReport();
                break;
            case 0xc9:
                item = new RtcpReceiverReport();
                break;
            case 0xca:
                item = new RtcpSourceDescription();
                break;
            case 0xcb:
                item = new RtcpByePacket();
                break;
            default:
                throw new System.Exception(string.Format("Неизвестный тип RTCP-сообщения, код - {0}", type));
        }

        item.Version = version;
        item.Padding = padding;
        item.Count = recvCount;
        item.ReadBody(reader);

        // The length field counts 32-bit words minus one, so this seeks to the next packet however
        // much the body read. For example, a length of 6 means 28 bytes.
        stream.Position = beginPosition + (recordLength + 1) * 4;

        return item;
    }

    protected abstract void ReadBody(RtcpReader reader);
}
