using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.NewArchive;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;


class RemoteClientCommandDispatcher
{
	private readonly ISingleServerConfigService _serverProvidingService;
	private readonly IConfigStorageService _wcfServices;

	public RemoteClientCommandDispatcher(ISingleServerConfigService serverProvidingService,
														IConfigStorageService wcfServices)
	{
		if (serverProvidingService == null)
			throw new ArgumentNullException("serverProvidingService");
		_serverProvidingService = serverProvidingService;
		_wcfServices = wcfServices;
	}

	/// <summary>
	/// Реализация интерфейса обработчика запросов ко ClientSideProcessor'У
	/// </summary>
	/// <param name="clientSideProcessor">Экземпляр обработчика запросов ClientSideProcessor</param>
	/// <param name="authInfo">Информация об аутентификации Пользователя</param>
	/// <returns>Результат выполнения команды</returns>
	public object ExecuteClientSideProcessor(ClientSideProcessor clientSideProcessor, AuthInfo authInfo)
	{
		if (clientSideProcessor == null)
			throw new ArgumentNullException("clientSideProcessor");

		if (authInfo == null)
			throw new ArgumentNullException("authInfo");

		if (_serverProvidingService.ServerSettings.IsMaster())
			return ExecuteOnClientAndWait(clientSideProcessor);

		return ProcessByRegular(clientSideProcessor, authInfo);
	}

	/// <summary>
	/// Метод перенаправления запроса новому обработчику запросов базы конфигурации
	/// </summary>
	/// <param name="clientSideProcessor">Экземпляр обработчика запросов ClientSideProcessor</param>
	/// <param name="authInfo">Информация об аутентификации Пользователя</param>
	/// <returns>Результат выполнения команды</returns>
	private object ProcessByRegular(ClientSideProcessor clientSideProcessor, AuthInfo authInfo)
	{
		try
		{
			return ServerRequestSender.ProcessServerRequest(new RedirectClientSideProcessorRequest(_serverProvidingService.ServerSettings.GetCommonConfig().StorageUrl, authInfo, clientSideProcessor));
		}
		catch (Exception ex)
		{
			ApplicationLog.LogException(ex, "fdkgkgfm,dgfldgffdg");
			throw;
		}
	}

	private CommonConfig GetConfigFromBackup()
	{
		return _serverProvidingService.ConfigBackup.GetConfig();
	}

	/// <summary>
	/// Метод обработки запроса к ClientSideProcessor'у
	/// </summary>
	/// <param name="clientSideProcessor">Экземпляр обработчика запросов ClientSideProcessor</param>
	/// <returns>Результат выполнения команды</returns>
	public object ExecuteOnClientAndWait(ClientSideProcessor clientSideProcessor)
	{
		if (clientSideProcessor == null)
			throw new ArgumentNullException("clientSideProcessor");
		var remoteClientCommandWaitingHandle = new ManualResetEvent(false);
		lock (RemoteClientCommandWaitingHandles)
			RemoteClientCommandWaitingHandles.Add(clientSideProcessor.Id, remoteClientCommandWaitingHandle);

		try
		{
			var coreEvent = CoreEvent.CreateSystemEvent(
																							new UnifiedExternalCommandEvent(
																																		GetConfigFromBackup().Servers.First(x => x.Id == ChannelRegistry.GetServerId()).Id,
																																		clientSideProcessor,
																																		clientSideProcessor.MonitorId
																																		)
																							, InitiatorResolver.GetInitiator(SystemInitiatorTypes.Server), EventCategories.Internal);

			SendCoreEventToClient(clientSideProcessor, coreEvent);

			if (clientSideProcessor.DisableDeliveryNotification)
				return null;

			if (!remoteClientCommandWaitingHandle.WaitOne(60000))
				throw new TimeoutException("Не дождались ответа клиента");

			RemoteClientCommandResult remoteClientCommandResult;

			lock (RemoteClientCommandWaitingHandles)
				remoteClientCommandResult = ExecutedRemoteClientCommands[clientSideProcessor.Id];
			if (remoteClientCommandResult.ExecutionException != null)
				throw new ExecuteException("Произошла ошибка выполнения команды на стороне клиента", remoteClientCommandResult.ExecutionException);

			return remoteClientCommandResult.ResultObject;
		}
		finally
		{
			lock (RemoteClientCommandWaitingHandles)
			{
				RemoteClientCommandWaitingHandles.Remove(clientSideProcessor.Id);
				ExecutedRemoteClientCommands.Remove(clientSideProcessor.Id);
			}
			remoteClientCommandWaitingHandle.Dispose();
		}
	}

	private static readonly Dictionary<Guid, ManualResetEvent> RemoteClientCommandWaitingHandles = new Dictionary<Guid, ManualResetEvent>();
	private static readonly Dictionary<Guid, RemoteClientCommandResult> ExecutedRemoteClientCommands = new Dictionary<Guid, RemoteClientCommandResult>();

	/// <summary>
	/// Обновить статус выполнения команды, уведомить инициатора об этом
	/// </summary>
	/// <param name="remoteClientCommandResult">Результат выполнения команды, который нужно применить</param>
	public void CompleteClientCommand(RemoteClientCommandResult remoteClientCommandResult)
	{
		if (remoteClientCommandResult == null)
			throw new ArgumentNullException("remoteClientCommandResult");

		lock (RemoteClientCommandWaitingHandles)
		{
			ManualResetEvent remoteClientCommandWaitingHandle;
			if (RemoteClientCommandWaitingHandles.TryGetValue(remoteClientCommandResult.RemoteClientCommandId, out remoteClientCommandWaitingHandle))
			{
				ExecutedRemoteClientCommands.Add(remoteClientCommandResult.RemoteClientCommandId, remoteClientCommandResult);
				remoteClientCommandWaitingHandle.Set();
			}
		}
	}

