/*
 * A parser that reports its ParserType and receives its parameters after construction.
 */
using Basic.Parsing.TransportLevel;


public interface IParserModule
{
  Basic.Parsing.TransportLevel.ParserType Kind
  {
    get;
  }
  void InitializeParameters(DataParserBase parserParameters);
}
