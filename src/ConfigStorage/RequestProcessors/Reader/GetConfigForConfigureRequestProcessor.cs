/*
 * Returns the configuration for configuring to a caller who passes this processor's own checks,
 * since the framework attribute does not require auth. The checks run in a fixed order:
 * authorization, then the user-blocked check, then configure rights. Each failure throws a
 * distinct exception, and only a failed authorization also triggers the anti-flood check. On
 * success the reader builds the result for the request's AuthInfo.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedLicense = true,
        NeedAuth = false, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class GetConfigForConfigureRequestProcessor : RedirectStreamedRequestProcessor<GetConfigForConfigureRequest, CommonConfig>
    {
        private readonly AuthorizationService _authInfoChecker;

        public GetConfigForConfigureRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            this._authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override CommonConfig GetData(GetConfigForConfigureRequest request)
        {
            // The context string is this processor's ToString, two spaces, and the request's
            // server URL; the same string is passed to CanConfigure below.
            if (!this._authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", (object)this.ToString(), (object)request.ServerUrl)))
            {
                // Runs before the exception, so repeated wrong credentials reach the anti-flood
                // logic.
                base.CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", (object)this));
            }
            if (this._authInfoChecker.IsUserBlocked2(request.AuthInfo))
                throw new ServerUserBlockedException(string.Format("{0}: Пользователь заблокирован.", (object)this));
            if (!this._authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", (object)this.ToString(), (object)request.ServerUrl)))
                throw new ConfigStorageNoRigthsToConfigureException(string.Format("{0}: У пользователя нет прав на конфигрурирование.", (object)this));
            return ConfigStorageReader.GetConfigForConfigure(request.AuthInfo);
        }

    }
}
