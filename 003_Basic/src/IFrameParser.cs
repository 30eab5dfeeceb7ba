using Basic.Parsing.TransportLevel;

/// <summary>
/// A parser that is configured through parameters after it is built.
/// </summary>
public interface IFrameParser
{
	ParserType ParserType { get; } // По сути является внутренним.

	void InitializeParameters(ParserParameters parserParameters); // Задать параметры парсинга.
}
