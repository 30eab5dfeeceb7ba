/// <summary>
/// Creates a parser of the requested class type from parser parameters.
/// </summary>
public interface FrameAssembler
{
    TParser CreateParser<TParser>(ParserParameters parameters)
        where TParser : class, IParser, new();
}
