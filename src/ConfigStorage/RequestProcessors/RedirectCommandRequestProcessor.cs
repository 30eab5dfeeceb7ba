/*
 * Base for command request processors that execute a command on the server holding the config
 * storage and forward it there otherwise. All work happens in _ValidateRequestSafe, which applies
 * a loop guard on Lifetime and then either posts a redirected clone or calls the subclass's
 * ExecuteCommand. ProcessRequestInternal is left empty.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal abstract class RedirectCommandRequestProcessor<TRequestType> : RequestProcessor<TRequestType> where TRequestType : CommandRequest
	{
		protected readonly IStorageService StorageLocationService;
		protected readonly IConfigSaver ConfigStorageWriter;

		protected RedirectCommandRequestProcessor(IStorageService storageLocationService, IConfigSaver configStorageWriter)
		{
			StorageLocationService = storageLocationService;
			ConfigStorageWriter = configStorageWriter;
		}

		protected override void ProcessRequestInternal(TRequestType request)
		{
		}

		protected override Exception _ValidateRequestSafe(TRequestType request)
		{
			try
			{
				// Each forward adds one to Lifetime, so a request arriving with 4 may still be
				// forwarded once more, while one arriving with 5 is rejected. The throw is caught
				// below and wrapped.
				if (request.Lifetime > 4)
				{
					var message = $"ЕХК: Обнаруженно зацикливание команды, lifetime={request.Lifetime}";
					ErrorReporter.WriteError(message);
					throw new ConfigStorageException(message);
				}
				if (!StorageLocationService.IsStorageAvailable())
				{
					var protocol = NetworkProtocolProvider.GetNetworkProtocol();
					var serverUrls = new ServerUrls(StorageLocationService.GetStorageInfo().StorageLocation, protocol);

					// The clone, not the incoming request, is retargeted at the storage location,
					// and the result of posting it becomes this validation's result.
					var cloneRequest = request.CloneRequest<TRequestType>();
					cloneRequest.SetServerUrls(serverUrls);
					cloneRequest.Lifetime = cloneRequest.Lifetime + 1;

					return PostServerRequestProcessor.PostCommandRequest(cloneRequest);
				}
				ExecuteCommand(request);
				return null;
			}
			catch (Exception e)
			{
				return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", e);
			}

		}

		protected abstract void ExecuteCommand(TRequestType request);
	}
}
