/// <summary>
/// Internal service contract whose single parameterless method returns a SourceResult.
/// </summary>
internal interface IResultSource : Gardalor.IService
{
    SourceResult GetResult();
}
