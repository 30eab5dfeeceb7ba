/// <summary>
/// Internal service contract mapping a request string and ResolutionContext to a ResolutionResult.
/// </summary>
internal interface IRequestResolver : Gardalor.IService
{
    ResolutionResult ResolveRequest(string request, ResolutionContext context);
}
