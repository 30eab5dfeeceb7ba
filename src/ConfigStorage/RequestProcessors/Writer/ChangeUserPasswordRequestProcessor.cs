/*
 * Handles a password-change request by forwarding the old authentication info and the new password
 * to the config writer's SaveUserServerAddress.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.ConfigWriter;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class ChangeUserPasswordRequestProcessor : RedirectCommandRequestProcessor<ChangeUserPasswordRequest>
    {
        /// <summary>
        /// Read from the same ConfigWriter property that is also passed to the base constructor.
        /// </summary>
        private IConfigSaver _configStorageWriter;

        public ChangeUserPasswordRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _configStorageWriter = configStorageService.ConfigWriter;
        }

        protected override void ExecuteCommand(ChangeUserPasswordRequest request)
        {
            _configStorageWriter.SaveUserServerAddress(request.OldAuthInfo, request.NewPassword);
        }
    }
}
