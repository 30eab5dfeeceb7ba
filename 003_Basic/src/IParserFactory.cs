/*
 * The new() and IParserModule constraints let an implementation construct the parser and hand it
 * the parameters.
 */
using Basic.Parsing.TransportLevel;


public interface IParserFactory
{
  TParser CreateParser<TParser>(DataParserBase parameters) where TParser : class, IParserModule, new ();
}
