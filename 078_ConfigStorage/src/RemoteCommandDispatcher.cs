/*
 * Runs a command locally, on a remote client, or on the storage server, depending on whether local
 * storage is available and whether the command is a client-side processor. Client-side commands
 * are wrapped in a system core event and sent over the matching client channel. The calling thread
 * then blocks on a per-command event until OnRemoteCommandCompleted stores the client's result
 * under the same command id. The two static dictionaries hold that exchange, are shared by every
 * dispatcher instance, and are guarded together by locking the event dictionary.
 */
using System;

using Gardalor;

using ConfigStorage.RequestProcessors;

using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.RealTimeFrameProviding;
using CoreEvent = Gardalor.RealTimeFrameProviding.CoreEvent;
using EventCategories = Gardalor.RealTimeFrameProviding.EventCategories;
using ClientSideProcessor = Gardalor.ClientServer.RemoteClientControl.Processors.ClientSideProcessor;
using RemoteClientCommandResult = Gardalor.ClientServer.RemoteClientControl.RemoteClientCommandResult;
using RemoteClientInfo = Gardalor.ClientServer.RemoteClientControl.RemoteClientInfo;
using RedirectClientSideProcessorRequest = Gardalor.ClientServer.RemoteClientControl.RedirectClientSideProcessorRequest;

internal class RemoteCommandDispatcher
{
    #region Поля

    /// <summary>
    /// Maps each pending client-side command id to the event its caller waits on; its monitor also
    /// guards _resultByIdList.
    /// </summary>
    private readonly static Dictionary<Guid, ManualResetEvent> _lockObjectListById =
        new Dictionary<Guid, ManualResetEvent>();

    /// <summary>
    /// Results reported by clients, keyed by command id; an entry lives only between
    /// OnRemoteCommandCompleted and the cleanup in ExecuteOnClientSide.
    /// </summary>
    private readonly static Dictionary<Guid, RemoteClientCommandResult>
        _resultByIdList = new Dictionary<Guid, RemoteClientCommandResult>();

    private readonly IConfigServiceHost _serverProvidingService;
    private readonly IServiceInitializer _serviceInitializer;

		#endregion

    #region Конструктор
    
    public RemoteCommandDispatcher(IConfigServiceHost serverProvidingService,
                                   IServiceInitializer serviceInitializer)
    {
    if (serverProvidingService == null)
    {
    throw new ArgumentNullException("serverProvidingService");
    }
    _serverProvidingService = serverProvidingService;
    _serviceInitializer = serviceInitializer;
}

#endregion

		#region Общие методы

    /// <summary>
    /// With storage available, plain processors run here with the context and client-side
    /// processors go to a client; otherwise the command and auth info are forwarded to the storage
    /// server and its reply is returned.
    /// </summary>
    public object ExecuteCommand(CommandProcessor commandProcessor,
                                 CommandContext commandContext,
                                 AuthInfo authInfo)
    {
    if (commandProcessor == null)
    {
        throw new ArgumentNullException("commandProcessor");
    }
    if (authInfo == null)
    {
        throw new ArgumentNullException("authInfo");
    }
    if (_serverProvidingService.StorageService.IsStorageAvailable())
    {
        var clientSideProcessor = commandProcessor as ClientSideProcessor;
        if (clientSideProcessor == null)
        {
            return commandProcessor.Execute(commandContext);
        }
        return ExecuteOnClientSide(clientSideProcessor);
    }
    return RedirectToStorage(commandProcessor, authInfo);
}

private CommonConfig GetConfigFromBackup()
{
    return _serverProvidingService.ConfigStorageService.GetConfig();
}

    public object ExecuteOnClientSide(ClientSideProcessor clientSideProcessor)
    {
    if (clientSideProcessor == null)
    {
        throw new ArgumentNullException("clientSideProcessor");
    }
    // The event is registered before the command is sent, so a reply that arrives quickly still
    // finds a waiter, because OnRemoteCommandCompleted drops results for unregistered ids. Add
    // throws if a command with the same id is already pending.
    var manualResetEvent = new ManualResetEvent(false);
    lock (_lockObjectListById)
    {
        _lockObjectListById.Add(
            clientSideProcessor.Id, manualResetEvent);
    }
    try
    {
        // The server id read from the single-server config must match a server in the backup
        // config, otherwise First throws and the finally block still unregisters the command.
        CoreEvent coreEvent = CoreEvent.CreateSystemEvent(new UnifiedExternalCommandEvent(
            GetConfigFromBackup().Servers.First(
                x => x.Id == _serverProvidingService.SingleServerConfigReader.TryGetServerId()).Id,
                        (ClientCommandPayload)clientSideProcessor, clientSideProcessor.MonitorId),
        InitiatorProvider.GetInitiator(
            Gardalor.SystemInitiatorTypes.InfoProvidingRule), EventCategories.None);
        SendCoreEventToClient(clientSideProcessor, coreEvent);
        // Commands without delivery notification return null at once; the finally block removes
        // the registration, so any later reply is ignored.
        if (clientSideProcessor.DisableDeliveryNotification)
        {
            return null;
        }
        // Waits up to 60 seconds (60000 ms) for the client's reply before failing with a timeout.
        if (!manualResetEvent.WaitOne((int)TimeSpan.FromSeconds(60.0).TotalMilliseconds))
        {
            throw new TimeoutException($"Не дождались ответа клиента, ip = {clientSideProcessor.ClientIp}");
        }
        // The result is read under the same lock as its insertion; an exception from the client is
        // rethrown wrapped so the caller sees an execution failure.
        lock (_lockObjectListById)
        {
            var remoteClientCommandResult = _resultByIdList[
                clientSideProcessor.Id];
            if (remoteClientCommandResult.ExecutionException != null)
            {
                throw new ExecuteException(
                    "Произошла ошибка выполнения команды на стороне клиента",
                                             remoteClientCommandResult.ExecutionException);
            }
            return remoteClientCommandResult.ResultObject;
        }
    }
    finally
    {
        // Runs on every exit path, including timeouts and send failures, so ids and results do not
        // pile up in the shared dictionaries.
        lock (_lockObjectListById)
        {
            _lockObjectListById.Remove(
                clientSideProcessor.Id);
            _resultByIdList.Remove(
                clientSideProcessor.Id);
        }
        manualResetEvent.Dispose();
    }
}

