/// <summary>
/// Creates a transport parser of type T from the given parser parameters.
/// </summary>
public interface IParserFactory
{
    T CreateParser<T>(ParserParameters parserParameters) where T : class, ITransportParser, new();
}
