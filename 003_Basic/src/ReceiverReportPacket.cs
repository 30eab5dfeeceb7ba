/*
 * Builds and writes a report packet: the common header, the sender SSRC, then one six-word entry
 * per RtcpSenderInfo in Chunks. HeaderSize drives the header's word-length field, and ReadBody
 * consumes no bytes.
 */
using System;
using System.IO;
using System.Linq;
using Gardalor;

public class
ReceiverReportPacket
    : RtcpPacket
{
    public uint SourceSsrc;
    public RtcpSenderInfo[] Chunks;

    public ReceiverReportPacket()
    {
    }

    public ReceiverReportPacket(
        uint senderSSRC,
        RtcpSenderInfo[] data
    )
    {
        length = 201;
        SourceSsrc = senderSSRC;
        Chunks = data;
    }

    public override int
    Count
    {
        get
        {
            return Chunks == null ?
                0 : Chunks.Length;
        }
        set
        {
            Chunks =
                new RtcpSenderInfo[value];
        }
    }

    public override int
    HeaderSize
    {
        get
        {
            // Four bytes for the sender SSRC plus each entry's ByteSize are added on top of the
            // base header.
            return base.HeaderSize + 4
                + (Chunks != null ?
                    Chunks.Sum(
                        x => x.ByteSize) : 0);
        }
    }

    protected override void
    ReadBody(PacketReader reader)
    {
    }

    public void
    WriteTo(
        Stream stream
    )
    {
        PacketWriter writer =
            new PacketWriter(
                RtcpPacketType.BigEndian,
                stream
            );
        writer.Write(
            (byte)(
                (
                    (byte)Version << 6 |
                    (byte)PaddingFlag << 5 |
                    (byte)Count & 31
                )
            )
        );
        writer.Write(
            (byte)Length);
        // As in ChunkBlockCollection, the length is HeaderSize in 32-bit words minus one.
        writer.Write(
            (ushort)(HeaderSize / 4 - 1));
        writer.Write(SourceSsrc);
        foreach (RtcpSenderInfo packet in Chunks)
        {
            writer.Write(packet.Ssrc);
            // The second word packs NtpSeconds into the top byte and NtpFraction into the low 24
            // bits, the reverse of StreamSummaryBlock's split, so 2 and 5 give 0x02000005.
            writer.Write(
                packet.NtpSeconds << 24
                | packet.NtpFraction
            );
            writer.Write(packet.RtpTimestamp);
            writer.Write(packet.Jitter);
            writer.Write(packet.OctetCount);
            writer.Write(packet.Reserved);
        }
    }
}
