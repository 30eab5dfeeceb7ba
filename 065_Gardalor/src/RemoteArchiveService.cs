/*
 * Creates receivers for remote archives, all built on one server connection service. A frame
 * receiver is tied to a user's auth info, and a fragment receiver gets only the connection
 * service.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Remote;
using Gardalor.Util;
using System;

/// <summary>
/// Сервис доступа к архивам
/// </summary>
public class RemoteArchiveService : IService, IArchiveAccessService
{
    #region Поля

    private readonly IServerConnectionService _connectionService;

    #endregion

    #region Конструкторы

    public RemoteArchiveService(IServerConnectionService connectionService)
    {
        // A null connection service is rejected when the service is created.
        if (connectionService == null) throw new ArgumentNullException("remoteArchivesHelper");
        _connectionService = connectionService;
    }

    #endregion

    #region Реализация

    public FramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, FrameCallbackBase framesDistributor, Int32 maxBufferedVideoFrames, User user = null, ServerUrls forceServerUrls = null)
    {
        // Falls back to the current user and throws if no user is logged in. forceServerUrls is
        // passed on unchanged, even when null.
        if (user == null) user = NetworkProtocolProvider.CurrentUser;
        if (user == null) throw new Exception("Ошибка инициализации арх. рсивера. Не был выполнен вход пользователя.");
        var authInfo = user.GetAuthInfo();
        var receiver = new RemoteArchiveFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames, authInfo, forceServerUrls, _connectionService);
        return receiver;
    }

    public IFragmentsReceiver CreateFragmentsReceiver(AuthInfo authInfo)
    {
        // Each call returns a new FragmentLoader over the shared connection service.
        return new FragmentLoader(_connectionService);
    }

    #endregion
}
