/*
 * Hands the storage's videowall config to callers who pass CanBrowseVideowall, and otherwise runs
 * the anti-flood step and throws ConfigStorageAuthException.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
	/// <summary>
	/// NeedLicense is true but NeedAuth is false, so the rights check is done by hand in GetData.
	/// </summary>
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = true, CanExecuteWhenIncorrectState = false)]
	internal class GetVideowallConfigRequestProcessor : RedirectStreamedRequestProcessor<GetVideowallConfigRequest, VideowallConfig>
	{
		/// <summary>
		/// Set once in the constructor from the synchronizer's AuthInfoChecker.
		/// </summary>
		private readonly AuthorizationService _authInfoChecker;

		public GetVideowallConfigRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
			_authInfoChecker = configStorageService.AuthInfoChecker;
		}

		protected override VideowallConfig GetData(GetVideowallConfigRequest request)
		{
			// Needs videowall browsing rights rather than general authorization.
			if (!_authInfoChecker.CanBrowseVideowall(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
			{
				CheckAntiFloodWhenIncorrectLoginOrPassword();
				throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
			}

			// Reached only after the browsing-rights check passes; the reader call takes no
			// arguments from the request.
			return ConfigStorageReader.GetVideowallConfig();
		}
	}
}
