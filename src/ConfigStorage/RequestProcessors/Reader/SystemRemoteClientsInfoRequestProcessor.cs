/*
 * Returns the remote clients information held by the configuration storage reader, but only after
 * the request's credentials pass the authorization service. Both the storage service and the
 * reader are handed to the redirecting base class.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
	internal class SystemRemoteClientsInfoRequestProcessor : RedirectStreamedRequestProcessor<SystemRemoteClientsInfoRequest, SystemRemoteClientsInfo>
	{
		private readonly IConfigSynchronizer _configStorageService;
		private readonly AuthorizationService _authInfoChecker;

		public SystemRemoteClientsInfoRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
			: base(serverProvidingService, configStorageService.ConfigStorageReader)
		{
			_configStorageService = configStorageService;
			_authInfoChecker = configStorageService.AuthInfoChecker;
		}

		protected override SystemRemoteClientsInfo GetData(SystemRemoteClientsInfoRequest request)
		{
			// The processor name and the target server URL are passed to the check along with the
			// credentials.
			if (!_authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
			{
				// The anti-flood check runs before the throw, so every failed login reaches it.
				CheckAntiFloodWhenIncorrectLoginOrPassword();
				throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
			}

			return _configStorageService.ConfigStorageReader.GetRemoteClientsInfo();
		}
	} 
}
