/*
 * Builds an archive receiver factory or a videowall config sync by passing its arguments straight
 * to their constructors, and keeps no state.
 */
using Gardalor;


class ServiceFactory : IService, IServiceFactory
{
    public ArchiveFramesReceiverFabric CreateArchiveReceiver(ArchiveIntervalsStorage intervalsStorage, ArchiveFramesReceiverFabric receiverFabric)
    {
        return new ArchiveReceiverFactory(intervalsStorage, receiverFabric);
    }

    public IVideowallConfigSync CreateAuthInfoSession(AuthInfo authInfo, string uri)
    {
        return new VideowallConfigSync(authInfo, uri);
    }
}
