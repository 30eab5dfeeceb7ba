/*
 * Saves a server's plain and SSL ports into the stored configuration for a caller with configure
 * rights. After the CanConfigure check, which on failure runs the anti-flood check and throws
 * ConfigStorageAuthException, ExecuteCommand builds a PortSettings from the request. An SSL port
 * of 0 keeps the current value, which GetCurrentServerSslPort reads from the config through the
 * reader taken at construction.
 */
using System;
using Gardalor.Config;

using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SaveServerPortRequestProcessor : RedirectCommandRequestProcessor<SaveServerPortRequest>
    {
        private readonly AuthorizationService _authInfoChecker;
        private readonly IServerConfigProvider _configStorageReader;

        public SaveServerPortRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
            _configStorageReader = configStorageService.ConfigStorageReader;
        }

        protected override void ExecuteCommand(SaveServerPortRequest request)
        {
            if (!_authInfoChecker.CanConfigure(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }
            int changedServerPort = request.ChangedServerPort;
            int portRequestSslPort = request.ChangedSslServerPort;
            // Example: ChangedServerPort 8080, ChangedSslServerPort 0 and a stored SslPort of 8443
            // save PortSettings(8080, 8443). The plain port has no such fallback, so a 0 there is
            // saved as 0.
            if (portRequestSslPort == 0)
            {
                portRequestSslPort = GetCurrentServerSslPort(request.ChangedServerId);
            }
            var portData = new Gardalor.ClientServer.PortSettings(
                    changedServerPort,
                    portRequestSslPort
                );

            ConfigStorageWriter.SaveServerState(request.ChangedServerId, portData);
        }

        private int GetCurrentServerSslPort(Guid serverId)
        {
            // Reads the whole current config and looks up the server by id, so the value is
            // whatever is stored when this request runs.
            return _configStorageReader.GetConfig().GetServer(serverId).SslPort;
        }
    }
}
