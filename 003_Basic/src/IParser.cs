/// <summary>
/// Parser that reports its transport parser type and accepts initialization parameters.
/// </summary>
public interface IParser
{
    Basic.Parsing.TransportLevel.ParserType ParserType
    {
        get;
    }

    void InitializeParameters(ParserParameters parserParameters);
}
