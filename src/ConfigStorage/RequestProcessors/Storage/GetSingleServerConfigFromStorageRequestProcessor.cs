/*
 * Returns the stored configuration of one server, identified by ServerId, after checking that the
 * request's auth info may configure storage. On an auth failure it runs the anti-flood check and
 * throws ConfigStorageAuthException. The data comes from the ConfigStorageReader given to the base
 * constructor.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using ConfigStorage;

using ConfigStorage.Requests;

namespace ConfigStorage.RequestProcessors.Storage
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    class GetSingleServerConfigFromStorageRequestProcessor : RedirectStreamedRequestProcessor<GetSingleServerConfigFromStorageRequest, SingleServerConfig>
    {
        private readonly AuthorizationService _authInfoChecker;

        public GetSingleServerConfigFromStorageRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override SingleServerConfig GetData(GetSingleServerConfigFromStorageRequest request)
        {
            // The second argument is only a description combining this processor and the server
            // URL. The lookup below uses ServerId, not ServerUrl.
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{this.ToString()}  {request.ServerUrl}"))
            {
                // Called before throwing, so repeated bad logins are counted even though the
                // request fails.
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
            }

            return ConfigStorageReader.GetSingleServerConfig(request.ServerId);
        }
    }
}
