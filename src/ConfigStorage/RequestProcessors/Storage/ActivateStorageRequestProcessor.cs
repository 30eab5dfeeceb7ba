/*
 * Handles a request to activate a storage for this server, and does all of its work during
 * validation while ProcessRequestInternal stays empty. The caller's configure right is checked
 * against the configuration read through the single-server reader. The server entry for the
 * requested storage id is then removed and the storage configuration is read. A StorageInfo is
 * built from that configuration's superuser credentials, the storage's server location and this
 * server's id, and is saved through the storage service. Any failure, including a refused right,
 * is returned wrapped in a ConfigStorageException instead of being thrown.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Requests;
using ConfigStorage.StorageProviding;
using System;

namespace ConfigStorage.RequestProcessors.Storage
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    class ActivateStorageRequestProcessor : RequestProcessor<ActivateStorageRequest>
    {
        private readonly IStorageService _serverProvidingService;
        private readonly ISingleServerConfigReader _singleServerConfigReader;
        private readonly IConfigSynchronizer _configStorageService;

        public ActivateStorageRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService, ISingleServerConfigReader singleServerConfigReader)
        {
            _configStorageService = configStorageService;
            _serverProvidingService = serverProvidingService;
            _singleServerConfigReader = singleServerConfigReader;
        }

        protected override void ProcessRequestInternal(ActivateStorageRequest request)
        {
        }

        protected override Exception _ValidateRequestSafe(ActivateStorageRequest request)
        {
            try
            {
                CommonConfig commonConfig = null;
                // A failed read is only logged, which leaves commonConfig null, so the request is
                // refused below with a rights error instead of failing with the read error.
                try
                {
                    commonConfig = _singleServerConfigReader.TryGetSingleServerConfig()?.Config;
                }
                catch (Exception ex)
                {
                    ConfigStorageLoggers.LogExceptionInfo(ex, "Не смогли считать конфигурацию, необходимую для проверки прав на выставление статуса хранилища.");
                }

                if (commonConfig == null)
                    throw new ConfigStorageNoRigthsToConfigureException($"User {request.AuthInfo} has no access rigths to configure (set storage)");

                // The anti-flood check runs before the refusal is logged and thrown, once for each
                // rejected attempt.
                if (!commonConfig.CanConfigure(request.AuthInfo))
                {
                    CheckAntiFloodWhenIncorrectLoginOrPassword();
                    ConfigStorageLoggers.ConfigStorageLogger.LogInfo($"Невозможно активировать ЕХК. У пользователя {request.AuthInfo} нет прав на конфигурирование.");
                    throw new ConfigStorageNoRigthsToConfigureException($"User {request.AuthInfo} has no access rigths to configure (set storage)");
                }

                // The removal runs before the storage configuration is read and before the
                // location of the same storage id is looked up in it.
                _configStorageService.ConfigWriter.RemoveServerConfig(request.StorageId);

                var filledStorageConfig = _configStorageService.ConfigStorageReader.GetConfig();

                var thisId = _singleServerConfigReader.TryGetServerId();

                // The credentials stored with the storage come from the storage configuration's
                // superuser, while SaveStorageInfo below is given the requester's AuthInfo.
                var authInfo = AuthInfo.CreateFromStrings(filledStorageConfig.SuperUser, filledStorageConfig.SuperPass);

                var serverLocation = filledStorageConfig.GetServer(request.StorageId).GetServerLocation();

                var storageInfo = new StorageInfo(authInfo, serverLocation, thisId);
                ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo($"ModifyStorageLocation from ActivateStorageRequestProcessor: {storageInfo.StorageUrl}");
                _serverProvidingService.SaveStorageInfo(request.AuthInfo, storageInfo);

                return null;
            }
            catch (Exception ex)
            {
                return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
            }
        }
    }
}
