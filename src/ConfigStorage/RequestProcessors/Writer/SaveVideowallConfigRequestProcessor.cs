/*
 * Saves a new videowall configuration through the config writer after a videowall-rights check.
 * The registration sets NeedAuth to false, so that check is the only gate.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SaveVideowallConfigRequestProcessor : RedirectCommandRequestProcessor<SaveVideowallConfigRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        public SaveVideowallConfigRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override void ExecuteCommand(SaveVideowallConfigRequest request)
        {
            // Videowall saves need videowall rights, not full configure rights, so users limited
            // to videowalls can still save layouts.
            if (!_authInfoChecker.CanConfigureVideowall(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
            {
                // Failed credentials count toward anti-flood before the auth exception is thrown.
                CheckAntiFloodWhenIncorrectLoginOrPassword();

                throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище."); ;
            }

            // Only the request's videowall config is passed on, with no merge or check of its
            // content here.
            ConfigStorageWriter.SaveVideowallConfig(request.NewVideowallConfig);
        }
    }
}
