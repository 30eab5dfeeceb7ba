/*
 * Handles an emergency storage request by removing a storage's server config from another server.
 * All the work happens during validation. The caller is authenticated against the single-server
 * config and must be unblocked and an admin. A client built for the request's new server URLs then
 * removes the config stored under NewStorageId.
 */
using System.Net.Http;
using ConfigStorage.RequestProcessors.Server;
using ConfigStorageServer.Utils;
using ConfigStorageServer.Services;
using System;
using Newtonsoft.Json.Linq;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using System.Net.Sockets;
namespace ConfigStorage.RequestProcessors.Server
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class EmergencyCreateStorageRequestProcessor : RequestProcessor<EmergencyCreateStorageRequest>
	{
		private readonly ISingleServerConfigReader _singleServerConfigReader;

		public EmergencyCreateStorageRequestProcessor(ISingleServerConfigReader singleServerConfigReader)
		{
			_singleServerConfigReader = singleServerConfigReader;
		}

		protected override Exception _ValidateRequestSafe(EmergencyCreateStorageRequest request)
		{
			try
			{
				// If no single-server config is available, this line throws, and the catch turns
				// that into a ConfigStorageException like any other failure.
				User authorizedUser = _singleServerConfigReader.TryGetSingleServerConfig().Config.GetAuthorizedUser(request.AuthInfo);
				if (authorizedUser == null)
				{
					CheckAntiFloodWhenIncorrectLoginOrPassword();
					throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
				}
				if (authorizedUser.IsBlocked)
				{
					throw new ServerUserBlockedException($"{this}: Пользователь заблокирован.");
				}
				if (!authorizedUser.Group.IsAdmin)
				{
					// This access error is returned as is, while exceptions thrown inside the try
					// reach the caller wrapped in ConfigStorageException.
					return new ServerAccessDeniedException("Only admins have access to changing main server");
				}
				ConfigStorageServerClient storageService = new ConfigStorageServerClient(request.NewServerUrls, request.AuthInfo, 60000);
				storageService.RemoveServerConfig(request.NewStorageId);
			}
			catch (Exception ex)
			{
				return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
			}
			return null;
		}

		protected override void ProcessRequestInternal(EmergencyCreateStorageRequest request)
		{
		}
	}
}
