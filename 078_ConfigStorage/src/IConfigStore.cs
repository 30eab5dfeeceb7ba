/*
 * Public contract for saving and reading the common config, the videowall config, named data blobs
 * and per-server data; GetSingleUserConfig returns a common config for given auth info, server URL
 * and server id.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer.Videowall;

public interface IConfigStore
{
    void SaveConfig(CommonConfig config);
    void SaveVideowallConfig(VideowallConfig config);
    void SaveConfigData(string name, byte[] data);
    CommonConfig GetConfig();
    CommonConfig GetSingleUserConfig(AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId);
    VideowallConfig GetVideowallConfig();
    byte[] GetServerData(Guid serverId);
}
