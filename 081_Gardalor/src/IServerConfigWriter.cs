/*
 * A service that stores server settings and the single-server config, and generates a new server
 * id and new settings.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

public interface IServerConfigWriter : IService
{
    void SaveServerSettings(ServerSettings serverSettings);
    void SaveSingleServerConfig(SingleServerConfig singleServerConfig);

    Guid GenerateNewServerId();

    ServerSettings GenerateNewServerSettings();

}
