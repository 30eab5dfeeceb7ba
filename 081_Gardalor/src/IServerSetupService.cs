/*
 * Saves server settings and single-server config, returns the installation id, and generates new
 * server settings from an SSL certificate.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Security;

public interface IServerSetupService : IService
{
    void SaveServerSettings(ServerSettings serverSettings);

    void SaveSingleServerConfig(SingleServerConfig singleServerConfig);

    Guid GetInstallationId();

    ServerSettings GenerateNewServerSettings(SslCertificate sslCertificate);
}
