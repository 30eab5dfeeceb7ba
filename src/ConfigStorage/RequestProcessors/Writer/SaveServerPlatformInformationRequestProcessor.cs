/*
 * Saves a server's platform information into the stored configuration for a caller with configure
 * rights. It follows the same order as the other writer processors: CanConfigure first, then the
 * anti-flood check and a ConfigStorageAuthException on failure. Only after that is the request's
 * PlatformInformation stored under ChangedServerId through ConfigStorageWriter.
 */
using Gardalor.Config;

using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SaveServerPlatformInformationRequestProcessor : RedirectCommandRequestProcessor<SaveServerPlatformInformationRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        public SaveServerPlatformInformationRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override void ExecuteCommand(SaveServerPlatformInformationRequest request)
        {
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }
            // The platform information is passed through as received, with no conversion or
            // merging with stored values.
            PlatformInformation platformInformation = request.PlatformInformation;
            ConfigStorageWriter.SaveServerPlatformInformation(request.ChangedServerId, platformInformation);
        }
    }
}
