/*
 * Saves the byte data of a plan under the request's plan id, once the caller's configure right is
 * confirmed. The data goes through the configuration writer passed to the redirect base class.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SavePlanRequestProcessor : RedirectCommandRequestProcessor<SavePlanRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        public SavePlanRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override void ExecuteCommand(SavePlanRequest request)
        {
            // Only the configure right is checked. A refusal runs the anti-flood check and throws
            // an auth exception out of ExecuteCommand.
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();

                throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище."); ;
            }

            ConfigStorageWriter.SaveServerBytes(request.DataArray, request.PlanId);
        }
	}
}
