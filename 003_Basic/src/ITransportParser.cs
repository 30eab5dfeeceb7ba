/*
 * Transport parser that reports its type and accepts initialization parameters.
 */
using Basic.Parsing.TransportLevel;

public interface ITransportParser
{
    ParserType ParserType { get; }

    void InitializeParameters(ParserParameters parserParameters);
}
