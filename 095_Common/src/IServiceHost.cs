/// <summary>
/// A host of a platform's service: takes the requests passed to it (095's PlatformService, the only
/// class that implements it; 050's DecodingServerWatchdog holds one and disposes it).
/// </summary>
internal interface IServiceHost
{
    void ProcessRequest(ServiceRequest request);
}

/// <summary>A request passed to a service host (used by PlatformService.ProcessRequest, which reads nothing of
/// it).</summary>
internal class ServiceRequest
{
}
