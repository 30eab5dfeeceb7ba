/// <summary>
/// Holds one reception report block from an RTCP report; Size is its fixed 24-byte wire length.
/// </summary>
public class RtcpReportBlock
{
    public uint SourceSsrc;
    public int FractionLost;
    public int CumulativeLost;
    public uint ExtendedHighestSequence;
    public uint InterarrivalJitter;
    public uint LastSenderReport;
    public uint DelaySinceLastSenderReport;

    public int Size { get { return 24; } }
}
