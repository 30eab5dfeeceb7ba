/*
 * Returns the storage's common config info to callers that pass the IsAuthorized check, and
 * otherwise runs the anti-flood step and throws ConfigStorageAuthException.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
	/// <summary>
	/// NeedAuth is false here; credentials are checked by hand in GetData instead.
	/// </summary>
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class GetStorageCommonConfigInfoRequestProcessor : RedirectStreamedRequestProcessor<GetStorageCommonConfigInfoRequest, CommonConfigInfo>
	{
		/// <summary>
		/// Captured from the synchronizer in the constructor; the storage reader itself goes to the
		/// base class.
		/// </summary>
		private readonly AuthorizationService _authInfoChecker;

		public GetStorageCommonConfigInfoRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
			: base(serverProvidingService, configStorageService.ConfigStorageReader)
		{
			_authInfoChecker = configStorageService.AuthInfoChecker;
		}

		protected override CommonConfigInfo GetData(GetStorageCommonConfigInfoRequest request)
		{
			if (!_authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
			{
				CheckAntiFloodWhenIncorrectLoginOrPassword();
				throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
			}

			// The request's only role here is to supply the credentials and the ServerUrl used in
			// the context string.
			return ConfigStorageReader.GetCommonConfigInfo();
		}
	}
}
