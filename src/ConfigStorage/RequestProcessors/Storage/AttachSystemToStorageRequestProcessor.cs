/*
 * Handles a request to attach a system to the storage. The caller's configure rights are checked
 * through the synchronizer's authorization service, and then the system's configuration is
 * attached and saved through its config writer. A failed check runs the anti-flood step before
 * throwing an auth error. Except for a duplicate-server exception, every failure leaves as a
 * ConfigStorageException.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.ConfigWriter;
using ConfigStorage.Requests;

namespace ConfigStorage.RequestProcessors.Storage
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = true, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    class AttachSystemToStorageRequestProcessor : RedirectCommandRequestProcessor<AttachSystemToStorageRequest>
    {
        private readonly AuthorizationService _authInfoChecker;
        private readonly IConfigSaver _configStorageWriter;

        public AttachSystemToStorageRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
            _configStorageWriter = configStorageService.ConfigWriter;
        }

        protected override void ExecuteCommand(AttachSystemToStorageRequest request)
        {
            try
            {
                if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
                {
                    CheckAntiFloodWhenIncorrectLoginOrPassword();

                    throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
                }

                _configStorageWriter.AttachSystemAndSaveConfig(request.SystemConfig, User);
            }
            catch (ConfigStorageServerAlreadyExistsException)
            {
                // A duplicate-server error passes through unwrapped, so the caller can tell it
                // apart from other failures.
                throw;
            }
            catch (System.Exception ex)
            {
                // The auth error thrown above also lands here and is wrapped, with the original as
                // inner.
                throw new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
            }
        }
    }
}
