/*
 * Parses a body of six 32-bit sender fields followed by Count 24-byte report entries, each read
 * into an RtcpSenderInfo, and sizes the packet through HeaderSize. Count must be set before
 * ReadBody so the loop knows how many entries to read.
 */
using System.Linq;
using Gardalor;

public class
StreamSummaryBlock
    : RtcpPacket
{
    public uint SourceSsrc;
    public uint NtpSeconds;
    public uint NtpFraction;
    public uint RtpTimestamp;
    public int FirstSequence;
    public int LastSequence;
    public RtcpSenderInfo[] Chunks;

    public StreamSummaryBlock()
    {
        length = 200;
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
            // Twenty-four bytes follow the base header: sender SSRC, two NTP words, RTP timestamp and
            // two more words; each report block adds its ByteSize.
            return base.HeaderSize + 24
                + (Chunks != null ?
                    Chunks.Sum(
                        x => x.ByteSize) : 0);
        }
    }

    protected override void
    ReadBody(PacketReader reader
    )
    {
        // The reads follow wire order, and reordering them would shift every later field.
        SourceSsrc = reader.ReadUInt32();
        NtpSeconds = reader.ReadUInt32();
        NtpFraction = reader.ReadUInt32();
        RtpTimestamp = reader.ReadUInt32();
        FirstSequence = reader.ReadInt32();
        LastSequence = reader.ReadInt32();
        RtcpSenderInfo[] packets =
            new RtcpSenderInfo[Count];
        // Count stays fixed during the loop because Chunks is replaced only after it.
        for (int i = 0; i < Count; i++)
        {
            RtcpSenderInfo packet = new RtcpSenderInfo
            {
                Ssrc
                    = reader.ReadUInt32()
            };
            int lostAndDelta = reader.ReadInt32();
            // The top byte goes to NtpSeconds and the low 24 bits to NtpFraction, and masking with
            // 255 undoes the sign extension of >>, so 0xFF000001 gives 255 and 1.
            packet.NtpSeconds = (lostAndDelta >> 24) & 255;
            packet.NtpFraction = lostAndDelta & 0xFFFFFF;
            packet.RtpTimestamp
                = reader.ReadUInt32();
            packet.Jitter
                = reader.ReadUInt32();
            packet.OctetCount
                = reader.ReadUInt32();
            packet.Reserved
                = reader.ReadUInt32();
            packets[i] = packet;
        }
        // Assigning the filled array keeps Count equal to the number of entries read.
        Chunks = packets;
    }
}
