/*
 * Handles a request to confirm a message. It builds a ConfirmMessageCommandProcessor that carries
 * the monitor, message and receiver ids from the request, then runs it through a
 * RemoteCommandDispatcher with the request's auth info. The registration attribute requires
 * authentication, config, license and a matching version.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Messenger;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.RemoteClients;

namespace ConfigStorage.Messenger
{
	/// <summary>
	/// Обработчик запроса подтверждения сообщения
	/// </summary>
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = true)]
	internal class ConfirmMessageRequestProcessor : RemoteClientCommandRequestProcessor<ConfirmMessageRequest>
	{
		private readonly IConfigServiceHost _serverProvidingService;

		private readonly IServiceInitializer _configStorageService;

		private readonly Gardalor.CommandContext _commandProcessorExecContext;

		public ConfirmMessageRequestProcessor(IConfigServiceHost serverProvidingService, 
			IServiceInitializer configStorageService, Gardalor.CommandContext commandProcessorExecContext) 
			: base(serverProvidingService, configStorageService, commandProcessorExecContext)
		{
			_serverProvidingService = serverProvidingService;
			_configStorageService = configStorageService;
			_commandProcessorExecContext = commandProcessorExecContext;
		}

		protected override void ProcessRequestInternal(ConfirmMessageRequest request)
		{
			// The metric is registered before dispatch, so it is counted even if the command later
			// fails.
			Logger.RegisterMetric("ConfirmMessage");
			ClientSideProcessor clientCommandProcessor = GetClientCommandProcessor(request);
			// A new dispatcher is created for each request from the same host and initializer that
			// were passed to the base class.
			var scheduler = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
			scheduler.ExecuteCommand(clientCommandProcessor, _commandProcessorExecContext, request.AuthInfo);
		}

		protected override ClientSideProcessor GetClientCommandProcessor(ConfirmMessageRequest request)
		{
			return new ConfirmMessageCommandProcessor
			{
				MonitorId = request.MonitorId,
				MessageId = request.MessageId,
				ReceiverId = request.ReceiverId
			};
		}
	}
}
