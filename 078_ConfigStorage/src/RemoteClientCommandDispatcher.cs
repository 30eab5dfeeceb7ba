/*
 * Routes a command either to local execution or to a connected client, depending on whether this
 * server reports itself as a transcoder; when it does not, the whole processor is forwarded to the
 * transcoding server together with the caller's AuthInfo. For client-side processors,
 * ExecuteOnClientSide registers a wait handle under the processor Id, sends a core event over the
 * matching client channel and blocks. It unblocks when SetCommandResult stores the reply under the
 * same Id and signals. Both dictionaries are static, so every dispatcher instance shares pending
 * commands, and all access to them is serialized by locking WaitHandles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.RequestProcessors;

internal class RemoteClientCommandDispatcher
{
    /// <summary>
    /// Keyed by ClientSideProcessor.Id; an entry exists only while ExecuteOnClientSide is waiting
    /// for that command.
    /// </summary>
    private static readonly Dictionary<Guid, ManualResetEvent> WaitHandles = new Dictionary<Guid, ManualResetEvent>();
    /// <summary>
    /// Filled by SetCommandResult only for Ids that still have a wait handle; emptied in
    /// ExecuteOnClientSide's finally block.
    /// </summary>
    private static readonly Dictionary<Guid, RemoteClientCommandResult> CommandResults = new Dictionary<Guid, RemoteClientCommandResult>();

    private readonly IConfigService _serverProvidingService;
    private readonly IConfigSynchronizer _configSynchronizer;

    public RemoteClientCommandDispatcher(IConfigService serverProvidingService, IConfigSynchronizer configSynchronizer)
    {
        if (serverProvidingService == null)
            throw new ArgumentNullException("serverProvidingService");
    
        _serverProvidingService = serverProvidingService;
        // Only FindClientChannel uses this, and only when the processor has no MonitorId.
        _configSynchronizer = configSynchronizer;
    }

    public object ExecuteCommand(CommandProcessor commandProcessor, CommandProcessorExecContext context, AuthInfo authInfo)
    {
        if (commandProcessor == null)
            throw new ArgumentNullException("commandProcessor");
        if (authInfo == null)
            throw new ArgumentNullException("authInfo");

        // The context argument is used only on this local path; neither the client-side nor the
        // redirect path receives it.
        if (_serverProvidingService.ServerInfo.IsTranscoder()) // свой сервер == транскодер
        {
            var clientSideProcessor = commandProcessor as ClientSideProcessor;
            if (clientSideProcessor == null)
                return commandProcessor.Execute(context);
            else
            {
                return ExecuteOnClientSide(clientSideProcessor);
            }
        }
        else // чужой сервер == не транскодер
        {
            return RedirectToTranscodingServer(commandProcessor, authInfo);
        }
    }

    private CommonConfig GetConfigFromBackup()
    {
        return _serverProvidingService.ConfigBackup.GetConfig();
    }

    /// <summary>
    /// Посылка команды на клиентскую часть для выполнения
    /// </summary>
    /// <param name="clientSideProcessor">Обработчик команды на стороне клиента</param>
    /// <returns>Результат выполнения команды на клиенте</returns>
    public object ExecuteOnClientSide(ClientSideProcessor clientSideProcessor)
    {
        if (clientSideProcessor == null)
            throw new ArgumentNullException("clientSideProcessor");

        ManualResetEvent waitHandle = new ManualResetEvent(false);
        lock (WaitHandles)
        {
            // Registered before the event is sent so that a very fast reply still finds its
            // handle; a second pending command with the same Id makes Add throw ArgumentException.
            WaitHandles.Add(clientSideProcessor.Id, waitHandle);
        }
        try
        {
            // The sender id comes from the backup config; First throws InvalidOperationException
            // if no server there has the id returned by GetServerId. The processor itself is the
            // payload.
            var coreEvent =
                CoreEvent.CreateSystemEvent(
                    new UnifiedExternalCommandEvent(GetConfigFromBackup().Servers.First(x => x.Id == CameraStatisticsContextFactory.GetServerId()).Id, (ClientCommandPayload)clientSideProcessor, clientSideProcessor.MonitorId),
                    EventInitiatorFactory.GetInitiator(SystemInitiatorTypes.TranscoderServer),
                    EventCategories.Undefined);
            SendCoreEventToClient(clientSideProcessor, coreEvent);

            // The finally block still runs on this early return, so the handle is unregistered and
            // no result is ever awaited.
            if (clientSideProcessor.DisableDeliveryNotification)
                return null;

            // Blocks the calling thread for at most 60000 ms.
            if (!waitHandle.WaitOne(60000))
                throw new TimeoutException(
                    string.Format("Не дождались ответа клиента, ip = {0}", clientSideProcessor.ClientIp));

            RemoteClientCommandResult commandResult;
            lock (WaitHandles)
            {
                // The entry is present because SetCommandResult adds it before calling Set, under
                // the same lock.
                commandResult = CommandResults[clientSideProcessor.Id];
            }
            // A client-side failure reaches the caller as ExecuteException with the client's
            // exception as inner exception.
            if (commandResult.ExecutionException != null)
                throw new ExecuteException(
                    "Произошла ошибка выполнения команды на стороне клиента",
                    commandResult.ExecutionException);
            return commandResult.ResultObject;
        }
        finally
        {
            // Because cleanup happens on every exit, a reply arriving after a timeout finds no
            // handle and is dropped.
            lock (WaitHandles)
            {
                WaitHandles.Remove(clientSideProcessor.Id);
                CommandResults.Remove(clientSideProcessor.Id);
            }
            waitHandle.Dispose();
        }
    }

    /// <summary>
    /// Уведомление "выполнения" команды на клиенте
    /// </summary>
    /// <param name="remoteClientCommandResult">Результат выполнения команды</param>
    public void SetCommandResult(RemoteClientCommandResult remoteClientCommandResult)
    {
        if (remoteClientCommandResult == null)
            throw new ArgumentNullException("remoteClientCommandResult");

        lock (WaitHandles)
        {
            ManualResetEvent waitHandle;
            // Replies for unknown or already finished Ids are ignored; a second reply for an Id
            // still being awaited makes CommandResults.Add throw ArgumentException.
            if (WaitHandles.TryGetValue(remoteClientCommandResult.RemoteClientCommandId, out waitHandle))
            {
                CommandResults.Add(
                    remoteClientCommandResult.RemoteClientCommandId,
                    remoteClientCommandResult);
                waitHandle.Set();
            }
        }
    }

    /// <summary>
    /// Any failure is logged and rethrown to the caller.
    /// </summary>
    private object RedirectToTranscodingServer(CommandProcessor commandProcessor, AuthInfo authInfo)
    {
        try
        {
            ServerLocation transcodingServerLocation = _serverProvidingService.ServerInfo.GetTranscodingServer().StorageLocation;
            var protocol = NetworkProtocolProvider.GetProtocol();
            return ServerRequestSender.Send(
                new RedirectClientSideProcessorRequest(
                    new ServerUrls(transcodingServerLocation, protocol),
                    authInfo,
                    commandProcessor));
        }
        catch (Exception x)
        {
            ErrorReporter.LogError(x, "fdkgkgfm,dgfldgffdg");
            // Rethrowing with throw; keeps the original stack trace.
            throw;
        }
        return null;
    }

    private void SendCoreEventToClient(ClientSideProcessor clientSideProcessor, CoreEvent coreEvent)
    {
        ClientChannel clientChannel = FindClientChannel(clientSideProcessor);
        // Thrown before any wait starts; ExecuteOnClientSide's finally still removes the handle.
        if (clientChannel == null)
            throw new ClientNotFoundExecuteException("Не найден подходящий инфо-канал для отправки события, содержащего команду");
        clientChannel.SendEvent(coreEvent);
    }

    /// <summary>
    /// Is clientInfo a suitable client info for an executing clientSideProcessor?
    /// </summary>
    private bool IsSuitableClient(ClientSideProcessor clientSideProcessor, RemoteClientInfo clientInfo)
    {
        // A client IP, when set, takes precedence and the login is not compared; either way the
        // monitor number must also match.
        if (!string.IsNullOrEmpty(clientSideProcessor.ClientIp))
            return clientInfo.RemoteConnectionInfo.IpAddress.Equals(clientSideProcessor.ClientIp) && clientInfo.MonitorInfo.MonitorNum == clientSideProcessor.Monitor;
        if (!string.IsNullOrEmpty(clientSideProcessor.ClientLogin))
            return clientSideProcessor.ClientLogin.Equals(clientInfo.RemoteConnectionInfo.UserName) && clientInfo.MonitorInfo.MonitorNum == clientSideProcessor.Monitor;
        // With neither IP nor login set, no client qualifies, so FindClientChannel returns null.
        return false;
    }

    private ClientChannel FindClientChannel(ClientSideProcessor clientSideProcessor)
    {
        Guid monitorId = clientSideProcessor.MonitorId;
        // Deferred query: the registry is read again each time it is enumerated, once per branch
        // below.
        var availableClientChannels =
            ChannelRegistry.GetChannels()
            .Where(x => x.Value.GetChannel() is ClientChannel)
            .Select(x => x.Value.GetChannel())
            .Cast<ClientChannel>();

        // Если явно указан монитор (при вызове этого метода выбор монитора поддерживается только в клиенте удалённого доступа), то компьютеры ищем только в нём.
        if (clientSideProcessor.MonitorId != Guid.Empty)
        {
            // With an explicit monitor the remote-client info is not consulted at all.
            return availableClientChannels.FirstOrDefault(a => a.ClientData.MonitorId == monitorId);
        }

        var systemClientsInfo = _configSynchronizer.RemoteClientsInfoProvider.GetSystemRemoteClientsInfo();
        // Only desktop clients of this server that pass IsSuitableClient are candidates.
        var allRemoteClients = systemClientsInfo.GetAllDesktopClientsInfo(CameraStatisticsContextFactory.GetServerId()).Where(a =>
            IsSuitableClient(clientSideProcessor, a)).ToList();
        if (!allRemoteClients.Any())
        {
            // No client found
            return null;
        }
        // Only the first candidate is used; the result is still null if no channel is registered
        // for its monitor.
        return
            availableClientChannels.FirstOrDefault(
                a => a.ClientData.MonitorId == allRemoteClients.First().RemoteConnectionInfo.MonitorId);
    }
}
