/// <summary>
/// A host of a platform's service: takes the requests passed to it (095's PlatformService; written from it, the only
/// class that implements it; 050's DecodingServerWatchdog holds one and disposes it).
/// </summary>
internal interface IServiceHost
{
    void ProcessRequest(ServiceRequest request);
}

/// <summary>A request passed to a service host (written from PlatformService.ProcessRequest, which reads nothing of it).</summary>
internal class ServiceRequest
{
}
