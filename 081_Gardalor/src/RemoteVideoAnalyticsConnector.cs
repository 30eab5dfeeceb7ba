/*
 * Opens a connection to a remote video analytics server for one camera. It picks a user's
 * credentials from the common config, asks the server provider for server URLs with them, and
 * wraps both in a WebSocketConnection that is also given the injected client host. Subscription
 * then goes through the base class retry loop, and any failure is logged rather than rethrown. The
 * connection must be connected before subscribing, because the base method rejects a disconnected
 * one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.VideoAnalyticsServer;
using Gardalor.Network.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using IService = Gardalor.IService;

public class RemoteVideoAnalyticsConnector : VideoAnalyticsServerSubscriberBase
{
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly RemoteVideoAnalyticsServerProvider _remoteVideoAnalyticsServerProvider;
    private readonly IClientHost _serversUrlAvailabilityMonitor;

    public RemoteVideoAnalyticsConnector(
        ICommonConfigReader commonConfigReader,
        RemoteVideoAnalyticsServerProvider remoteVideoAnalyticsServerProvider,
        IClientHost serversUrlAvailabilityMonitor)
    {
        _remoteVideoAnalyticsServerProvider = remoteVideoAnalyticsServerProvider;
        _commonConfigReader = commonConfigReader;
        _serversUrlAvailabilityMonitor = serversUrlAvailabilityMonitor;
    }



    public override async Task<WebSocketConnection> CreateConnectionAsync(SecChannel secChannel)
    {
        var authInfo = GetAuthInfo(secChannel);
        var serverUrls = await _remoteVideoAnalyticsServerProvider.GetVideoAnalyticsServerUrlsAsync(secChannel, authInfo);
        return new WebSocketConnection(new WebSocketConnectionInfo(serverUrls, authInfo), _serversUrlAvailabilityMonitor);
    }

    /// <summary>
    /// Returns the credentials of the first configured user whose group is not forbidden real-time
    /// video on this camera's bindings. A missing bindings entry, or no matching user (First
    /// throws), ends in one exception that keeps the original as its inner exception.
    /// </summary>
    private AuthInfo GetAuthInfo(SecChannel secChannel)
    {
        try
        {
            var commonConfig = _commonConfigReader.GetCommonConfig();
            if (!commonConfig.ChannelsBindings.ContainsKey(secChannel.Id))
            {
                throw new Exception($"Камеры {secChannel.Name} уже нет на сервере, но всё ещё " +
                                    $"пытаемся запустить по ней удалённую аналитику");
            }

            var cameraBindings = commonConfig.ChannelsBindings[secChannel.Id];
            // This query is lazy, so Contains reruns the group filter for each user checked.
            // Example: group A is forbidden and group B is allowed; with users [u1 in A, u2 in B],
            // u1 is skipped and u2 is returned.
            var allowedUserGroupsForReadVideo = commonConfig.UserGroups
                .Where(group => !cameraBindings.IsRealTimeForbidden(group))
                .Select(group => group.Id);
            var userWithAllowedAccessToReadVideo = commonConfig.Users.First(user => allowedUserGroupsForReadVideo.Contains(user.Group.Id));
            return userWithAllowedAccessToReadVideo.GetAuthInfo();
        }
        catch (Exception e)
        {
            throw new Exception("Не смогли получить владельца для камеры, или он отсутствует.", e);
        }
    }

    /// <summary>
    /// Every exception is caught and logged, including the ArgumentException for a disconnected
    /// connection, so the caller always sees a normal completion.
    /// </summary>
    public override async Task SubscribeOnVideoAnalyticsServerEventsAsync(
        WebSocketConnection webSocketConnection, SecChannel secChannel, CancellationToken cancellationToken)
    {
        try
        {
            await SubscribeToServerEventsAsync(webSocketConnection, secChannel.Id, cancellationToken);
            AnalyticsLoggers.ArchiveServerLogger.LogInfo($"Удалённая аналитика для основной версии успешно запущена по камере " +
                $"ID = {secChannel.Id}, на СВ = {webSocketConnection.Urls}");
        }
        catch (Exception e)
        {
            AnalyticsLoggers.ArchiveServerLogger.LogException(e,
                $"Ошибка при подписке на события сервера видеоаналитики. " +
                $"(Urls = {webSocketConnection.Urls}. Пробуем снова");
        }
    }
}
