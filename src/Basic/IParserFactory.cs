/*
 * Creates parsers of any class type with a public parameterless constructor, given
 * ParserParameters.
 */
namespace Basic
{
    public interface IParserFactory
    {
        T CreateParser<T>(ParserParameters parameters) where T : class, IParserPlugin, new();
    }
}
