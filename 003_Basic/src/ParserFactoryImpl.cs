/// <summary>
/// Фабрика для создания парсера.
/// </summary>
public class ParserFactoryImpl : FrameAssembler
{
	/// <summary>
	/// Builds the parser through its parameterless constructor before checking the parameters, then
	/// passes them to InitializeParameters.
	/// </summary>
	public T CreateParser<T>( ParserParameters parserParameters )
		where T : class, IParser, new()
	{
		var packetParser = new T();

		if( parserParameters is null )
		{
			// A null argument ends in this exception, so no parser is returned.
			throw new System.Data.NoNullAllowedException( "Не заданы параметры для создания парсера" );
		}

		packetParser.InitializeParameters( parserParameters );

		return packetParser;
	}
}
