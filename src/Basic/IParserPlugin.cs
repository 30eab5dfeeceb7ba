/*
 * Parser contract that takes ParserParameters through a method and reports its ParserType.
 */
namespace Basic
{
    public interface IParserPlugin
    {
        void InitializeParameters(ParserParameters parserParameters);

        Basic.Parsing.TransportLevel.ParserType ParserKind { get; }
    }
}
