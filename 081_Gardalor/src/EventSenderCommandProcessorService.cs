/*
 * Relays camera events to one client connection. Once a connection controller is attached, a
 * background loop takes queued events from the session manager, builds a response for each in the
 * chosen format and sends it. Subscribe and unsubscribe commands are answered after the user's
 * real-time access to the camera is checked against a cached config snapshot. On a server config
 * change, the new config is loaded, sessions whose id matches a channel missing from it get a
 * reply, and the snapshot is then swapped. AttachConnectionController must run before the other
 * calls, because it sets the controller and snapshot they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.Util.TaskUtility;

internal class EventSenderCommandProcessorService : IService, IDisposable, IEventSubscriptionService
{
    private readonly CommandResponseFactory _commandResponseFactory;

    private readonly ISessionManager _sessionManager;

    private readonly ICommonConfigController _commonConfigController;

    private readonly ISingleServerConfigReader _singleServerConfigReader;

    private readonly IResponseBuilder _responseBuilder;

    /// <summary>
    /// Set once by AttachConnectionController; every response, including the event loop's, is sent
    /// through it.
    /// </summary>
    private ConnectionController _connectionController;

    private ICommonConfigReader _singleUserConfigProvider;

    /// <summary>
    /// Snapshot read by IsAccessGranted and replaced by ReloadConfigAsync only after the affected
    /// sessions have been sent replies.
    /// </summary>
    private CommonConfig _currentSingleUserConfig;

    /// <summary>
    /// Taken from the latest successful subscribe and shared by every event sent, so a later
    /// subscribe with another format changes it for earlier subscriptions too.
    /// </summary>
    private EventFormat _eventFormat;

    private bool _isStarted;

    private bool _isDisposed;

    private readonly IMcLogger _logger = LoggerFactory.CreateLogger("CommandProcessors");

    /// <summary>
    /// Its token drives the ProcessEventsAsync loop; Dispose cancels it to stop that loop.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    public EventSenderCommandProcessorService(CommandResponseFactory commandResponseFactory, ISessionManager cameraEventsProvider, ICommonConfigController commonConfigController, ISingleServerConfigReader singleServerConfigReader, IResponseBuilder eventResponseConstructor)
    {
        _sessionManager = cameraEventsProvider;
        _commonConfigController = commonConfigController;
        _commandResponseFactory = commandResponseFactory;
        _singleServerConfigReader = singleServerConfigReader;
        _responseBuilder = eventResponseConstructor;
        // The handler stays registered from construction until Dispose removes it.
        _commonConfigController.ConfigOnServerChanged += OnConfigOnServerChanged;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        // The _isDisposed check makes repeated Dispose calls return early; cancelling comes before
        // disposing the token source so the loop sees the cancellation.
        _isStarted = false;
        _isDisposed = true;
        _commonConfigController.ConfigOnServerChanged -= OnConfigOnServerChanged;
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();
        ((IDisposable)_sessionManager).Dispose();
    }

    public void AttachConnectionController(ConnectionController connectionController)
    {
        if (_isDisposed)
        {
            throw new ObjectDisposedException("EventSenderCommandProcessorService");
        }
        if (_isStarted)
        {
            throw new InvalidOperationException("Service is already started");
        }
        // Setting the flag makes attaching one-shot, so a second call throws even with a different
        // controller.
        _isStarted = true;
        _connectionController = connectionController;
        _singleUserConfigProvider = GetConfigProvider(connectionController.GetAuthInfo());
        _currentSingleUserConfig = _singleUserConfigProvider.GetCommonConfig();
        // The event loop is launched without being awaited, so attaching returns without waiting
        // for it.
        TaskLauncher.LaunchTask(StartSendingEventsTask, "Error during sending events in EventSenderCommandProcessorService.");
    }

    public async Task SubscribeEventsAsync(SubscribeEventsCommand subscribeCommand)
    {
        if (_isDisposed)
        {
            throw new ObjectDisposedException("EventSenderCommandProcessorService");
        }
        Guid cameraId = subscribeCommand.SubscribeEventsParams.CameraId;
        // A denied user gets an access-forbidden reply keyed by the request id, and nothing is
        // registered; exceptions from the check reach the caller.
        if (!IsAccessGranted(cameraId))
        {
            await SendResponseAsync(subscribeCommand.RequestId);
            return;
        }
        bool isDto = subscribeCommand.SubscribeEventsParams.EventFormat == EventFormat.Dto;
        // The request id is the subscription key; when TryRegister returns false, the error reply
        // below is sent instead.
        if (_sessionManager.TryRegister(subscribeCommand.RequestId, cameraId, _connectionController.GetAuthInfo(), isDto))
        {
            _eventFormat = subscribeCommand.SubscribeEventsParams.EventFormat;
            CommandResponse response = _commandResponseFactory.CreateEmptySuccessMessage(subscribeCommand);
            await _connectionController.SendResponseAsync(response);
        }
        else
        {
            CommandResponse errorResponse = _commandResponseFactory.CreateErrorMessage("Error while subscribing on events. Possible reasons: subscriber already exists, or RT channel is not initialized yet", subscribeCommand);
            await _connectionController.SendResponseAsync(errorResponse);
        }
    }

    public async Task UnsubscribeEventsAsync(UnsubscribeEventsCommand unsubscribeCommand)
    {
        if (_isDisposed)
        {
            throw new ObjectDisposedException("EventSenderCommandProcessorService");
        }
        // Answers success when the request id is registered and an error otherwise.
        CommandResponse response = _sessionManager.IsRegistered(unsubscribeCommand.RequestId)
            ? _commandResponseFactory.CreateEmptySuccessMessage(unsubscribeCommand)
            : _commandResponseFactory.CreateErrorMessage("Events subscriber not found.", unsubscribeCommand);
        await _connectionController.SendResponseAsync(response);
    }

    private async Task ProcessEventsAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            EventQueueItem item = await _sessionManager.DequeueAsync(cancellationToken);
            // A null item is skipped and the loop checks the token again before waiting for the
            // next one.
            if (item == null)
            {
                continue;
            }
            // Checked again after the await, so an item dequeued while cancellation was underway
            // is not sent.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }
            CommandResponse response;
            // An event that cannot be built into a response is dropped, and the loop moves to the
            // next one.
            if (!_responseBuilder.TryConstructResponse(item.RequestId, CommandType.SubscribeEvents, item.CoreEvent, _eventFormat, out response))
            {
                continue;
            }
            await _connectionController.SendResponseAsync(response);
        }
    }

    private bool IsAccessGranted(Guid cameraId)
    {
        try
        {
            // The user is resolved from the connection's credentials, then checked for a real-time
            // grant on the camera; any exception is logged and rethrown.
            User user = _currentSingleUserConfig.GetAuthorizedUser(_connectionController.GetAuthInfo());
            return _currentSingleUserConfig.IsGrantedRtForUser(user, cameraId);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Error occurred while determinate access to camera");
            throw;
        }
    }

    private ICommonConfigReader GetConfigProvider(AuthInfo authInfo)
    {
        // The configuration this server holds (as StartMediaStreamCommandProcessor reads it); the user is found in it
        // by the connection's credentials (IsAccessGranted).
        return _commonConfigController;
    }

    private async Task SendResponseAsync(Guid requestId)
    {
        CommandResponse response = _commandResponseFactory.CreateAccessForbiddenMessage(requestId);
        await _connectionController.SendResponseAsync(response);
    }

    private async Task SendSubscriberNotFoundAsync(Guid requestId)
    {
        CommandResponse response = _commandResponseFactory.CreateErrorMessage(requestId, CommandType.SubscribeEvents, "Events subscriber not found.");
        await _connectionController.SendResponseAsync(response);
    }

    private void OnConfigOnServerChanged()
    {
        TaskLauncher.LaunchTask(ReloadConfigAsync, "Exception during task execution");
    }

    private async Task ReloadConfigAsync()
    {
        // The new config is loaded through RunLongRunningTaskAsync and awaited; the old snapshot
        // stays in use until the replies below are sent.
        CommonConfig newSingleUserConfig = await TaskLauncher.RunLongRunningTaskAsync<CommonConfig>(LoadSingleUserConfig);
        IEnumerable<Guid> forbiddenCameras = GetForbiddenCameraIds(_currentSingleUserConfig, newSingleUserConfig);
        await RevokeForbiddenCamerasAsync(forbiddenCameras);
        _currentSingleUserConfig = newSingleUserConfig;
    }

    private IEnumerable<Guid> GetForbiddenCameraIds(CommonConfig oldSingleUserConfig, CommonConfig newSingleUserConfig)
    {
        // For example, if the old config has channels A, B and C and the new one has A and C, this
        // yields B. The query is lazy and runs when RevokeForbiddenCamerasAsync enumerates it.
        return oldSingleUserConfig.ChannelsConfig.SecChannels
            .Select(channel => channel.Id)
            .Where(channelId => !newSingleUserConfig.ChannelsConfig.HasSecChannel(channelId));
    }

    private async Task RevokeForbiddenCamerasAsync(IEnumerable<Guid> forbiddenCameras)
    {
        // Sessions are copied into a list once, and then each forbidden id collects the sessions
        // whose SessionId equals it.
        List<SessionInfo> sessions = _sessionManager.GetSessions().ToList();
        List<SessionInfo> affectedSessions = new List<SessionInfo>();
        foreach (Guid cameraId in forbiddenCameras)
        {
            affectedSessions.AddRange(sessions.Where(session => session.SessionId == cameraId));
        }
        foreach (SessionInfo session in affectedSessions)
        {
            // A session that is still registered gets an access-forbidden reply and any other gets
            // a not-found reply; both use ConnectionId as the request id.
            if (_sessionManager.IsRegistered(session.ConnectionId))
            {
                await SendResponseAsync(session.ConnectionId);
            }
            else
            {
                await SendSubscriberNotFoundAsync(session.ConnectionId);
            }
        }
    }

    private Task StartSendingEventsTask()
    {
        // Binds the loop to the service's cancellation token so that Dispose can end it.
        return ProcessEventsAsync(_cancellationTokenSource.Token);
    }

    private CommonConfig LoadSingleUserConfig()
    {
        // Reads again from the provider that AttachConnectionController chose.
        return _singleUserConfigProvider.GetCommonConfig();
    }
}
