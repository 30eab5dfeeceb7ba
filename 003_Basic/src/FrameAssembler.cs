/// <summary>
/// Creates a stream's transport parser over its parameters (ParserFactoryImpl).
/// </summary>
public interface FrameAssembler
{
    T CreateParser<T>(ParserParameters parserParameters) where T : class, IParser, new();
}
