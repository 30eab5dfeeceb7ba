/*
 * Handles a request to send a message to one or more clients. Validation accepts only an
 * authenticated user whose group may send messages. Processing then creates one
 * SendMessageCommandProcessor per recipient id and runs each one through a single
 * RemoteCommandDispatcher. The request is kept in a field so the per-recipient builder can read
 * the message from it.
 */
using System.Linq;

using Gardalor.ClientServer;
using Gardalor.ClientServer.Messenger;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.Config;
using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.RemoteClients;

namespace ConfigStorage.Messenger
{
	/// <summary>
	/// Процессор для запроса отправки сообщений
	/// </summary>
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = true)]
	internal class SendMessageRequestProcessor : RemoteClientCommandRequestProcessor<SendMessageRequest>
	{
		/// <summary>
		/// ProcessRequestInternal sets this field and GetClientCommandProcessor(Guid) reads it, so
		/// that overload must not run before processing starts.
		/// </summary>
		private SendMessageRequest _request;

		private readonly IConfigServiceHost _serverProvidingService;

		private readonly IServiceInitializer _configStorageService;

		private readonly Gardalor.CommandContext _commandProcessorExecContext;

		private readonly IAuthorizator _authorizator;

		public SendMessageRequestProcessor(IAuthorizator authorizator,
			IConfigServiceHost serverProvidingService,
			IServiceInitializer configStorageService, Gardalor.CommandContext commandProcessorExecContext) :
			base(serverProvidingService, configStorageService, commandProcessorExecContext)
		{
			_authorizator = authorizator;
			_serverProvidingService = serverProvidingService;
			_configStorageService = configStorageService;
			_commandProcessorExecContext = commandProcessorExecContext;
		}

		protected override System.Exception _ValidateRequestSafe(SendMessageRequest request)
		{
			User user =_authorizator.TryGetAuthenticatedUser(request.AuthInfo);

			// A null user, such as when the auth info does not authenticate, and a user whose
			// group lacks the right both lead to denial.
			if (user != null && user.Group.MessengerCanSendMessages)
			{
				return null; // OK
			}
			return new ServerAccessDeniedException("send message RQ validate request" + GetType().Name);
		}

		protected override void ProcessRequestInternal(SendMessageRequest request)
		{
			Logger.RegisterMetric("SendMessage");

			_request = request;
			// The selection is lazy and is enumerated by the loop below; an empty recipient list
			// dispatches nothing.
			var clientIds = request.Message.Recipients.Select(recipientModel => recipientModel.Id);
			var scheduler = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
			foreach (ClientSideProcessor clientCommandProcessor in clientIds.Select(GetClientCommandProcessor))
			{
				scheduler.ExecuteCommand(clientCommandProcessor, _commandProcessorExecContext, request.AuthInfo);
			}
		}

		protected ClientSideProcessor GetClientCommandProcessor(System.Guid clientId)
		{
			return new SendMessageCommandProcessor
			{
				MonitorId = clientId,
				Message = _request.Message
			};
		}

		/// <summary>
		/// This overload targets the single MonitorId of the request, while ProcessRequestInternal
		/// builds one command per recipient through the Guid overload.
		/// </summary>
		protected override ClientSideProcessor GetClientCommandProcessor(SendMessageRequest request)
		{
			return new SendMessageCommandProcessor
			{
				MonitorId = request.MonitorId,
				Message = request.Message
			};
		}
	}
}
