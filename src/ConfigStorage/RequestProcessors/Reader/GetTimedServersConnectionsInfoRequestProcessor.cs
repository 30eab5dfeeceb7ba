/*
 * Returns the reader's GetTimedServersConnectionsInfo result, but only to callers that
 * CanConfigure accepts; any other caller triggers the anti-flood step and gets
 * ConfigStorageAuthException.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
    /// <summary>
    /// NeedAuth is false, so the attribute does not gate access; the CanConfigure check in GetData
    /// does. NeedLicense is also false here.
    /// </summary>
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    internal class GetTimedServersConnectionsInfoRequestProcessor : RedirectStreamedRequestProcessor<GetTimedServersConnectionsInfoRequest, TimedServersConnectionsInfo>
    {
        private readonly AuthorizationService _authInfoChecker;

        public GetTimedServersConnectionsInfoRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override TimedServersConnectionsInfo GetData(GetTimedServersConnectionsInfoRequest request)
        {
            // Requires configuration rights, which is stricter than the IsAuthorized check other
            // readers use.
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                // Called before throwing, on every rejected CanConfigure check.
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }

            // The request contributes only credentials and ServerUrl; the data itself comes from
            // the storage reader with no arguments.
            return ConfigStorageReader.GetTimedServersConnectionsInfo();
        }
    }
}
