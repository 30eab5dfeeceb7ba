namespace Basic.Parsing.ContentLevel.HEVC
{
    /// <summary>
    /// The type field of an H.265 RTP payload header (RFC 7798), read like a NAL unit type: 0-47 a single NAL unit,
    /// 48 an aggregation packet, 49 a fragmentation unit, 50 a PACI packet.
    /// </summary>
    public enum RtspHevcPacketizationMode
    {
        SINGLE_NALU = 0,
        AP = 48,
        FU = 49,
        PACI = 50,
    }
}
