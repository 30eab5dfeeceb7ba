/*
 * Stores client information for a server, with all of the work done during validation. Once the
 * caller's configure right is confirmed, the request's JSON is written through the configuration
 * writer's SaveServerName under the request's server id.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using ConfigStorage.Requests;
using System;

namespace ConfigStorage.RequestProcessors.Storage
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    class SaveClientsInfoToStorageRequestProcessor : RequestProcessor<SaveClientsInfoToStorageRequest>
    {
        private readonly AuthorizationService _authInfoChecker;

        private readonly IConfigSaver _configStorageWriter;

        public SaveClientsInfoToStorageRequestProcessor(IConfigSynchronizer configStorageService)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
            _configStorageWriter = configStorageService.ConfigWriter;
        }

        protected override void ProcessRequestInternal(SaveClientsInfoToStorageRequest request)
        {
        }

        protected override Exception _ValidateRequestSafe(SaveClientsInfoToStorageRequest request)
        {
            try
            {
                // A refused right runs the anti-flood check and then throws. The throw is caught
                // below, so the caller gets the auth exception wrapped inside a
                // ConfigStorageException.
                if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
                {
                    CheckAntiFloodWhenIncorrectLoginOrPassword();

                    throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
                }

                _configStorageWriter.SaveServerName(request.JsonInfo, request.ServerId);
            }
            catch (Exception ex)
            {
                return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
            }

            // Returning null signals that validation passed.
            return null;
        }
    }
}
