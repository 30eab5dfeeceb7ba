using System;
using Gardalor.Configurator;
using Gardalor.ConfigProviding;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;

namespace Gate.VideoBridge.Common
{
    /// <summary>
    /// The bridge's one copy of the configuration the server gives its user (ServerBridge.GetConfigFromServer loads it);
    /// a failed load throws ConfigProviderException with the server's answer as its inner exception.
    /// </summary>
    internal static class ClientConfigHolder
    {
        public static CommonConfig ClientCmnConfig { get; private set; }

        public static void LoadConfig(UserCredentials credentials)
        {
            string serverUrl = ServerUrlHelper.GetServerFullUrl(credentials.ServerInfo, credentials.ServerPort);
            try
            {
                ClientCmnConfig = new ConfigProvider(serverUrl, credentials.ClientCredentials, 30000).GetSingleUserConfig();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                throw new ConfigProviderException("Could not get the configuration from " + serverUrl, ex);
            }
        }

        /// <summary>
        /// Makes the credentials this client's own (AuthInfo.GetCurrent): the channels the bridge then opens on the
        /// settings' server ask with them (SyncThread calls it after the configuration has loaded).
        /// </summary>
        public static void Authorize(AuthInfo authInfo)
        {
            NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs(GateVideoBridgeSettings.Instance.ServerIp,
                GateVideoBridgeSettings.Instance.ServerPort, NetworkProtocolProvider.GetNetworkProtocol(), authInfo, Guid.NewGuid()));
        }
    }
}
