/*
 * Stores either a whole ServerSettings or a SingleServerConfig, returns the server's Guid, and
 * returns a ServerSettings object from GenerateNewServerSettings, which takes no arguments.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using System;

public interface IServerSettingsService : IService
{
    void SaveServerSettings(ServerSettings serverSettings);
    void SaveSingleServerConfig(SingleServerConfig singleServerConfig);
    Guid GetServerId();
    ServerSettings GenerateNewServerSettings();
}
