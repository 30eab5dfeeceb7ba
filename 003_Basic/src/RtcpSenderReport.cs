/*
 * Represents an RTCP sender report of type 200: sender information followed by as many reception
 * report blocks as the header count gives.
 */
using System.Linq;


public class RtcpSenderReport : RtcpPacket
{
    public uint SenderSsrc;
    public uint NtpTimestampMsw;
    public uint NtpTimestampLsw;
    public uint RtpTimestamp;
    public int SenderPacketCount;
    public int SenderOctetCount;
    public RtcpReportBlock[] ReportBlocks;

    public RtcpSenderReport()
    {
        _packetType = 200;
    }

    public override int Count
    {
        get
        {
            return ReportBlocks == null ? 0 : ReportBlocks.Length;
        }
        set
        {
            // Setting Count replaces ReportBlocks with an array of that length filled with nulls,
            // which ReadBody then fills.
            ReportBlocks = new RtcpReportBlock[value];
        }
    }

    public override int Size
    {
        get
        {
            // The size is 4 header bytes plus 24 sender-info bytes plus 24 bytes per block; for
            // example, 76 for two blocks.
            return base.Size + 24 +
                   (ReportBlocks != null ? ReportBlocks.Sum(x => x.Size) : 0);
        }
    }

    protected override void ReadBody(RtcpReader reader)
    {
        SenderSsrc = reader.ReadUInt32();
        NtpTimestampMsw = reader.ReadUInt32();
        NtpTimestampLsw = reader.ReadUInt32();
        RtpTimestamp = reader.ReadUInt32();

        SenderPacketCount = reader.ReadInt32();
        SenderOctetCount = reader.ReadInt32();

        var stat = new RtcpReportBlock[Count];
        for (int i = 0; i < Count; i++)
        {
            var stat2 = new RtcpReportBlock { SourceSsrc = reader.ReadUInt32() };
            // This word packs the fraction lost in its top 8 bits and the cumulative loss in its
            // low 24 bits.
            var xxx = reader.ReadInt32();
            stat2.FractionLost = (xxx >> 24) & 0xff;
            // Shifting left and then arithmetically right sign-extends the 24-bit value.
            // 0x00FFFFFF gives -1, and 0x1A000005 gives fraction 26 and cumulative 5.
            stat2.CumulativeLost = (xxx << 8) >> 8;
            stat2.ExtendedHighestSequence = reader.ReadUInt32();
            stat2.InterarrivalJitter = reader.ReadUInt32();
            stat2.LastSenderReport = reader.ReadUInt32();
            stat2.DelaySinceLastSenderReport = reader.ReadUInt32();

            stat[i] = stat2;
        }

        ReportBlocks = stat;
    }
}