	/// <summary>
	/// Найти является ли текущий ClientSideProcessor экземпляром целевого обработчика, обрабатывающим запросы для 
	/// сервера Gardalor.ClientServer.RemoteClientControl.RemoteClientInfo
	/// </summary>
	/// <param name="clientSideProcessor">Текущий экземпляр обработчика</param>
	/// <param name="serverRemoteClientsInfo">Информационный объект, содержащий данные о запущенных экземплярах клиентских приложений</param>
	/// <returns>true, если текущий экземпляр обработчика является обработчиком запросов от клиента, отправившего запрос</returns>
	private bool IsClientRequestProcessingTarget(ClientSideProcessor clientSideProcessor, ServerRemoteClientsInfo serverRemoteClientsInfo)
	{
		return serverRemoteClientsInfo.ConnectedToServerRemoteClients.Exists(a => IsInfoMonitorRequestProcessingTarget(clientSideProcessor, a) || IsMonitorNumberRequestProcessingTarget(clientSideProcessor, a));
	}

	/// <summary>
	/// Отправка события того, что нужно выполнить команду на стороне VideoServer'а и отправить его ClientSideProcessor'у
	/// </summary>
	/// <param name="clientSideProcessor">Обработчик запросов данных</param>
	/// <param name="coreEvent">Событие, которое нужно отправить</param>
	private void SendCoreEventToClient(ClientSideProcessor clientSideProcessor, CoreEvent coreEvent)
	{
		ClientSideProcessingService clientSideProcessingService = FindRemoteClientProcessingService(clientSideProcessor);

		if (clientSideProcessingService == null)
		{
			throw new ClientNotFoundExecuteException("Не найден подходящий инфо-канал для отправки события, содержащего команду");
		}

		clientSideProcessingService.SendEvent(coreEvent);
	}

	/// <summary>
	/// Найти является ли текущий ClientSideProcessor экземпляром целевого обработчика по идентификатору монитора
	/// </summary>
	/// <param name="clientSideProcessor">Текущий экземпляр обработчика</param>
	/// <param name="remoteClientInfo">ИД монитора в котором был запущен клиент</param>
	/// <returns>true, если текущий экземпляр обработчика является обработчиком запросов от клиента, отправившего запрос</returns>
	private bool IsInfoMonitorRequestProcessingTarget(ClientSideProcessor clientSideProcessor, RemoteClientInfo remoteClientInfo)
	{
		return clientSideProcessor.MonitorId != Guid.Empty && clientSideProcessor.MonitorId == remoteClientInfo.RemoteConnectionInfo.MonitorId;
	}


	/// <summary>
	/// Найти является ли текущий ClientSideProcessor экземпляром целевого обработчика по IP, имени пользователя и номеру монитора
	/// </summary>
	/// <param name="clientSideProcessor">Текущий экземпляр обработчика</param>
	/// <param name="remoteClientInfo">IP компьютера, имя пользователя и номер монитора в котором был запущен клиент</param>
	/// <returns>true, если текущий экземпляр обработчика является обработчиком запросов от клиента, отправившего запрос</returns>
	private bool IsMonitorNumberRequestProcessingTarget(ClientSideProcessor clientSideProcessor, RemoteClientInfo remoteClientInfo)
	{
		if (!String.IsNullOrEmpty(clientSideProcessor.ClientIp))
		{
			return remoteClientInfo.RemoteConnectionInfo.IpAddress.Contains(clientSideProcessor.ClientIp) && remoteClientInfo.MonitorInfo.MonitorNum == clientSideProcessor.Monitor;
		}

		return !String.IsNullOrEmpty(clientSideProcessor.ClientLogin) && (clientSideProcessor.ClientLogin.Equals(remoteClientInfo.RemoteConnectionInfo.UserName) && remoteClientInfo.MonitorInfo.MonitorNum == clientSideProcessor.Monitor);
	}

	/// <summary>
	/// Найти сервис, из которого можно получить доступ к клиентскому приложению
	/// </summary>
	/// <param name="clientSideProcessor">Обработчик запросов, выполняемых на стороне клиента</param>
	/// <returns>Ссылка на класс, в котором содержится ссылка на интерфейс, позволяющий обратиться к клиенту, если экземпляр клиента найден</returns>
	private ClientSideProcessingService FindRemoteClientProcessingService(ClientSideProcessor clientSideProcessor)
	{
		IEnumerable<ClientSideProcessingService> clientSideProcessingServices = ClientRegistry.GetClients()
																				.Where(x => x.Value.GetClient() is ClientSideProcessingService)
																				.Select(x => x.Value.GetClient()).Cast<ClientSideProcessingService>();

		if (clientSideProcessor.MonitorId != Guid.Empty)
			return clientSideProcessingServices.FirstOrDefault(x => x.ClientData.MonitorId == clientSideProcessor.MonitorId);

		SystemRemoteClientsInfo systemRemoteClientsInfo = _wcfServices.ServerController.GetSystemRemoteClientsInfo();

		List<RemoteClientInfo> remoteClientsInfo = systemRemoteClientsInfo.GetAllRemoteClientsInfo(ChannelRegistry.GetServerId())
																		.Where(x => IsMonitorNumberRequestProcessingTarget(clientSideProcessor, x)).ToList();

		if (!remoteClientsInfo.Any())
			return null;

		return clientSideProcessingServices.FirstOrDefault(x => x.ClientData.MonitorId == remoteClientsInfo.First().RemoteConnectionInfo.MonitorId);
	}
}
