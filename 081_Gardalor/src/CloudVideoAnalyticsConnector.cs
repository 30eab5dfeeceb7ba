/*
 * Connects a camera channel to a cloud video analytics server and registers the camera there.
 * CreateConnectionAsync first picks credentials through GetCameraOwnerAuthInfo, then asks the
 * server provider for URLs with them, and wraps both into a WebSocketConnection.
 * SubscribeOnVideoAnalyticsServerEventsAsync then creates the camera on the server and subscribes
 * to its events, in that order, logging any failure instead of passing it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;

/// <summary>
/// Создаёт все необходимы сервиса для работы с сервером видеоаналитики, содержит обобщённые методы.
/// Это тот уровень, с котрого мы работаем с сервером видещоаналитики
/// (вызываем запросы и подписываемся на события доступа к камере)
/// </summary>
public class CloudVideoAnalyticsConnector : VideoAnalyticsServerSubscriberBase
{
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly RemoteVideoAnalyticsServerProvider _remoteVideoAnalyticsServerProvider;
    private readonly IClientHost _serversUrlAvailabilityMonitor;

    public CloudVideoAnalyticsConnector(
        ICommonConfigReader commonConfigReader,
        RemoteVideoAnalyticsServerProvider remoteVideoAnalyticsServerProvider,
        IClientHost serversUrlAvailabilityMonitor)
    {
        _commonConfigReader = commonConfigReader;
        _remoteVideoAnalyticsServerProvider = remoteVideoAnalyticsServerProvider;
        _serversUrlAvailabilityMonitor = serversUrlAvailabilityMonitor;
    }

    /// <inheritdoc/>
    public override async Task<WebSocketConnection> CreateConnectionAsync(SecChannel secChannel)
    {
        // Credentials come first because the URL lookup and the connection both need them; a
        // failure here surfaces as the wrapped exception from GetCameraOwnerAuthInfo.
        AuthInfo authInfo = GetCameraOwnerAuthInfo(secChannel);
        ServerUrls serverUrls = await _remoteVideoAnalyticsServerProvider
            .GetVideoAnalyticsServerUrlsAsync(secChannel, authInfo);
        WebSocketConnectionInfo connectionInfo = new WebSocketConnectionInfo(serverUrls, authInfo);
        return new WebSocketConnection(connectionInfo, _serversUrlAvailabilityMonitor);
    }

    /// <inheritdoc/>
    public override async Task SubscribeOnVideoAnalyticsServerEventsAsync(
        WebSocketConnection webSocketConnection,
        SecChannel secChannel,
        CancellationToken cancellationToken)
    {
        // Every exception from either step is caught and logged, so the returned task completes
        // normally even when setup fails.
        try
        {
            // The camera must be created before subscribing; if creation throws, the subscription
            // call is skipped.
            await CreateCameraAsync(webSocketConnection, secChannel);
            await SubscribeToServerEventsAsync(webSocketConnection, secChannel.Id, cancellationToken);
            AnalyticsLoggers.ArchiveServerLogger.LogInfo("Удалённая аналитика для облачной версии успешно запущена по камере " +
                                                         $"ID = {secChannel.Id}, на СВ = {webSocketConnection.Urls}");
        }
        catch (Exception exception)
        {
            AnalyticsLoggers.ArchiveServerLogger.LogException(exception, "Ошибка при создании камеры и подписке на события сервера " +
                                                                         $"видеоаналитики. (Urls = {webSocketConnection.Urls}");
        }
    }

    private static async Task CreateCameraAsync(
        WebSocketConnection webSocketConnection,
        SecChannel secChannel)
    {
        // This check sits outside the try below, so the ArgumentNullException reaches the caller
        // unwrapped.
        if (webSocketConnection == null)
        {
            throw new ArgumentNullException(nameof(webSocketConnection));
        }

        BaseClientCommand createCameraCommand = ClientCommandFactory
            .ConstructCreateCameraCommand(secChannel);

        try
        {
            CommandResponse response = await webSocketConnection.SendCommandAsync(createCameraCommand);
            MessageCode messageCode = response.GetMessageCode();
            // Only MessageCode.NoMessage counts as success; any other code is turned into a
            // WebSocketException carrying that code.
            if (messageCode != MessageCode.NoMessage)
            {
                throw new WebSocketException($"[{secChannel.Name}] Не удалось создать камеру " +
                                             $"на сервере аналитики, MessageCode={response.GetMessageCode()}");
            }

            AnalyticsLoggers.ArchiveServerLogger.LogDebug($"[{secChannel.Name}] Создали камеру на сервере аналитики.");
        }
        catch (TaskCanceledException)
        {
            // A cancelled send is reported as a response timeout, without the original exception
            // attached as inner.
            throw new Exception($"[{secChannel.Name}] Не удалось создать камеру на сервере аналитики, " +
                                "Истёк таймаут ответа.");
        }
        catch (WebSocketException)
        {
            // Rethrows the MessageCode failure unchanged so it is not rewrapped by the general
            // catch below as an unknown error.
            throw;
        }
        catch (Exception exception)
        {
            throw new Exception($"[{secChannel.Name}] Не удалось создать камеру на сервере аналитики, " +
                                "Неизвестная ошибка.", exception);
        }
    }

    private AuthInfo GetCameraOwnerAuthInfo(SecChannel secChannel)
    {
        try
        {
            CommonConfig commonConfig = _commonConfigReader.GetCommonConfig();

            CloudAccountCredentials credentials = commonConfig.CloudSettings.CloudAccountCredentials;
            // A non-empty cloud account email wins outright: those credentials are used for every
            // channel and the channel bindings are never consulted.
            if (string.IsNullOrEmpty(credentials.UserEmail) == false)
            {
                return new AuthInfo { UserName = credentials.UserEmail, Password = credentials.Password };
            }

            // Checked explicitly so a removed camera gives a readable message instead of the
            // indexer's KeyNotFoundException.
            bool channelNotExistOnServer = commonConfig.ChannelsBindings.ContainsKey(secChannel.Id) == false;
            if (channelNotExistOnServer)
            {
                throw new Exception($"Камеры {secChannel.Name} уже нет на сервере, но всё ещё "
                                    + "пытаемся запустить по ней удалённую аналитику");
            }

            ChannelBindings channelBindings = commonConfig.ChannelsBindings[secChannel.Id];
            // Null when no user is named "root"; then group.Id != null holds for every group and
            // no group is excluded for being root's.
            Guid? rootUserGroupId = commonConfig.Users
                .FirstOrDefault(user => user.Name == "root")?.Group.Id;
            // The query is lazy and is re-evaluated for each user that First tests below.
            IEnumerable<Guid> allowedUserGroupIds = commonConfig.UserGroups
                .Where(group => channelBindings.IsRealTimeForbidden(group) == false
                                && group.Id != rootUserGroupId)
                .Select(group => group.Id);
            // Takes the first user, in Users order, whose group may see real time and is not
            // root's group. Example: groups A forbidden, B root's, C allowed gives the first user
            // in C. Throws InvalidOperationException when there is no such user.
            User cameraOwner = commonConfig.Users.First(user => allowedUserGroupIds.Contains(user.Group.Id));

            return cameraOwner.GetAuthInfo();
        }
        catch (Exception exception)
        {
            // Every failure above, including the missing-channel one, is rethrown here with the
            // original as inner exception.
            throw new Exception("Не смогли получить владельца для камеры, или он отсутствует.", exception);
        }
    }
}
