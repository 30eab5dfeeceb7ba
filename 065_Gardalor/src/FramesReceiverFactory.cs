/*
 * Service-level factory that hands out archive receivers tied to one shared intervals storage.
 * GetFramesReceiver builds an ArchiveFramesReceiver2 and hands it the wrapped inner
 * IFramesReceiverFactory. CreateFragmentsReceiver builds a FragmentsReceiver over the same
 * storage.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.ClientServer.ClientLib.Storages;
using Gardalor.Config;
using Gardalor.ClientServer.Tracking;

internal class FramesReceiverFactory : IService, IFramesReceiverFactory
{
    #region Поля и конструкторы.

    private readonly IArchiveIntervalsStorage _intervalsStorage;
    private readonly IFramesReceiverFactory _framesReceiverFactory;

    public FramesReceiverFactory(IArchiveIntervalsStorage intervalsStorage, IFramesReceiverFactory framesReceiverFactory)
    {
        _intervalsStorage = intervalsStorage;
        _framesReceiverFactory = framesReceiverFactory;
    }

    #endregion

    #region Открытые методы.

    public FramesReceiverBase GetFramesReceiver(
        ArchiveFramesReceiverParams receiverParams, FrameCallbackBase framesDistributor,
        int maxBufferedVideoFrames, User user = null, ServerUrls forceServerUrls = null)
    {
        // Each call creates a new receiver. ArchiveFramesReceiver2 passes the wrapped inner
        // factory, not this one, on to its ArchiveFramesPlayer.
        return new ArchiveFramesReceiver2(_intervalsStorage, _framesReceiverFactory,
                                                receiverParams, framesDistributor, maxBufferedVideoFrames,
                                                user, forceServerUrls);
    }

    public IFragmentsReceiver CreateFragmentsReceiver(AuthInfo authInfo)
    {
        // Each call returns a new FragmentsReceiver that reads the same storage as the receivers
        // created by GetFramesReceiver.
        return new FragmentsReceiver(_intervalsStorage);
    }

    #endregion
}
