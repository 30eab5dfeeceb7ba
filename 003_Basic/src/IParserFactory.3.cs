public interface IParserFactory
{
	/// <summary>
	/// Creates and configures a parser of the requested type.
	/// </summary>
	T0 CreateParser<T0>(ParserParameters parameters)
		where T0 : class, IFrameParser, new(); // Фабричный метод создания парсера.
}
