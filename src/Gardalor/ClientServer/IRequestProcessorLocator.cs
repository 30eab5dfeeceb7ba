namespace Gardalor.ClientServer
{
    /// <summary>
    /// Gives the processor of a binary request (ClientServerMgr: a new processor of the type registered for the
    /// request's type, null when none is), and serves the requests on the server's ports (AuthResult: the server's
    /// web session starts it). What the server's plug-ins decorate (ProxyAwareRequestProcessor).
    /// </summary>
    public interface IRequestProcessorLocator : AuthResult
    {
        IServerRequestProcessor ProcessRequestDirect<T>(T request) where T : ServerRequest;

        /// <summary>The processor of a request that came with its client's parameters (null when none answers it).</summary>
        IServerRequestProcessor ProcessRequest<T>(T request, IRequestParameters parameters) where T : ServerRequest;
    }
}
