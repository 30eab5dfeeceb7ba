/*
 * Returns the full common configuration after two checks on the request's auth info. A failed
 * authorization triggers the anti-flood check and a ConfigStorageAuthException, and missing
 * configure rights raise ConfigStorageNoRigthsToConfigureException. Only when both checks pass is
 * the config read from the storage reader and returned. The base class receives the storage
 * service and that reader.
 */
using System;
using System.Text;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors
{
    namespace Reader
    {
        [RequestProcessorRegInfoAttribute(NeedSameVersion = true, NeedLicense = true, NeedAuth = false, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
        internal class GetFullConfigRequestProcessor : RedirectStreamedRequestProcessor<GetFullConfigRequest, CommonConfig>
        {
            private readonly AuthorizationService _authInfoChecker;

            public GetFullConfigRequestProcessor(IConfigSynchronizer configStorageService, IConfigServiceHost serverProvidingService)
                : base(serverProvidingService.StorageService, configStorageService.ConfigStorageReader)
            {
                _authInfoChecker = configStorageService.AuthInfoChecker;
            }

            protected override CommonConfig GetData(GetFullConfigRequest request)
            {
                // Both checks get the same context string, built from this processor's ToString
                // and the request's server URL.
                if (!_authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
                {
                    // The anti-flood check runs only for a failed authorization, not when the
                    // configure right is missing.
                    CheckAntiFloodWhenIncorrectLoginOrPassword();
                    throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
                }

                if (!_authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
                {
                    throw new ConfigStorageNoRigthsToConfigureException(string.Format("{0}: У пользователя нет прав на конфигрурирование.", this));
                }

                CommonConfig config;

                config = ConfigStorageReader.GetConfig();
                return config;
            }
        }
    }
}
