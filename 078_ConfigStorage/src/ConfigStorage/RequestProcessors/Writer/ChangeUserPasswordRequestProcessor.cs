using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.ConfigWriter;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class ChangeUserPasswordRequestProcessor : RedirectCommandRequestProcessor<ChangeUserPasswordRequest>
    {
        private IConfigSaver _configStorageWriter;

        public ChangeUserPasswordRequestProcessor(IConfigSynchronizer configStorageService, IConfigService serverProvidingService)
            : base(serverProvidingService.Logger, configStorageService.ConfigStorageWriter)
        {
            _configStorageWriter = configStorageService.ConfigStorageWriter;
        }

        protected override void ExecuteCommand(ChangeUserPasswordRequest request)
        {
            _configStorageWriter.SaveUserServerAddress(request.OldAuthInfo, request.NewPassword);
        }
    }
}
