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
    }
}
