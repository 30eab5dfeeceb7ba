/*
 * Saves a server's network information into the stored configuration for a caller with configure
 * rights. A failed CanConfigure check triggers the anti-flood check and throws
 * ConfigStorageAuthException, so nothing is written. On success the network info is stored under
 * ChangedServerId.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.ConfigWriter;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SaveServerNetworkInfoRequestProcessor : RedirectCommandRequestProcessor<SaveServerNetworkInfoRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        public SaveServerNetworkInfoRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override void ExecuteCommand(SaveServerNetworkInfoRequest request)
        {
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }
            // The server that is changed comes from ChangedServerId. ServerUrl above is used only
            // in the check's context string.
            ConfigStorageWriter.SaveServerNetworkInfo(request.ChangedServerId, request.ServerNetworkInfo);
        }
    }
}
