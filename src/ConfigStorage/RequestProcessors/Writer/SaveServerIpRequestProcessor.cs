/*
 * Saves a changed IP address for a server into the stored configuration. ExecuteCommand first
 * requires configure rights through CanConfigure. On failure it runs the anti-flood check and
 * throws ConfigStorageAuthException before anything is written. On success ChangedServerId and
 * ChangedServerIp go to ConfigStorageWriter.SaveServerAddress.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SaveServerIpRequestProcessor : RedirectCommandRequestProcessor<SaveServerIpRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        public SaveServerIpRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override void ExecuteCommand(SaveServerIpRequest request)
        {
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                // The anti-flood check runs only after a failed check, and always before the
                // exception is thrown.
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }
            ConfigStorageWriter.SaveServerAddress(request.ChangedServerId, request.ChangedServerIp);
        }
    }
}
