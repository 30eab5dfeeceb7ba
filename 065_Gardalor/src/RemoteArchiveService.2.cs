/*
 * Factory for remote archive frame receivers and fragment loaders, both built on one connection
 * service that must be given at construction. Each receiver takes its auth info from the given
 * user or, when none is passed, from the current network user.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer.ClientLib;

// ReSharper disable once CheckNamespace

public class RemoteArchiveService : ArchiveFramesReceiverFabric, IService
{
    private readonly IServerConnectionService _remoteArchivesHelper;

    public RemoteArchiveService(IServerConnectionService remoteArchivesHelper)
    {
        if (remoteArchivesHelper == null)
        {
            throw new System.ArgumentNullException("remoteArchivesHelper");
        }
        _remoteArchivesHelper = remoteArchivesHelper;
    }

    /// <summary>
    /// The fallback runs before the second null check, so the exception means no user was passed
    /// and none is logged in; forceServerUrl passes through unchanged, null included.
    /// </summary>
    public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams,
        Gardalor.Archiving.FrameCallback framesDistributor, int maxBufferedVideoFrames,
        Gardalor.Config.User user = null, string forceServerUrl = null)
    {
        if (user == null)
        {
            user = Gardalor.ClientServer.NetworkProtocolProvider.CurrentUser;
        }
        if (user == null)
        {
            throw new System.Exception("Ошибка инициализации арх. рсивера. Не был выполнен вход пользователя.");
        }
        return new RemoteArchiveFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames,
            user.GetAuthInfo(), forceServerUrl, _remoteArchivesHelper);
    }

    public IFragmentsProvider CreateFragmentsReceiver(AuthInfo authInfo)
    {
        return new FragmentLoader(_remoteArchivesHelper);
    }
}
