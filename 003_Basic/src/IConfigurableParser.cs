/*
 * Parser contract that reports its ParserType and accepts ParserParameters.
 */
using Basic.Parsing.TransportLevel;

public interface IConfigurableParser {
	ParserType ParserType { get; }
	void InitializeParameters(ParserParameters parserParameters);
}
