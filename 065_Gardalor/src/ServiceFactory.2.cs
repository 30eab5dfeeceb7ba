/*
 * Builds wrapper objects: a frames receiver fabric that pairs a receiver context with an inner
 * fabric, and a server connection from authentication info and a URI.
 */
using Gardalor;

internal class ServiceFactory : IServiceFactory, IService
{
    public ArchiveFramesReceiverFabric CreateFramesReceiverFabric(ReceiverContext context, ArchiveFramesReceiverFabric innerFabric)
    {
        return new ContextFramesReceiverFabric(context, innerFabric);
    }

    public IServerConnection CreateServerConnection(AuthInfo authInfo, string uri)
    {
        return new VideowallConfigWatcher(authInfo, uri);
    }
}
