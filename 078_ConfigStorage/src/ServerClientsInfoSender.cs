/// <summary>
/// Periodically reports the state of the connected clients to the config storage. Start launches a
/// background loop that asks ClientsInfoCollector for the connections and queries each client for
/// its monitor info through RemoteCommandDispatcher. It adds user rights from the common config and
/// sends the serialized ServerRemoteClientsInfo with the server id through the storage settings,
/// pausing 2000 ms between passes. Stop, or a later Start, cancels the token, and the loop ends at
/// its next check or delay. Other errors are logged and the loop carries on.
/// </summary>
internal class ServerClientsInfoSender
{
private readonly IConfigServiceHost _serverProvidingService;
private readonly IServiceInitializer _configStorageService;
private readonly Gardalor.Config.ICommonConfigReader _commonConfigReader;

private System.Threading.CancellationTokenSource _cancellationTokenSource;
/// <summary>
/// Pause in milliseconds after each pass finishes, so passes never overlap; a pass taking 500 ms
/// gives a new start about every 2500 ms.
/// </summary>
private int _sendInterval = 2000;

public ServerClientsInfoSender(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, Gardalor.Config.ICommonConfigReader commonConfigReader)
{
if (serverProvidingService == null)
{
throw new System.ArgumentNullException("serverProvidingService");
}
_serverProvidingService = serverProvidingService;
_configStorageService = configStorageService;
_commonConfigReader = commonConfigReader;
}

public void Start()
{
ClientsInfoCollector collector = new ClientsInfoCollector(_serverProvidingService);
// Cancelling any earlier source first means a second Start does not leave two loops running.
_cancellationTokenSource?.Cancel();
_cancellationTokenSource = new System.Threading.CancellationTokenSource();
System.Threading.CancellationToken cancellationToken = _cancellationTokenSource.Token;
// The loop task is not awaited; only the token decides when it ends.
System.Threading.Tasks.Task.Run(() =>
{
return SendLoopAsync(collector, cancellationToken);
});
}

/// <summary>Ends the sending loop (the server's stop).</summary>
public void Stop()
{
_cancellationTokenSource?.Cancel();
}

private async System.Threading.Tasks.Task SendLoopAsync(ClientsInfoCollector collector, System.Threading.CancellationToken cancellationToken)
{
try
{
// Cancellation is checked before each pass and also ends the Delay, which throws
// OperationCanceledException into the outer catch and leaves the loop quietly.
while (!cancellationToken.IsCancellationRequested)
{
try
{
await CollectAndSendAsync(collector).ConfigureAwait(false);
}
catch (System.OperationCanceledException)
{
throw;
}
catch (System.Exception ex)
{
// Any other failure of a pass is logged, and the loop goes on to the next pass after the delay.
LoggerHub.LogExceptionWithMessage(ex, "Ошибка при отправке данных о клиенте на ЕХК");
}
await System.Threading.Tasks.Task.Delay(_sendInterval, cancellationToken).ConfigureAwait(false);
}
}
catch (System.OperationCanceledException)
{
}
}

private System.Threading.Tasks.Task CollectAndSendAsync(ClientsInfoCollector collector)
{
// LongRunning asks the scheduler for a dedicated thread, since a pass makes blocking calls to each
// client one after another.
System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(delegate
{
try
{
System.Collections.Generic.IEnumerable<Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo> remoteConnectionsInfo = collector.GetRemoteConnections();
System.Guid serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
System.Collections.Generic.List<Gardalor.ClientServer.RemoteClientControl.RemoteClientInfo> list = new System.Collections.Generic.List<Gardalor.ClientServer.RemoteClientControl.RemoteClientInfo>();
Gardalor.Config.CommonConfig commonConfig = null;
if (_commonConfigReader.GetCommonConfig() != null)
{
commonConfig = _commonConfigReader.GetCommonConfig();
}
foreach (Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo connectionInfo in remoteConnectionsInfo)
{
try
{
Gardalor.ClientServer.RemoteClientControl.Processors.GetMonitorInfoProcessor getMonitorInfoProcessor = new Gardalor.ClientServer.RemoteClientControl.Processors.GetMonitorInfoProcessor
{
MonitorId = connectionInfo.MonitorId
};
// The dispatcher asks the client side for its monitor info; if that throws or returns null, the
// client is skipped and left out of the report.
RemoteCommandDispatcher remoteProcessingServices = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
Gardalor.ClientServer.RemoteClientControl.ClientMonitorInfo clientMonitorInfo = null;
try
{
clientMonitorInfo = (Gardalor.ClientServer.RemoteClientControl.ClientMonitorInfo)remoteProcessingServices.ExecuteOnClientSide(getMonitorInfoProcessor);
}
catch (System.Exception ex)
{
LoggerHub.LogExceptionWithMessage(ex, string.Format("error get clients info (ExecuteForCurrentServer) {0}", getMonitorInfoProcessor.ClientIp));
}
if (clientMonitorInfo == null)
{
continue;
}
Gardalor.ClientServer.RemoteClientControl.RemoteClientUserRights remoteClientUserRights = ServerClientsInfoSender.GetRemoteClientUserRights(connectionInfo, commonConfig);
Gardalor.ClientServer.RemoteClientControl.RemoteClientInfo item = new Gardalor.ClientServer.RemoteClientControl.RemoteClientInfo(clientMonitorInfo.ActiveGridMode, clientMonitorInfo.MonitoringGridInfo, connectionInfo, remoteClientUserRights);
list.Add(item);
}
catch (System.Exception ex)
{
// A failure for one client is logged with its ip, monitor id and user name and does not stop the
// other clients.
LoggerHub.LogExceptionWithMessage(ex, string.Concat(string.Format("error while processing client; ip = {0}, ", connectionInfo.IpAddress), string.Format("monitorId = {0}, userName = {1}", connectionInfo.MonitorId, connectionInfo.UserName)));
}
}
// The report is built even when no client answered, so a send is still attempted with an empty
// list and the server id.
string value = ResponseSerializer.Serialize(new Gardalor.ClientServer.RemoteClientControl.ServerRemoteClientsInfo(serverId, list));
try
{
// Only ConfigStorageException from loading the settings or sending is logged here; other
// exceptions reach the catch that covers the whole pass.
_serverProvidingService.StorageService.LoadStorageSettings().SendServerUrl(value, serverId);
}
catch (Gardalor.ConfigProviding.ConfigStorageException ex)
{
LoggerHub.LogExceptionWithMessage(ex, "Ошибка при отправке данных о клиенте на ЕХК");
}
}
catch (System.Exception ex)
{
LoggerHub.LogExceptionWithMessage(ex, "ServerClientsInfoService. Error while collect and send info about all clients");
}
}, System.Threading.Tasks.TaskCreationOptions.LongRunning);
task.Start();
return task;
}

/// <summary>
/// Starts from default rights and returns them unchanged when there is no common config, no auth
/// info for the connection, or no user authorized by it; otherwise copies
/// MessengerCanReceiveMessages from the user's group.
/// </summary>
private static Gardalor.ClientServer.RemoteClientControl.RemoteClientUserRights GetRemoteClientUserRights(Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo remoteConnectionInfo, Gardalor.Config.CommonConfig commonConfig)
{
Gardalor.ClientServer.RemoteClientControl.RemoteClientUserRights remoteClientUserRights = new Gardalor.ClientServer.RemoteClientControl.RemoteClientUserRights();
if (commonConfig == null)
{
return remoteClientUserRights;
}
if (remoteConnectionInfo.AuthInfo == null)
{
return remoteClientUserRights;
}
Gardalor.Config.User user = commonConfig.GetAuthorizedUser(remoteConnectionInfo.AuthInfo);
if (user != null)
{
remoteClientUserRights.MessengerCanReceiveMessages = user.Group.MessengerCanReceiveMessages;
}
return remoteClientUserRights;
}
}
