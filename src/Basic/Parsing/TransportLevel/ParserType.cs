namespace Basic.Parsing.TransportLevel
{
    /// <summary>Which transport-level parser reads a device's stream.</summary>
    public enum ParserType
    {
        MainParser,
        SingleParserV1,
        SingleParserV2,
        SingleParserV3,
        SimplestLoader,
        PatternParser,
        RtpParser,
        HttpPayloadParser,
        /// <summary>A device's own packets, each a 16-byte header and its payload, on one stream (006 MideDorConnection's StreamWorker).</summary>
        One_Stream_With_RTD,
        /// <summary>Fixed-length byte chunks, each starting at a prefix (006 MideDor15's PrefixedChunkParser).</summary>
        Byte,
        /// <summary>A device's packets of its own header (a `PackedRecordHeader`) and payload, resynced on the header's flag bytes (006 StreamPacketParser, the Pinetron HTTP stream).</summary>
        ByteCustom,
    }
}
