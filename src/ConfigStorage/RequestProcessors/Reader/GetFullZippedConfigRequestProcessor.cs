/*
 * Returns the whole serialized configuration as a byte array after the same three checks in the
 * same order: authorization, the user-blocked check, then configure rights. Only a failed
 * authorization also calls the anti-flood check before throwing.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedLicense = true,
        NeedAuth = false, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class GetFullZippedConfigRequestProcessor : RedirectStreamedRequestProcessor<GetFullZippedConfigRequest, byte[]>
    {
        private readonly AuthorizationService _authInfoChecker;

        public GetFullZippedConfigRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            this._authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override byte[] GetData(GetFullZippedConfigRequest request)
        {
            // The context string is this processor's ToString, two spaces, and the request's
            // server URL; the same string is reused for CanConfigure.
            if (!this._authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", (object)this.ToString(), (object)request.ServerUrl)))
            {
                base.CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", (object)this));
            }
            if (this._authInfoChecker.IsUserBlocked2(request.AuthInfo))
                throw new ServerUserBlockedException(string.Format("{0}: Пользователь заблокирован.", (object)this));
            if (!this._authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", (object)this.ToString(), (object)request.ServerUrl)))
                throw new ConfigStorageNoRigthsToConfigureException(string.Format("{0}: У пользователя нет прав на конфигрурирование.", (object)this));
            // Unlike the configure variant, the reader call takes no AuthInfo, so the same
            // serialized bytes are returned to every caller who passes the checks.
            return ConfigStorageReader.GetSerializedConfig();
        }

    }
}
