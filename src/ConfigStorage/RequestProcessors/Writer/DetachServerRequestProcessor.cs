/*
 * Detaches a server from the storage by deleting it through the configuration writer handed to the
 * redirect base class, but only after two rights checks pass.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class DetachServerRequestProcessor : RedirectCommandRequestProcessor<DetachServerRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        public DetachServerRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override void ExecuteCommand(DetachServerRequest request)
        {
            // The configure right is checked first, so a caller without it never reaches the
            // per-server check.
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();

                throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище."); ;
            }

            // Deleting also needs the caller to be allowed to use that server. A refusal here also
            // runs the anti-flood check and throws the forbidden-cameras exception, and neither
            // exception is caught inside ExecuteCommand.
            if (!_authInfoChecker.CanUseServer(request.AuthInfo, request.ServerId))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();

                throw new ConfigStorageServerHasForbiddenCamerasException($"{this}: На сервере есть запрещенные на конфигурирование камеры.");
            }

            ConfigStorageWriter.DeleteServer(request.ServerId);
        }
    }
}
