/// <summary>
/// Internal service contract whose single parameterless method returns a FetchResult.
/// </summary>
internal interface IResultFetcher : Gardalor.IService
{
    FetchResult Fetch();
}
