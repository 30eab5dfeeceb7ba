/// <summary>
/// Builds a T from ParserParameters; T needs a parameterless constructor.
/// </summary>
public interface IParserCreator {
	T CreateParser<T>(ParserParameters parameters) where T : class, IConfigurableParser, new();
}