    /// <summary>
    /// Stores the result and wakes the waiting caller only if that command id is still registered,
    /// so late or unknown results are discarded.
    /// </summary>
    public void OnRemoteCommandCompleted(RemoteClientCommandResult remoteClientCommandResult)
    {
    if (remoteClientCommandResult == null)
    {
        throw new ArgumentNullException("remoteClientCommandResult");
    }
    lock (_lockObjectListById)
    {
        ManualResetEvent manualResetEvent;
        if (_lockObjectListById.TryGetValue(
               remoteClientCommandResult.RemoteClientCommandId, out manualResetEvent))
        {
            _resultByIdList.Add(
                remoteClientCommandResult.RemoteClientCommandId, remoteClientCommandResult);
            manualResetEvent.Set();
        }
    }
}

private object RedirectToStorage(CommandProcessor commandProcessor,
                                 AuthInfo authInfo)
{
    // Any failure during forwarding is logged and rethrown, so the caller receives the exception
    // rather than null.
    try
    {
        var request = new RedirectClientSideProcessorRequest(
          new ServerUrls(_serverProvidingService.StorageService.GetStorageInfo().StorageUrl),
                                                              authInfo, commandProcessor);
        return ServerExecutor.Execute(
               request);
    }
    catch (Exception exception)
    {
        ErrorLogger.LogError(exception,
                             "fdkgkgfm,dgfldgffdg");
        throw;
    }
    return null;
}

private void SendCoreEventToClient(ClientSideProcessor clientSideProcessor, CoreEvent coreEvent)
{
    var serverSideInfoProvider = FindClientChannel(clientSideProcessor);
    if (serverSideInfoProvider == null)
    {
        throw new ClientNotFoundExecuteException(
        "Не найден подходящий инфо-канал для отправки события, содержащего команду");
    }
    serverSideInfoProvider.SendEvent(coreEvent);
}

/// <summary>
/// An IP address, when set, takes precedence over the login; with neither set no client matches. In
/// both cases the monitor number must also be equal, so one client with two monitors gives two
/// separate targets.
/// </summary>
private bool IsMatchingClient(ClientSideProcessor clientSideProcessor, RemoteClientInfo clientInfo)
{
    if (!string.IsNullOrEmpty(clientSideProcessor.ClientIp))
    {
        return clientInfo.RemoteConnectionInfo.IpAddress.Contains(clientSideProcessor.ClientIp) &&
         clientInfo.MonitorInfo.MonitorNum == clientSideProcessor.Monitor;
    }
    return !string.IsNullOrEmpty(clientSideProcessor.ClientLogin) &&
     clientSideProcessor.ClientLogin.Equals(clientInfo.RemoteConnectionInfo.UserName) &&
     clientInfo.MonitorInfo.MonitorNum == clientSideProcessor.Monitor;
}

/// <summary>
/// Only ClientChannel instances are considered. An explicit monitor id selects the channel
/// directly; otherwise the remote clients of this server are filtered by IsMatchingClient and the
/// monitor id of the first match picks the channel.
/// </summary>
private ClientChannel FindClientChannel(ClientSideProcessor clientSideProcessor)
{
    IEnumerable<ClientChannel> enumerable =
        (from x in ChannelRegistry.GetChannels()
       where x.Value.GetChannel() is ClientChannel
       select x.Value.GetChannel()).Cast<ClientChannel>();
    if (clientSideProcessor.MonitorId != Guid.Empty)
    {
        return enumerable.FirstOrDefault(
            channel => channel.ClientData.MonitorId == clientSideProcessor.MonitorId);
    }
    SystemRemoteClientsInfo systemRemoteClientsInfo =
        _serviceInitializer.StorageStatus.GetRemoteClientsInfo();
    List<RemoteClientInfo> list = (from x in systemRemoteClientsInfo.GetAllRemoteClientsInfo(
                                   _serverProvidingService.SingleServerConfigReader.TryGetServerId())
                                   where IsMatchingClient(clientSideProcessor, x)
                                   select x).ToList();
		// No matching remote client yields null, which SendCoreEventToClient turns into
		// ClientNotFoundExecuteException.
		if (!list.Any())
    {
    return null;
}
return enumerable.FirstOrDefault((channel) => channel.ClientData.MonitorId == list.First().RemoteConnectionInfo.MonitorId);
}

		#endregion
}
